/*
 * Moves a crowdless creep along path points and re-aims at the current point each second. When the
 * creep is within √50 ≈ 7.07 units of it, the next point is picked. Once no point remains, the
 * creep circles forever. Joining a crowd disables this controller through the base class.
 */
using Gameplay.Paths;
using System.Collections;
using UnityEngine;
using Dordevel.Helpers;
using Dordevel.Helpers.Singletons;

namespace Gameplay.Units
{
    public class UnitControllerAICreep : UnitController
    {
        private UnitView view;
        private PathPoint pathPoint;
        
        public void Init(PathPoint startPoint)
        {
            Unit.Body.rotation = Random.Range(-180, 180);
            Unit.Position = startPoint.transform.position;
            this.pathPoint = startPoint;
        }

        private void OnEnable()
        {
            view = GetComponentInChildren<UnitView>();
            // Runs on each enable, starting the path routine again from the stored point.
            StartCoroutine(MoveByPathRoutine());
        }

        private IEnumerator MoveByPathRoutine()
        {
            // Without a starting point from Init, the point is asked from PathsController for the
            // current position.
            if (pathPoint == null && PathsController.IsInstanced)
                pathPoint = PathsController.Instance.GetPathPoint(transform.position);

            while (pathPoint)
            {
                Unit.Pursuit(pathPoint.transform, false);

                yield return WaitFor.Second;

                if (pathPoint)
                {
                    var sqrDist = (pathPoint.transform.position - transform.position).sqrMagnitude;
                    if (sqrDist < 50)
                    {
                        // The flag passed is true with probability about 0.382.
                        pathPoint = pathPoint.GetNext(Unit.Forward, Random.value > 0.618034f);
                        yield return null;
                    }
                }
            }

            yield return StartCoroutine(MoveByCircleRoutine());
        }

        private IEnumerator MoveByCircleRoutine()
        {
            var startTime = Random.Range(-Mathf.PI, Mathf.PI);
            while (true)
            {
                var time = startTime + Time.time;
                // Turning the direction vector at one radian per second traces a circle. The
                // random phase keeps creeps out of step with one another.
                Unit.MoveDirection = new Vector2(Mathf.Sin(time), Mathf.Cos(time));

                yield return WaitFor.FixedUpdate;
            }
        }
    }
}
