/*
 * Picks a random localized loading note whenever the object wakes or is enabled, by setting its
 * LocalizeText ID.
 */
using Dordevel;

using UnityEngine;

namespace UI
{
	[RequireComponent(typeof(LocalizeText))]
	public class LoadingNote : MonoBehaviour
	{
		[SerializeField]
		private int notesCount = 15;

		private void RefreshText()
		{
			if (!TryGetComponent(out LocalizeText text))
			{
				return;
			}
			// Random.Range with ints excludes the upper bound, so the default IDs run from
			// loading_note_0 to loading_note_14.
			text.ID = "loading_note_" + Random.Range(0, notesCount);
		}

		private void OnEnable()
		{
			RefreshText();
		}

		private void Awake()
		{
			RefreshText();
		}
	}
}
