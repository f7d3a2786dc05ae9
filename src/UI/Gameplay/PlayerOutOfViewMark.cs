/*
 * Screen-edge marker for a player, tinted with the player's skin color, turned each LateUpdate to
 * point from screen center toward its anchor, and culled from rendering while the player is in
 * view.
 */
using Gameplay.Units;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Gameplay
{
    public class PlayerOutOfViewMark : HUDMarks.PlayerMarkBehaviour
    {
        [SerializeField] private CanvasRenderer canvasRenderer = default;
        [SerializeField] private Graphic graphic = default;

        public override void Init(Unit playerUnit)
        {
            var player = playerUnit.Player;
            graphic.color = player.User.Skin.Color;
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();

            var directionXY = RectTransform.anchorMin - new Vector2(0.5f, 0.5f);
            RectTransform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(directionXY.y, directionXY.x) * Mathf.Rad2Deg);
        }

        protected override void OnInView(bool inView)
        {
            // cull set to true stops drawing, so the marker is drawn only while the player is off
            // screen.
            canvasRenderer.cull = inView;
        }
    }
}
