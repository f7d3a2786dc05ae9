using UnityEngine;

namespace Gameplay
{
	/// <summary>
	/// The project's physics layers and their masks.
	/// </summary>
	public static class Layers
	{
		public static readonly int Unit = 8;
		public static readonly int UnitNoclip = 9;
		public static readonly int Bonus = 10;

		public static readonly int UnitMask = 1 << Unit;
		public static readonly int UnitNoclipMask = 1 << UnitNoclip;
		public static readonly int DefaultMask = 1 << 0;

		/// <summary>
		/// The layer collision matrix: noclip units pass through the obstacles of the default layer.
		/// </summary>
		static Layers()
		{
			Physics2D.IgnoreLayerCollision(UnitNoclip, 0);
		}
	}
}
