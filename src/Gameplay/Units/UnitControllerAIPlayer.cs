/*
 * Drives a bot-controlled crowd master. A coroutine loop picks a target unit, hands it to the
 * unit's pursuit, and waits until the target joins the bot's crowd or a timeout passes. While the
 * bot is off screen, it also grows or shrinks its crowd toward a size derived from the local
 * player's crowd and the bot's rating position. Difficulty, read in OnEnable, scales ability use,
 * cheating and target choice. UnitsController attaches this component to non-local masters, and to
 * the local master when gameplay finishes.
 */
using System.Collections;
using UnityEngine;
using Dordevel.Helpers;
using Dordevel.Helpers.Attributes;
using Dordevel.Helpers.Singletons;

namespace Gameplay.Units
{
    public class UnitControllerAIPlayer : UnitController
    {
        private const bool verbose = true;

        private const float cheatPeriod      = 0.5f;
        /// <summary>
        /// Stays at float.MaxValue until OnEnable, so TimeSinceControllerStart is hugely negative
        /// before the controller has run and the five-second ability gate cannot pass.
        /// </summary>
        private       float startTime        = float.MaxValue;
        protected     float TimeSinceControllerStart => Time.timeSinceLevelLoad - startTime;
        

        private Camera       camera;
        private UnitsController units;
        private CrowdController crowds;
        /// <summary>
        /// Acts as the per-loop chance of using the ability and as the target-choice threshold.
        /// Above 0.5 the bot hunts the local player, below 0.5 it may pick other crowds while on
        /// screen, and exactly 0.5 does neither.
        /// </summary>
        [SerializeField, ReadOnly] private float difficulty;
        [SerializeField,ReadOnly] private float experienceDifficulty;

        private Unit _targetUnit;

        [SerializeField, ReadOnly] private float targetCrowdRatio;
        [SerializeField, ReadOnly] private int   targetCrowdSize;

        /// <summary>
        /// Margin around the 0..1 viewport used by CheckInSight, so a unit slightly off screen
        /// still counts as seen: x of -0.2 is in sight, -0.3 is not.
        /// </summary>
        private const float viewportOffset = 0.25f;
        private const float viewportMin    = 0 - viewportOffset;
        private const float viewportMax    = 1 + viewportOffset;
        
        private Unit TargetUnit
        {
            get => _targetUnit;
            set
            {
                _targetUnit = value;
                // Only a non-null target is handed to Unit.Pursuit; clearing the target makes no
                // Pursuit call.
                if (value)
                    Unit.Pursuit(value.transform, true);
            }
        }

        /// <summary>
        /// True when there is no target or the target already belongs to the bot's crowd, which
        /// ends PursuitRoutine.
        /// </summary>
        private bool IsTargetReached =>
            TargetUnit == null || TargetUnit.Crowd == Unit.Crowd;

        
        protected override void Awake()
        {
            base.Awake();
            var gameplay = SingletonBehaviour<GameplayController>.Instance;
            // Before gameplay starts the controller is disabled, so OnEnable and the think loop
            // run only once OnStarted re-enables it.
            if (!gameplay.IsStarted)
            {
                enabled = false;
                gameplay.OnStarted.AddListener(() => enabled = true);
            }
        }

        private void OnEnable()
        {
            startTime  = Time.timeSinceLevelLoad;
            camera     = Camera.main;
            units      = SingletonBehaviour<UnitsController>.Instance;
            crowds     = SingletonBehaviour<CrowdController>.Instance;
            // A local unit plays at full difficulty. Bots drop to 0 when gameplay finishes, which
            // stops ability use and local-player hunting.
            if (Unit.Player.IsLocal)
            {
                experienceDifficulty = difficulty = 1;
            }
            else
            {
                difficulty           = GameModeController.Difficulty;
                experienceDifficulty = GameModeController.ExperienceDifficulty;
                SingletonBehaviour<GameplayController>.Instance.OnFinished.AddListener(() => difficulty = 0);
            }

            StartCoroutine(ThinkRoutine());
        }

        private IEnumerator ThinkRoutine()
        {
            yield return WaitFor.Second;
            while (true)
            {
                // Cheating happens only while the bot is off screen. A second DoCheat runs only if
                // the first returned true, which it does only after killing a surplus follower.
                if (!CheckInSight(Unit))
                {
                    var repeat = true;
                    for (var i = 1; (i <= 2) & repeat; i++)
                    {
                        repeat = DoCheat();
                        Log("Cheated x" + i);
                        yield return WaitFor.FixedUpdate;
                    }
                }

                // Random.value < difficulty makes difficulty the per-loop chance of using the
                // ability; at 0 it is never used.
                if ((Unit.Crowd != null) && Unit.Crowd.IsAbilityCanUse && (Random.value < difficulty)
                    && (TimeSinceControllerStart > 5))
                {
                    Unit.Crowd.IsAbilityInUse = true;
                    Log("Used ability");
                    yield return WaitFor.FixedUpdate;
                }

                Log("Searching for nearest target");
                // The nearest search measures from CorrectedNearestPoint. The fallback passes no
                // position, so Get returns the first match in its scan order.
                yield return StartCoroutine(ChooseTargetRoutine(true));
                if (TargetUnit == null)
                {
                    Log("Searching for any target");
                    yield return StartCoroutine(ChooseTargetRoutine(false));
                }

                if (TargetUnit)
                {
                    Log($"Pursuit '{TargetUnit.name}'");
                    yield return StartCoroutine(PursuitRoutine());
                }
                else
                {
                    Debug.Log($"Bot '{name}' cannot find target. Dumb out.");
                    yield return WaitFor.Second;
                }

                yield return WaitFor.FixedUpdate;
            }
        }

        private bool DoCheat()
        {
            if (Unit.Crowd == null)
                return false;
            // Example: with 4 crowds, index 1 gives rating 0.75. At difficulty 0.5, from is
            // 0.572949 and to is 0.809017, so the ratio is 0.75 and a local crowd of 20 yields a
            // target of 15.
            var rating = 1 - (float) crowds.GetCrowdIndexInRating(Unit.Crowd) / crowds.Crowds.Count;
            var from   = 0.381966f * (1 + difficulty);
            var to     = 1 - 0.381966f + difficulty * 0.381966f;
            targetCrowdRatio = Mathf.LerpUnclamped(from, to, rating);
            targetCrowdSize = Mathf.RoundToInt(crowds.LocalPlayerCrowd.Count * targetCrowdRatio);
            // Below target, the bot recruits one crowdless unit that is off camera (cheatable) and
            // places it within one unit of itself.
            if (targetCrowdSize > Unit.CrowdSize)
            {
                var unit = units.Get(null, null, crowdNone:true, cheatable:true);
                if (unit)
                {
                    Debug.DrawLine(Unit.Position, unit.Position, Color.magenta, 0.5f);
                    Unit.Crowd.Add(unit);
                    unit.Position = Unit.Position + Random.insideUnitCircle;
                }
            }
            else if (targetCrowdSize < Unit.CrowdSize)
            {
                // Above target, the first non-master follower outside CheckInSight is killed, so
                // only off-screen followers vanish.
                Unit candidate = null;
                foreach (var it in Unit.Crowd.Units)
                {
                    if (!it.IsMaster && !CheckInSight(it))
                    {
                        candidate = it;
                        break;
                    }
                }

                if (candidate)
                {
                    units.Kill(candidate);
                    return true;
                }
            }

            return false;
        }

        private IEnumerator PursuitRoutine()
        {
            // Random.Range with ints excludes the maximum, so a pursuit lasts at most 5 to 9 whole
            // seconds.
            var endTime = Time.fixedTime + Random.Range(5, 10);
            while ((TargetUnit) && !IsTargetReached && (Time.fixedTime < endTime))
                yield return WaitFor.FixedUpdate;
        }

        /// <summary>
        /// The point the nearest-target search is measured from: the bot's position shifted toward
        /// or away from the local player. Example: max difficulty 0.2 gives factor 0.6. Local crowd
        /// 30 and bot crowd 15 give correctCount 10, so the factor becomes 0.2. A player 100 away
        /// gives a vector of 20, which is under 30 and not rescaled, so the point lies 4 units
        /// toward the player.
        /// </summary>
        private Vector2 CorrectedNearestPoint
        { 
            get
            {
                var localPlayerUnit = units.LocalPlayerUnit;
                if (localPlayerUnit == Unit)
                    return Unit.Position;
                
                Vector2 localPlayerDirection = localPlayerUnit.Position - Unit.Position;
                Vector2 localPlayerVector = 0.2f * localPlayerDirection;
                
                var correctFactor = (0.5f - Mathf.Max(difficulty, experienceDifficulty)) * 2; 
                var correctCount = localPlayerUnit.CrowdSize - Unit.CrowdSize - 5;
                
                correctFactor *= (float) correctCount / Mathf.Max(localPlayerUnit.CrowdSize, Unit.CrowdSize);
                
                var localDst = localPlayerVector.magnitude;
                // A negative factor points away from the player and lifts the vector to length 30
                // when shorter; a positive one caps it at 30. Each of these flips the sign:
                // difficulty above 0.5, or the bot's crowd exceeding the player's minus 5.
                if (((correctFactor < 0) && (localDst < 30)) || ((correctFactor > 0) && (localDst > 30)))
                {
                    localPlayerVector *= 30 / localDst;
                }
                
                return Unit.Position +  localPlayerVector * correctFactor;
            } 
        }

        /// <summary>
        /// Tries target classes in order, stopping at the first hit and yielding a FixedUpdate
        /// after each miss to spread the scans over frames. The order is: local-player units no
        /// larger than the bot; other crowds (only on screen and below 0.5 difficulty); a creep
        /// with a clear line; any creep; then any unit outside the bot's crowd.
        /// </summary>
        private IEnumerator ChooseTargetRoutine(bool nearest)
        {
            var nearsestPosition = new Vector2?();
            if (nearest)
            {
                nearsestPosition = CorrectedNearestPoint;
            }

            TargetUnit = null;
            var inSight = CheckInSight(Unit); 
            if (difficulty > 0.5f) //Find local player
            {
                TargetUnit = units.Get(nearsestPosition, Unit.Crowd, crowdLocalPlayer:true, crowdMaxSize:Unit.CrowdSize, reachableFrom:Unit.Position);
                if (TargetUnit) //Target is local player
                {
                    Log($"Target is local player");
                    yield break;
                }
                yield return WaitFor.FixedUpdate;
            }

            if (inSight && difficulty < 0.5f) //Find other team
            {
                TargetUnit = units.Get(nearsestPosition, Unit.Crowd, crowdMaxSize:Unit.CrowdSize, reachableFrom:Unit.Position);
                if (TargetUnit) //Target is other team
                {
                    Log($"Target is other team");
                    yield break;
                }
                yield return WaitFor.FixedUpdate;
            }

            // Creeps are units without a crowd. This pass rejects any whose line from the bot hits
            // the default layer mask.
            TargetUnit = units.Get(nearsestPosition, null, crowdNone:true, reachableFrom:Unit.Position); //Find creep
            if (TargetUnit) //Target is reachable creep
            {
                Log($"Target is reachable creep");
                yield break;
            }
            yield return WaitFor.FixedUpdate;
            TargetUnit = units.Get(nearsestPosition, null, crowdNone:true);
            if (TargetUnit) //Target is non-reachable creep
            {
                Log($"Target is non-reachable creep");
                yield break;
            }
            yield return WaitFor.FixedUpdate;

            TargetUnit = units.Get(nearsestPosition, Unit.Crowd); //Anyone
            Log($"Target is any non-reachable unit");
        }
        
        private bool CheckInSight(Unit unit)
        {
            // z must be positive, so points behind the camera, which can still map inside the
            // viewport rectangle, count as unseen.
            var pos = camera.WorldToViewportPoint(unit.transform.position);
            return viewportMin < pos.x && pos.x < viewportMax && viewportMin < pos.y && pos.y < viewportMax && 0 < pos.z;
        }

        /// <summary>
        /// Editor gizmos: a red line to the target and a blue line to the corrected search point.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            if (Unit && TargetUnit)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawLine(Unit.Position, TargetUnit.Position);
            }
            
            if (Unit)
            {
                Gizmos.color = Color.blue;
                Gizmos.DrawLine(Unit.Position, CorrectedNearestPoint);
            }
        }

        private void Log(string message)
        {
            Debug.Log($"Bot '{name}': {message}.");
        }
    }
}
