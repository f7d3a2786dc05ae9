/*
 * Places a skin preview in a grid centred on its parent: Init gives the skin to its UnitView and
 * positions the object from its sibling index and cell size.
 */
using Data.Skins;
using Gameplay.Units;

using UnityEngine;

namespace UI
{
	public class SkinPlace : MonoBehaviour
	{
		[SerializeField]
		private UnitView view;
		[SerializeField]
		private Vector2 size;

		public UnitView View => view;
		public Vector2 Size => size;

		public void Init(Vector2Int gridSize, Skin skin)
		{
			if (View)
			{
				View.Skin = skin;
			}
			int index = transform.GetSiblingIndex();
			// Rows go downward through negative y, and the offset centres the grid. In a 3x2 grid
			// with Size (2,2), index 4 lands at (1,-1)*2 + (-2,1) = (0,-1).
			Vector2Int position = new Vector2Int(index % gridSize.x, -index / gridSize.x);
			Vector2 offset = (gridSize - Vector2Int.one) * Size * 0.5f;
			offset.x = -offset.x;
			transform.localPosition = (Vector2)position * Size + offset;
		}

		private void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.white;
			Gizmos.DrawWireCube(transform.position, Size);
		}
	}
}
