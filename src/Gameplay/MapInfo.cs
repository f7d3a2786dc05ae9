/*
 * Describes the map's bounds and its spawn points. On Awake it collects child transforms carrying
 * the spawn tag and shuffles them, and NextSpawnPoint hands them out in a cycle. In the editor,
 * OnValidate keeps exactly four box colliders on the object and sizes and places them from size as
 * left, top, right and bottom bounds.
 */
using Dordevel.Helpers.Attributes;
using Dordevel.Helpers.Extensions;
using Dordevel.Helpers.Singletons;
using System.Collections.Generic;
using UnityEngine;

namespace Gameplay
{
    public class MapInfo : SingletonBehaviour<MapInfo>
    {
        [SerializeField] private Vector2 size;
        [SerializeField, Tag] private string spawnPointTag = "Respawn";

        private readonly List<Transform> spawnPoints = new List<Transform>();
        
        private int currentSpawnPointIndex = 0;

        protected override bool Destroyable => true;
        public Vector2 Size => size;
        /// <summary>
        /// The index is incremented before it is read, so the first call returns element 1. With
        /// three points the order is 1, 2, 0, 1. At least one tagged child is needed, because
        /// integer modulo by zero throws.
        /// </summary>
        public Transform NextSpawnPoint => spawnPoints[++currentSpawnPointIndex % spawnPoints.Count];


        protected override void Awake()
        {
            base.Awake();

            foreach (Transform child in transform)
            {
                if (child.CompareTag(spawnPointTag))
                    spawnPoints.Add(child);
            }

            // The shuffle makes the spawn order differ between loads.
            spawnPoints.Shuffle();
        }

        private void OnValidate()
        {
            size.x = Mathf.Max(1, size.x);
            size.y = Mathf.Max(1, size.y);

            // Adds or destroys box colliders until exactly four remain. Extra colliders are
            // removed from the end, and their order fixes which wall each one becomes.
            var boxColliders = new List<BoxCollider2D>(GetComponents<BoxCollider2D>());
            while (boxColliders.Count != 4)
            {
                if (boxColliders.Count > 4)
                {
                    DestroyImmediate(boxColliders[boxColliders.Count - 1]);
                    boxColliders.RemoveAt(boxColliders.Count - 1);
                }
                else
                {
                    boxColliders.Add(gameObject.AddComponent<BoxCollider2D>());
                }
            }

            // Example with size (10, 5): the left and right colliders are 10×10 at x = ∓10, and
            // the top and bottom ones are 20×5 at y = ±5.
            var sizeDouble = size * 2;

            var horizontalBoundLeft = boxColliders[0];
            var horizontalBoundRight = boxColliders[2];
            var horizontalBoundSize = new Vector2(size.x, sizeDouble.y);
            horizontalBoundRight.size = horizontalBoundSize;
            horizontalBoundLeft.size = horizontalBoundSize;

            var verticalBoundTop = boxColliders[1];
            var verticalBoundBottom = boxColliders[3];
            var verticalBoundSize = new Vector2(sizeDouble.x, size.y);
            verticalBoundBottom.size = verticalBoundSize;
            verticalBoundTop.size = verticalBoundSize;

            boxColliders[0].offset = new Vector2(-size.x, 0);
            boxColliders[1].offset = new Vector2(0, size.y);
            boxColliders[2].offset = new Vector2(size.x, 0);
            boxColliders[3].offset = new Vector2(0, -size.y);

            gameObject.isStatic = true;
        }
    }
}
