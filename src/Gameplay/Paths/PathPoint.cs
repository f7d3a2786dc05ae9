/*
 * Builds an undirected graph of path points and answers movement queries on it. In the editor,
 * OnValidate drops null or self links and removes the reverse link from each neighbour, so a link
 * listed on both sides is left on one side only. Awake then adds each link to both points'
 * allAdjacents set, which GetNext searches. PathsController collects its child points, keeps spawn
 * points in a separate list, and hands out points by index, at random, in shuffled order, or
 * nearest to a position.
 */
namespace Gameplay.Paths
{
	using System.Collections.Generic;
	using UnityEngine;
	using Dordevel.Helpers.Extensions;

	public class PathPoint : MonoBehaviour
	{
		[SerializeField]
		private bool isSpawnPoint = default;
		public bool IsSpawnPoint
		{
			get => isSpawnPoint;
			private set => isSpawnPoint = value;
		}

		[SerializeField]
		private List<PathPoint> adjacents = new List<PathPoint>();
		public List<PathPoint> Adjacents => adjacents;

		private HashSet<PathPoint> allAdjacents = new HashSet<PathPoint>();

		public void OnValidate()
		{
			for (int i = 0; i < adjacents.Count; i++)
			{
				var adjacent = adjacents[i];
				if (adjacent == null || adjacent == this)
				{
					// The i-- keeps the index on the element that slid into the removed slot.
					adjacents.RemoveAt(i--);
					continue;
				}

				adjacent.adjacents.Remove(this);
			}
		}

		private void Awake()
		{
			for (int i = 0; i < adjacents.Count; i++)
			{
				allAdjacents.Add(adjacents[i]);
				adjacents[i].allAdjacents.Add(this);
			}
		}

		public PathPoint GetNext(Vector3 direction, bool turnIfPossible)
		{
			// Target angle from the travel direction: 0 prefers straight ahead and 90 prefers a
			// side turn. Example: with neighbours at 10° and 80°, the 10° one is picked without
			// turning and the 80° one with it.
			float target = turnIfPossible ? 90 : 0;

			float delta = float.MaxValue;
			// Stays null, and is returned as null, when the point has no neighbours.
			PathPoint next = null;
			var position = transform.position;

			foreach (var adjacent in allAdjacents)
			{
				var directionNext = adjacent.transform.position - position;
				float angle = Vector3.Angle(direction, directionNext);
				float metric = Mathf.Abs(Mathf.DeltaAngle(target, angle));
				if (metric < delta)
				{
					next = adjacent;
					delta = metric;
				}
			}

			return next;
		}

		private void OnDrawGizmos()
		{
			//Position
			Gizmos.color = Color.black;
			Gizmos.DrawSphere(transform.position, 1);
		}

		private void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.gray;
			foreach (var adjacent in adjacents)
			{
				Gizmos.DrawLine(transform.position,
								Vector3.Lerp(adjacent.transform.position, transform.position, (3 - Mathf.Sqrt(5)) / 2));
			}
		}
	}

	public class PathsController : Dordevel.Helpers.Singletons.SingletonBehaviour<PathsController>
	{
		[SerializeField]
		[Range(0, 100)]
		private float autoLinkDistance = 10;

		[SerializeField]
		private LayerMask obstaclesMask = default;

		private readonly List<PathPoint> spawnPoints = new List<PathPoint>();
		private readonly List<PathPoint> pathPoints = new List<PathPoint>();
		private Utils.ShuffleList<PathPoint> shuffledPathPoints;
		private int shuffleIndex;

		public LayerMask ObstaclesMask => obstaclesMask;
		public float AutoLinkDistance => autoLinkDistance;
		protected override bool Destroyable => true;

		/// <summary>
		/// Pre-increment and then modulo walk the shuffled list in a cycle; the first call returns
		/// index 1, not 0.
		/// </summary>
		public PathPoint NextRandom => shuffledPathPoints[shuffleIndex =
														  ++shuffleIndex % shuffledPathPoints.Count];

		public void Init()
		{
			var points = GetComponentsInChildren<PathPoint>();
			foreach (var point in points)
			{
				pathPoints.Add(point);
				if (point.IsSpawnPoint)
					spawnPoints.Add(point);
			}
			shuffledPathPoints = new Utils.ShuffleList<PathPoint>(pathPoints);
		}

		public PathPoint GetSpawnPoint(int index = -1) => GetPoint(spawnPoints, index);
		public PathPoint GetSpawnPoint(Vector3 position) => GetPoint(spawnPoints, position);

		public PathPoint GetPathPoint(int index = -1) => GetPoint(pathPoints, index);
		public PathPoint GetPathPoint(Vector3 position) => GetPoint(pathPoints, position);

		/// <summary>
		/// Any out-of-range index, including the default -1, means a random point.
		/// </summary>
		private static PathPoint GetPoint(List<PathPoint> points, int index = -1)
		{
			if (0 <= index && index < points.Count)
				return points[index];
			return points.GetRandom();
		}

		private static PathPoint GetPoint(List<PathPoint> points, Vector3 position)
		{
			// Picks the nearest point by squared distance, which avoids square roots; returns null
			// for an empty list, and ties keep the earlier point.
			PathPoint select = null;
			float minSqrDistance = float.MaxValue;

			for (int i = 0; i < points.Count; i++)
			{
				var distance = (points[i].transform.position - position).sqrMagnitude;
				if (distance < minSqrDistance)
				{
					select = points[i];
					minSqrDistance = distance;
				}
			}

			return select;
		}

		private void OnDrawGizmosSelected()
		{
			for (int i = 0; i < transform.childCount; i++)
			{
				var child = transform.GetChild(i);
				var point = child.GetComponent<PathPoint>();
				if (point == null)
					continue;

				// Each child gets its own hue, spread around the colour wheel by its index.
				Gizmos.color = Color.HSVToRGB(transform.childCount > 1 ?
					(float)i / transform.childCount : 0.5f, 1, 1);
				foreach (var target in point.Adjacents)
					Gizmos.DrawLine(child.position, target.transform.position);
			}
		}
	}
}
