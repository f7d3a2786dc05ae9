/*
 * Owns every spawned unit and the list of player crowd masters, and answers the unit queries the
 * bots use. Init must run first: it spawns the local crowd, spawns other crowds when they join,
 * and pre-spawns creeps; until then FixedUpdate does nothing. When gameplay starts, all units are
 * enabled and a creep auto-spawn budget grows each physics step up to the count limit. Kill either
 * removes a unit or, while the count is within the limit, recycles an AI creep onto a new path. An
 * optional batch check pulls far, off-screen followers back toward their master.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;
using Dordevel;
using Dordevel.Helpers;
using Dordevel.Helpers.Attributes;
using Dordevel.Helpers.Extensions;
using Dordevel.Helpers.Singletons;
using Gameplay.Paths;


namespace Gameplay.Units
{
    public class UnitsController : SingletonBehaviour<UnitsController>
    {
        [SerializeField] private Unit unitLocalPlayerPrefab;
        [SerializeField] private Unit unitPlayerPrefab;
        [SerializeField] private Unit unitCreepPrefab;

        private const string keyPreSpawnAll = "Experiment_PreSpawnAll";

        /// <summary>
        /// Target total unit count. Auto-spawn stops growing at this value, and Kill recycles
        /// creeps instead of removing them while the count is at or below it.
        /// </summary>
        [SerializeField, Range(1, 1000)] private int   unitsCountLimit              = 500;
        [SerializeField, Range(0.1f, 1)]   private float creepsPreSpawnRatio         = 0.381966f;
        /// <summary>
        /// Fractional count budget that FixedUpdate raises by creepsAutoSpawnSpeed per second;
        /// creeps are spawned to fill the integer gap to units.Count.
        /// </summary>
        [SerializeField, ReadOnly]                            private float unitsCountAutoSpawnLimit;
        [SerializeField, ReadOnly]                            private float creepsAutoSpawnSpeed         = 5;
        [SerializeField, Range(1, 10)]                        private float crowdRadius                  = 3;
        /// <summary>
        /// Units checked per physics step by CheckLostNextUnit; 0 turns the check off.
        /// </summary>
        [SerializeField, Range(0, 10)]                        private int   checkLostBatchSize           = 0;

        private readonly List<Unit> units       = new List<Unit>();
        private readonly List<Unit> playerUnits = new List<Unit>();
        public           Unit       LocalPlayerUnit { get; private set; }

        private GameplayController gameplay;
        private PathsController    paths;
        private int                lostCheckIndex;

        protected override bool Destroyable => true;

        public int UnitsCountLimit
        {
            get => unitsCountLimit;
            // Never below the number of player masters: with 4 masters, setting 2 stores 4.
            set => unitsCountLimit =  Mathf.Max(playerUnits.Count, value);
        }

        private float CreepsPreSpawnRatio
        {
            // On first use, stores a random 0 or 1 under keyPreSpawnAll and reports it as a user
            // property. When it is 1, the ratio field is overwritten with 1, so the whole free
            // capacity is pre-spawned.
            get
            {
                if (!SavePrefs.HasKey(keyPreSpawnAll))
                    SavePrefs.SetInt(keyPreSpawnAll, Mathf.RoundToInt(Random.value));
                var preSpawnAll = SavePrefs.GetInt(keyPreSpawnAll) > 0;
                Amplitude.Instance.setUserProperty(keyPreSpawnAll, preSpawnAll);
                if (preSpawnAll) creepsPreSpawnRatio = 1;
                return creepsPreSpawnRatio;
            }
        }

        public IReadOnlyList<Unit> Units => units;

        public IReadOnlyList<Unit> PlayerUnits => playerUnits;

        public void Init(GameplayController gameplay, CrowdController crowds, PathsController paths)
        {
            this.gameplay = gameplay;
            this.paths    = paths;
            
            gameplay.OnStarted.AddListener(OnGameplayStarted);
            gameplay.OnFinished.AddListener(OnGameplayFinished);

            var mapInfo = MapInfo.Instance;
            SpawnCrowd(crowds.LocalPlayerCrowd, mapInfo.NextSpawnPoint);
            crowds.OnCrowdsJoined.AddListener(SpawnNonLocalCrowds);
            // Example: limit 500 and 10 units already spawned for the local crowd give 490 ×
            // 0.381966 ≈ 187 creeps, or 490 when the pre-spawn flag is set.
            SpawnCreeps(Mathf.RoundToInt((unitsCountLimit - units.Count) * CreepsPreSpawnRatio));
        }

        private void SpawnNonLocalCrowds(IReadOnlyList<CrowdController.Crowd> crowds)
        {
            var mapInfo = SingletonBehaviour<MapInfo>.Instance;
            for (var i = 0; i < crowds.Count; i++)
            {
                // The local crowd was already spawned in Init, so only the others are placed here,
                // each at the next spawn point.
                if (!crowds[i].Player.IsLocal)
                    SpawnCrowd(crowds[i], mapInfo.NextSpawnPoint);
            }
        }

        private void SpawnCrowd(CrowdController.Crowd crowd, Transform place)
        {
            if (crowd.Player.IsLocal)
            {
                crowd.Master = Instantiate(unitLocalPlayerPrefab, place.position, place.rotation);
                crowd.Master.gameObject.AddComponent<UnitControllerInput>();
                crowd.Master.SetNamePostfix("Local");
                LocalPlayerUnit = crowd.Master;
            }
            else
            {
                crowd.Master = Instantiate(unitPlayerPrefab, place.position, place.rotation);
                crowd.Master.gameObject.AddComponent<UnitControllerAIPlayer>();
                crowd.Master.SetNamePostfix(crowd.Player.User.Name);
            }

            // Masters and followers start disabled until gameplay begins; OnGameplayStarted
            // enables them.
            crowd.Master.enabled = gameplay.IsStarted;
            units.Add(crowd.Master);
            playerUnits.Add(crowd.Master);

            // Bots get the local user's rank shifted by -3 to 0, since Random.Range with ints
            // excludes its maximum. The loop then spawns rank − 1 followers, none when rank is 1
            // or less.
            var rank = (crowd.Player.IsLocal)
                ? Data.Users.Instance.Local.Rank
                : Data.Users.Instance.Local.Rank + Random.Range(-3, 1);
            for (var i = 1; i < rank; i++)
            {
                // Followers spread outward on a log spiral: i = 1 gives radius ln 2 × 3 ≈ 2.08 and
                // phi about 0.45π. Phi always falls in [0, π), so every follower sits on the
                // non-negative y side of the master.
                var r   = Mathf.Log(1 + i) * crowdRadius;
                var phi = Mathf.Repeat(Mathf.Sqrt(i) - Random.Range(0.5f, 0.6f), 1) * Mathf.PI;
                var pos = new Vector3(Mathf.Cos(phi), Mathf.Sin(phi)) * r;
                var unit = Instantiate(unitCreepPrefab,
                    crowd.Master.transform.position + pos,
                    crowd.Master.transform.rotation);
                // Followers get the base UnitController, not an AI creep controller.
                unit.gameObject.AddComponent<UnitController>();
                unit.SetNamePostfix($"{crowd.Master.name}_{i}");
                crowd.Add(unit);
                unit.enabled = gameplay.IsStarted;
                units.Add(unit);
            }
        }

        public void SpawnCreeps(int count, Vector3? position = null)
        {
            if (unitCreepPrefab == null) return;
            var areaSize = MapInfo.Instance.Size * 0.5f;
            for (var i = 0; i < count; i++)
            {
                Unit unit; 
                
                // With a position, every creep spawns there with a random z rotation and no path
                // Init. Without one, it keeps the prefab transform and gets a random path from
                // PathsController.
                if (position != null)
                {
                    var spawnPosition = position ?? new Vector3(Random.Range(-areaSize.x, areaSize.x), Random.Range(-areaSize.y, areaSize.y), 0);
                    var rotation = Quaternion.Euler(0, 0, Random.Range(-180, 180));
                    unit = Instantiate(unitCreepPrefab, spawnPosition, rotation);
                    unit.gameObject.AddComponent<UnitControllerAICreep>();
                }
                else
                {
                    unit = Instantiate(unitCreepPrefab); 
                    unit.gameObject.AddComponent<UnitControllerAICreep>().Init(paths.NextRandom);
                }
                
                // Named by the list size before adding, so successive creeps get increasing
                // numbers.
                unit.SetNamePostfix(units.Count.ToString());
                units.Add(unit);
            }
        }

        public void Kill(Unit unit)
        {
            if (unit == null)
                return;

            var unitController = unit.GetComponent<UnitController>();
            // Units are removed outright when over the limit or when not AI creeps. Otherwise the
            // creep stays in the list and is sent back onto a path.
            if ((units.Count > UnitsCountLimit) || (unitController is UnitControllerAICreep == false))
            {
                var destroy = !unit.IsMaster;
                unit.Crowd?.Remove(unit);
                // A unit missing from the list is only taken out of its crowd.
                var index = units.IndexOf(unit);
                if (index < 0)
                    return;
                // Swap-remove: the last unit fills the gap, so [A, B, C, D] minus B becomes [A, D,
                // C] in constant time. This changes the order Get scans.
                var lastIndex = units.Count - 1;
                units[index] = units[lastIndex];
                units.RemoveAt(lastIndex);
                if (destroy)
                {
                    Destroy(unit.gameObject); //full destroy
                }
                else
                {
                    unit.gameObject.SetActive(false);
                }
            }
            else
            {
                RecycleCreep(unit); //recycle AI-creeps back through crowd
            }
        }

        public void RecycleCreep(Unit creep)
        {
            creep.Crowd?.Remove(creep);
            var controller = creep.GetComponent<UnitController>();
            UnitControllerAICreep creepController = null;
            // Leaves the creep with an enabled UnitControllerAICreep: it adds one, re-enables the
            // existing one, or replaces another controller type. A replaced controller is disabled
            // first because Destroy takes effect only at the end of the frame.
            if (controller == null)
            {
                creepController = creep.gameObject.AddComponent<UnitControllerAICreep>();
            }
            else if (controller is UnitControllerAICreep cc)
            {
                controller.enabled = true;
                creepController    = cc;
            }
            else
            {
                controller.enabled = false;
                Destroy(controller);
                creepController = creep.gameObject.AddComponent<UnitControllerAICreep>();
            }

            creepController.Init(paths.NextRandom);
        }

        private int takeIndex;

        /// <summary>
        /// Filters units by the given conditions. With nearestPosition, it returns the closest
        /// match by squared distance after a full loop; without it, the first match in scan order;
        /// null when nothing matches.
        /// </summary>
        public Unit Get(
            Vector2? nearestPosition = null, CrowdController.Crowd crowdIgnore = null,
            bool crowdNone = false, bool crowdLocalPlayer = false, int crowdMaxSize = int.MaxValue, bool cheatable = false,
            Vector2? reachableFrom = null, Circle? area = null
        )
        {
            Unit       unit    = null;
            var        sqrDist = float.MaxValue;
            // Scans round-robin from the index after the last one, so repeated calls spread over
            // the units; one full loop checks every unit once.
            takeIndex = (takeIndex + 1) % units.Count;
            for (var checkedCount = 0; checkedCount < units.Count; checkedCount++, takeIndex = (takeIndex + 1) % units.Count)
            {
                var u = units[takeIndex];
                if ((crowdIgnore != null) && (u.Crowd == crowdIgnore))
                    continue;
                if (crowdNone && (u.Crowd != null))
                    continue;
                if (crowdLocalPlayer && ((u.Crowd == null) || !u.Crowd.Player.IsLocal))
                    continue;
                // Each unit's CrowdSize is compared, so crowdMaxSize: Unit.CrowdSize keeps targets
                // whose crowds are no larger than the caller's.
                if (u.CrowdSize > crowdMaxSize)
                    continue;
                if (cheatable && !CheckCheatable(u.Position))
                    continue;
                // Linecast reports a hit when something on the default mask lies between the two
                // points, so blocked units are skipped.
                if (reachableFrom != null && Physics2D.Linecast(reachableFrom.Value, u.Position, Layers.DefaultMask))
                    continue;

                if (area.HasValue)
                {
                    if (!area.Value.Overlap(u.Position))
                    {
                        continue;
                    }
                }

                if (nearestPosition != null)
                {
                    var d = (u.Position - nearestPosition.Value).sqrMagnitude;
                    if (d < sqrDist)
                    {
                        sqrDist = d;
                        unit    = u;
                    }
                }
                else
                {
                    return u;
                }
            }

            return unit;
        }

        private const float cheatableViewportOffset = 0.1f;
        private const float cheatableViewportMin = 0 - cheatableViewportOffset;
        private const float cheatableViewportMax = 1 + cheatableViewportOffset;

        /// <summary>
        /// True only when the position is off camera by more than the 0.1 margin, or behind it: x
        /// of 1.05 is not cheatable, 1.15 is.
        /// </summary>
        private bool CheckCheatable(Vector3 position)
        {
            var p = Camera.main.WorldToViewportPoint(position);
            return (p.x < cheatableViewportMin) || (cheatableViewportMax < p.x) || (p.y < cheatableViewportMin) || (cheatableViewportMax < p.y) || (p.z < 0);
        }

        private void OnGameplayStarted()
        {
            foreach (var it in units)
                it.enabled = true;

            if (SingletonBehaviour<GameModeController>.IsInstanced)
            {
                var gameModes = SingletonBehaviour<GameModeController>.Instance;
                if ((GameModeController.Mode == GameModeController.GameMode.Timer) && (gameModes.ModeTimerDuration > 0))
                {
                    // Timer mode spreads the remaining capacity over the timer: limit 500, 300
                    // units and 120 s give about 1.67 creeps per second, reaching the limit as
                    // time runs out.
                    creepsAutoSpawnSpeed = (UnitsCountLimit - units.Count) / gameModes.ModeTimerDuration;
                }

                // The budget starts at the current count, so creeps appear only as it grows.
                unitsCountAutoSpawnLimit = units.Count;
            }
        }

        private void OnGameplayFinished()
        {
            // If the local unit is still a master, its controller is replaced by a bot controller
            // so it keeps acting after the finish.
            if (LocalPlayerUnit.IsMaster)
            {
                var unitController = LocalPlayerUnit.GetComponent<UnitController>();
                if (unitController)
                    Destroy(unitController);
                LocalPlayerUnit.gameObject.AddComponent<UnitControllerAIPlayer>();
            }
        }

        private void FixedUpdate()
        {
            // Init runs a few frames after the scene loads; until then there are no units.
            if (gameplay == null)
                return;

            for (var i = 0; i < checkLostBatchSize; i++)
                CheckLostNextUnit();

            if ((gameplay.State == GameplayController.GameState.Started) &&
                (unitsCountAutoSpawnLimit < unitsCountLimit))
            {
                // Time.deltaTime in FixedUpdate is the fixed step: speed 5 with 0.02 s adds 0.1
                // per step. Once the budget passes the count, one creep spawns about every tenth
                // step.
                unitsCountAutoSpawnLimit += creepsAutoSpawnSpeed * Time.deltaTime;
                var count = (int) (unitsCountAutoSpawnLimit - units.Count);
                if (count > 0)
                {
                    SpawnCreeps(count);
                }
            }
        }

        /// <summary>
        /// Checks one unit per call, walking the list round-robin. A follower counts as lost when
        /// it is farther than √(10 × crowd size) from its master and outside Const.UnitRect in
        /// viewport space. Example: crowd 10 gives a squared threshold of 100, or 10 units.
        /// </summary>
        private void CheckLostNextUnit()
        {
            lostCheckIndex = (lostCheckIndex + 1) % units.Count;
            var u = units[lostCheckIndex];
            if (u.Crowd == null)
                return;
            var thresholdSq = u.Crowd.Count * 10f;
            var begin       = u.Crowd.Master.Body.position; 
            var end         = u.Body.position;
            var direction   = end - begin;
            if (direction.sqrMagnitude < thresholdSq)
                return;
            var camera = Camera.main;
            if ((camera == null) || Const.UnitRect.Contains(camera.WorldToViewportPoint(end)))
                return;
            var maxDistance = Mathf.Sqrt(thresholdSq);
            // Moves the follower to the first obstacle between master and follower, or to 0.618034
            // of the threshold distance along that line when nothing is hit.
            var hit = Physics2D.Raycast(begin, direction, maxDistance, Layers.DefaultMask);
            var reposition = hit ? hit.point : begin + direction.normalized * maxDistance * 0.618034f;
            Vector2 viewportPoint = camera.WorldToViewportPoint(reposition);
            // If that spot would be inside Const.UnitRect, the viewport point is pushed onto a
            // circle of radius 1/√2 around the centre, then projected onto the z = 0 plane. That
            // circle passes through the viewport corners, so it lies on or outside the 0..1
            // square.
            if (Const.UnitRect.Contains(viewportPoint))
            {
                var center = Vector2.one * 0.5f;
                viewportPoint =  (viewportPoint - center).normalized * 1f / Mathf.Sqrt(2f) + center;

                var ray      = camera.ViewportPointToRay(viewportPoint);
                var plane    = new Plane(Vector3.forward, Vector3.zero);
                plane.Raycast(ray, out var distance);
                reposition = ray.origin + ray.direction * distance;
            }
            u.Body.position = reposition;
        }
    }
}
