/*
 * Steers the attached unit from player input each physics step by mapping the 2D input direction
 * onto the camera's right and forward axes.
 */
using UnityEngine;
using Dordevel.Helpers.Singletons;

namespace Gameplay.Units
{
    public class UnitControllerInput : UnitController
    {
        private Camera camera;

        private void FixedUpdate()
        {
            // Caches the main camera, else the first camera; with none, the step is skipped.
            if (!camera)
            {
                camera = Camera.main;
                if (!camera && (Camera.allCameras.Length > 0)) 
                    camera = Camera.allCameras[0];
                if (!camera)
                    return;
            }
            Vector2 forward = SingletonScriptableObject<InputWrapper.InputController>.Instance.Direction; //input the forward direction
            Unit.MoveDirection = camera.transform.right * forward.x + camera.transform.forward  * forward.y;
        }
    }
}
