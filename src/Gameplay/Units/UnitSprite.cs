/*
 * Pins the object's world rotation to fixed Euler angles after every frame's updates.
 */
using UnityEngine;

namespace Gameplay.Units
{
    public class UnitSprite : MonoBehaviour
    {
        [SerializeField] private float xAngle = 90;

        private void LateUpdate()
        {
            transform.eulerAngles = new Vector3(xAngle, -90, 90);
        }
    }
}
