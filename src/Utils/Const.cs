using UnityEngine;

namespace Utils
{
	public static class Const
	{
		/// <summary>
		/// The viewport, 0 to 1 on both axes.
		/// </summary>
		public static readonly Rect UnitRect = new Rect(0f, 0f, 1f, 1f);
	}
}
