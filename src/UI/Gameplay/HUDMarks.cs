/*
 * Builds the HUD marks that follow players and bonuses. Init makes one mark per prefab for each
 * player unit, taking the local or the remote prefab list by the player's IsLocal flag, then one
 * mark per bonus if a bonus prefab is set. Each mark is parented here, aimed at its target's
 * transform, named after the target and initialized with it. Player marks are shown or hidden on
 * each crowd change according to the unit's IsMaster flag.
 */
using Gameplay.Bonuses;
using Gameplay.Units;
using UnityEngine;
using Dordevel.Helpers.Extensions;

namespace UI.Gameplay
{
    public class HUDMarks : MonoBehaviour
    {
        /// <summary>
        /// Each prefab in these arrays yields one mark per matching player.
        /// </summary>
        [SerializeField] private PlayerMarkBehaviour[] playerInfoPrefabs = default;
        [SerializeField] private PlayerMarkBehaviour[] localPlayerInfoPrefabs = default;
        [SerializeField] private BonusMarkBehaviour bonusMarkPrefab = default;

        public abstract class PlayerMarkBehaviour : UIPositionFrom3D, IInitializable<Unit>
        {
            public abstract void Init(Unit playerUnit);
        }

        public abstract class BonusMarkBehaviour : UIPositionFrom3D, IInitializable<BonusesController.BonusBehaviour>
        {
            public abstract void Init(BonusesController.BonusBehaviour bonus);
        }

        public void Init(UnitsController units, BonusesController bonuses)
        {
            var playerUnits = units.PlayerUnits;
            for (int i = 0; i < playerUnits.Count; i++)
            {
                var playerUnit = playerUnits[i];
                if (playerUnit.Player.IsLocal)
                {
                    CreateMarks(localPlayerInfoPrefabs, playerUnit);
                }
                else
                {
                    CreateMarks(playerInfoPrefabs, playerUnit);
                }                
            }
            for (int i = 0; i < bonuses.Bonuses.Count; i++)
            {
                if (bonusMarkPrefab)
                {
                    CreateMark(bonusMarkPrefab, bonuses.Bonuses[i]);
                }
            }
        }

        private void CreateMarks(PlayerMarkBehaviour[] marks, Unit playerUnit)
        {
            for (int i = 0; i < marks.Length; i++)
            {
                var mark = CreateMark(marks[i], playerUnit);
                // Each listener captures its own mark; the check skips marks that Unity has
                // already destroyed. Until the first crowd change the mark keeps the prefab's
                // active state.
                playerUnit.OnCrowdChanged.AddListener(_ =>
                {
                    if (mark)
                    {
                        mark.gameObject.SetActive(playerUnit.IsMaster);
                    }
                });
            }
        }

        /// <summary>
        /// Both mark kinds share this path through the private IInitializable interface; Init runs
        /// last, after Target and the name are set.
        /// </summary>
        private M CreateMark<M, T>(M prefab, T target) where M : UIPositionFrom3D, IInitializable<T> where T : Component
        {
            var mark = Instantiate(prefab, transform);
            mark.Target = target.transform;
            mark.SetNamePostfix(target.name);
            mark.Init(target);
            return mark;
        }

        private interface IInitializable<T>
        {
            void Init(T target);
        }
    }
}
