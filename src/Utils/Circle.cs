using UnityEngine;

namespace Utils
{
	/// <summary>
	/// A disc on the map plane; its edge counts as inside.
	/// </summary>
	public struct Circle
	{
		public Vector2 Center;
		public float Radius;

		public bool Overlap(Vector2 point) => (point - Center).sqrMagnitude <= Radius * Radius;
	}
}
