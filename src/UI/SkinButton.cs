/*
 * Toggle for one skin in a grid. Init crops the RawImage texture to this button's cell, shows the
 * delivery condition's message if one is given, and rebinds the toggle so the callback fires only
 * when it is switched on.
 */
using Data.Skins;
using Gameplay;

using System;

using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	[RequireComponent(typeof(Toggle))]
	public class SkinButton : MonoBehaviour
	{
		[SerializeField]
		private RawImage view;
		[SerializeField]
		private Text infoText;

		public RawImage View => view;

		private Toggle toggle;

		private void Awake()
		{
			toggle = GetComponent<Toggle>();
		}

		public void Init(Vector2Int gridSize, bool isOn, Action callback, ContentController.DeliveryCondition deliveryCondition)
		{
			if (View)
			{
				Vector2 size = new Vector2(1.0f / gridSize.x, 1.0f / gridSize.y);
				int index = transform.GetSiblingIndex();
				// Cells are picked by sibling index, row by row from the top, with the row flipped
				// because UV y starts at the bottom. In a 4x2 grid, index 5 is column 1, row 1,
				// giving uvRect (0.25, 0, 0.25, 0.5).
				View.uvRect = new Rect(index % gridSize.x * size.x, (gridSize.y - 1 - index / gridSize.x) * size.y, size.x, size.y);
			}
			if (infoText)
			{
				infoText.gameObject.SetActive(deliveryCondition != null);
				infoText.text = Dordevel.LocalizeText.FirstLetterToUpper(deliveryCondition?.Message);
			}
			// Old listeners are removed before isOn is set, so this programmatic change does not
			// fire the previous callback.
			toggle.onValueChanged.RemoveAllListeners();
			toggle.isOn = isOn;
			toggle.onValueChanged.AddListener((on) => { if (on) callback.Invoke(); });
		}

		public void Deinit()
		{
			toggle.onValueChanged.RemoveAllListeners();
		}
	}
}
