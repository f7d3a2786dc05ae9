/*
 * Each physics step, this swaps in a transparent material on every renderer under an obstacle
 * collider lying between the camera and its target, and puts back the materials it swapped on the
 * previous step. The dictionary keeps each renderer's previous shared material. It is emptied on
 * every step, so only obstacles hit on the current step stay transparent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace Gameplay
{
    [RequireComponent(typeof(GameplayCamera))]
    public class GameplayCameraObstacles : MonoBehaviour
    {
        [SerializeField] private LayerMask obstaclesMask;
        [SerializeField] private Material transparentMaterial;
        
        /// <summary>
        /// Maps each renderer made transparent to the shared material it had before, so the change
        /// can be undone on the next step.
        /// </summary>
        private readonly Dictionary<Renderer, Material> originalMaterials = new Dictionary<Renderer, Material>();
        private GameplayCamera gameplayCamera;


        private void Awake()
        {
            gameplayCamera = GetComponent<GameplayCamera>();
        }

        private void FixedUpdate()
        {
            if (gameplayCamera.Target == null)
                return;

            // Restores last step's materials before casting again, so obstacles no longer in the
            // way turn opaque.
            if (originalMaterials.Count > 0)
            {
                foreach (var pair in originalMaterials)
                    pair.Key.sharedMaterial = pair.Value;

                originalMaterials.Clear();
            }

            // Only colliders on layers in obstaclesMask are hit.
            var hits = Physics2D.LinecastAll(transform.position, gameplayCamera.Target.transform.position, obstaclesMask);
            
            if (hits == null || hits.Length == 0)
                return;

            foreach (var hit in hits)
            {
                var renderers = hit.collider.GetComponentsInChildren<Renderer>();
                foreach (var r in renderers)
                {
                    // Skips renderers already swapped this step, as when two hit colliders share
                    // children; adding one again would store the transparent material as the
                    // original.
                    if (originalMaterials.ContainsKey(r))
                        continue;
                    
                    originalMaterials.Add(r, r.sharedMaterial);
                    r.sharedMaterial = transparentMaterial;
                }
            }
        }
    }
}
