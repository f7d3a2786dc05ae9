/*
 * Screen-edge marker for a bonus: its child objects show only while the bonus is out of view, an
 * arrow turns to point from screen center toward the mark, and the mark shrinks as its clamp
 * distance grows.
 */
using Gameplay.Bonuses;
using UnityEngine;

namespace UI.Gameplay
{
    public class BonusOutOfViewMark : HUDMarks.BonusMarkBehaviour
    {
        [SerializeField] private RectTransform rotateTransform = default;
        [SerializeField] private GameObject[] visibleObjects = default;

        public override void Init(BonusesController.BonusBehaviour bonus)
        {
            // Nothing to do...
        }

        protected override void OnInView(bool inView)
        {
            for (int i = 0; i < visibleObjects.Length; i++)
            {
                visibleObjects[i].SetActive(!inView);
            }
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();

            if (rotateTransform)
            {
                // anchorMin minus the center gives the offset from screen center in viewport
                // units; a mark on the right edge at (1, 0.5) gives an angle of 0.
                var directionXY = RectTransform.anchorMin - Vector2.one * 0.5f;
                rotateTransform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(directionXY.y, directionXY.x) * Mathf.Rad2Deg);
            }
            // ClampDistance 0 gives scale 1, 1 gives 0.75, and larger values approach 0.5.
            var scale = 0.5f / (ClampDistance + 1f) + 0.5f;
            RectTransform.localScale = new Vector3(scale, scale, scale);
        }
    }
}
