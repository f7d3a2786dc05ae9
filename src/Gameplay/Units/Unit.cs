/*
 * Drives one crowd unit through its Rigidbody2D. Each physics step blends its velocity toward
 * MoveDirection, or toward a pursued transform, and adds any pushes queued through Move. It turns
 * the body to face its velocity. On contact, a unit whose crowd is larger absorbs a smaller or
 * crowdless unit into its crowd. During play this also logs statistics, and taking a master
 * releases five extra creeps near the winner.
 */
using Data.Statistics;
using UnityEngine;
using UnityEngine.Events;
using Dordevel;
using Dordevel.Helpers.Events;
using Dordevel.Helpers.Singletons;

namespace Gameplay.Units
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class Unit : MonoBehaviour
    {
        [SerializeField, Range(1, 30)] private float dampRatio = 10f;
        [SerializeField, Range(1, 20)] private float _moveSpeed = 5f;

        public readonly UnityEvent<CrowdController.Crowd> OnCrowdChanged = new UnityEventConcrete<CrowdController.Crowd>();
        public readonly UnityEvent<bool> OnEnabled = new UnityEventBool();
        
        private Vector2 accumulatedVelocity = Vector2.zero;
        private Vector2 moveDirection;
        private CrowdController.Crowd _crowd;
        private bool pursuitPrediction;
        private Collider2D[] colliders;

        public float MoveSpeed
        {
            // Crowd members move at their master's speed, not their own.
            get => Crowd == null ? _moveSpeed : Crowd.Master._moveSpeed;
            set => _moveSpeed = value;
        }
        public Vector3 Forward => transform.right;
        public Vector2 MoveDirection
        {
            get => moveDirection;
            set
            {
                // Near-zero vectors are ignored, so the unit keeps its last heading instead of
                // normalizing a zero vector.
                if (value.sqrMagnitude > 0.000001f)
                    moveDirection = value.normalized;
            }
        }
        public CrowdController.Crowd Crowd
        {
            get => _crowd;
            // Raises OnCrowdChanged on every assignment, including null and the same crowd again.
            set => OnCrowdChanged.Invoke(_crowd = value);
        }
        public int CrowdSize => Crowd?.Count ?? 0;
        public bool IsMaster => Crowd?.Master == this;
        public PlayersController.Player Player => _crowd?.Player;
        public Transform MoveTarget { get; private set; }
        public Rigidbody2D Body { get; private set; }
        public Vector2 Position { get => Body.position; set => transform.position = value; }


        /// <summary>
        /// Pushes add up and are applied once, on the next FixedUpdate, after which they reset.
        /// </summary>
        public void Move(Vector2 velocity)
        {
            accumulatedVelocity += velocity;
        }

        public void Pursuit(Transform target, bool parsuitPrediction)
        {
            this.MoveTarget = target;
            this.pursuitPrediction = parsuitPrediction;
        }

        protected void Awake()
        {
            Body = GetComponent<Rigidbody2D>();
            colliders = GetComponents<Collider2D>();
        }

        private void OnEnable()
        {
            for (int i = 0; i < colliders.Length; i++)
                colliders[i].enabled = true;

            OnEnabled.Invoke(true);
        }

        private void OnDisable()
        {
            for (int i = 0; i < colliders.Length; i++)
                colliders[i].enabled = false;

            OnEnabled.Invoke(false);
        }
        
        private void FixedUpdate()
        {
            var currentVelocity = Body.velocity;

            if (MoveTarget)
                MoveDirection = (Vector2) MoveTarget.position - Body.position;

            var finalVelocity = MoveDirection * MoveSpeed;
            // Closes a fraction deltaTime·dampRatio of the gap to the target velocity. With a 0.02
            // s step and a ratio of 10, it closes 20% per step. The queued push is then added on
            // top.
            currentVelocity += (finalVelocity - currentVelocity) * Time.deltaTime * dampRatio + accumulatedVelocity;
            accumulatedVelocity.x = accumulatedVelocity.y = 0;

            var targetAngle = Mathf.Atan2(currentVelocity.y, currentVelocity.x) * Mathf.Rad2Deg;

            Body.velocity = currentVelocity;
            // The turn rate is proportional to the signed angle left toward the velocity's
            // heading.
            Body.angularVelocity = Mathf.DeltaAngle(Body.rotation, targetAngle) * dampRatio;
        }

        #region Interactions
        private void OnCollisionEnter2D(Collision2D collision)
        {
            Interact(collision.gameObject.GetComponent<Unit>());
        }

        private void OnTriggerEnter2D(Collider2D collider)
        {
            Unit unit = collider.GetComponent<Unit>();
            // Triggers only absorb crowdless units. A null unit is rejected in Interact.
            if (unit?.Crowd == null)
                Interact(unit);
        }

        /// <summary>
        /// Absorbs other only under these conditions: it is in a different crowd, its crowd is
        /// strictly smaller, it is not the master of a crowd larger than one, and TryInteract
        /// agrees. A unit with no crowd has size 0, so it never absorbs anything, and Crowd is
        /// non-null past these checks.
        /// </summary>
        private void Interact(Unit other)
        {
            if (!other || other.Crowd == Crowd)
                return;

            if (other.CrowdSize >= CrowdSize)
                return;

            if (other.IsMaster && other.CrowdSize > 1)
                return;

            if (!Crowd.TryInteract(other.Crowd))
                return;

            if (GameplayController.Instance.State == GameplayController.GameState.Started)
            {
                var stats = Crowd.Player.User.Statistics;

                if (other.IsMaster)
                {
                    stats.Log(UserStat.MobSteal, 1, other);
                    stats.Log(UserStat.Kill, 1, other);
                    other.Crowd.Player.User.Statistics.Log(UserStat.Death, 1, null);

                    // The radius grows with the square root of the crowd: a crowd of 6 gives √9 =
                    // 3.
                    var explodeRadius = Mathf.Sqrt(CrowdSize * 1.5f);
                    var explodeDir = (Position - Crowd.CenterOfMass).normalized;
                    var explodePosition = Position + explodeDir * explodeRadius;

                    var creeps  = UnitsController.Instance;
                    
                    // Draws up to five crowdless units from the pool. If the pool runs dry after i
                    // units, the remaining 5 − i are spawned at the burst point.
                    for (int i = 0; i < 5; i++)
                    {
                        var creep = creeps.Get(crowdNone: true);
                        if (creep == null)
                        {
                            creeps.SpawnCreeps(5 - i, explodePosition);
                            break;
                        }

                        Crowd.Add(creep);
                        creep.Position = explodePosition + Random.insideUnitCircle;
                    }

                    if (Crowd.Player.IsLocal)
                    {
                        var fx = FXController.Instance;

                        SoundManager.Play("POP_Brust_12");
                        SoundManager.Vibrate(0.5f);

                        fx.ShowScore(other.Position, 1);
                        fx.ExplodePhysical(explodePosition, explodeRadius, 10f);
                        fx.ShowScore(explodePosition, 5);
                    }
                }
                else
                {
                    stats.Log(other.Crowd == null ? UserStat.CreepConsume : UserStat.MobConsume, 1, other);
                    if (Crowd.Player.IsLocal)
                    {
                        SoundManager.Play("POP_Brust_02");
                        SoundManager.Vibrate(0.05f);
                        FXController.Instance.ShowScore(other.Position, 1);
                    }
                }

                if (other.Crowd != null && other.Crowd.Player.IsLocal)
                {
                    SoundManager.Play("POP_Brust_02");
                    SoundManager.Vibrate(0.25f);
                }
            }

            // The absorption happens in every state. Only statistics and effects are limited to a
            // started game.
            Crowd.Add(other);
        }
        #endregion
    }
}
