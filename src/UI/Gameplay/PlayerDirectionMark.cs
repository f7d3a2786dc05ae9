/*
 * HUD mark that follows a player unit, tinted with the player's skin color and turned each
 * LateUpdate to show the unit's move direction as seen from the main camera.
 */
using Gameplay.Units;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Gameplay
{
    public class PlayerDirectionMark : HUDMarks.PlayerMarkBehaviour
    {
        [SerializeField] private Graphic graphic = default;

        private Unit unit;

        public override void Init(Unit playerUnit)
        {
            unit = playerUnit;
            var player = playerUnit.Player;
            graphic.color = player.User.Skin.Color;
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();

            var camera = Camera.main;
            if (camera)
            {
                // In camera space x and y are screen-right and screen-up, so Atan2 gives the
                // on-screen angle; moving toward camera-right gives 0 degrees.
                var directionXY = camera.transform.InverseTransformDirection(unit.MoveDirection);
                RectTransform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(directionXY.y, directionXY.x) * Mathf.Rad2Deg);
            }
        }
    }
}
