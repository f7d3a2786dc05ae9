/*
 * Displays the local user's rank, experience toward the next rank and a matching progress bar,
 * subscribing to score changes in Init and unsubscribing in OnDestroy.
 */
using Data;
using static Data.Users;
using Dordevel;
using Dordevel.Helpers.Singletons;

using System;

using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class UserStats : MonoBehaviour
	{
		[SerializeField]
		private Text rank;
		[SerializeField]
		private Text vacantExperience;
		[SerializeField]
		private Slider rankProgress;

		private User localUser;

		public void Init()
		{
			localUser = Users.Instance.Local;
			localUser.OnScoreChanged.AddListener(UpdateScore);
			// Runs the handler once per Score value to draw the initial state; only Experience
			// changes anything.
			foreach (Score score in Enum.GetValues(typeof(Score)))
			{
				UpdateScore(score, localUser[score]);
			}
		}

		private void OnDestroy()
		{
			localUser?.OnScoreChanged.RemoveListener(UpdateScore);
		}

		private void UpdateScore(Score score, int value)
		{
			if (score == Score.Experience)
			{
				int delta = localUser.VacantExperience;
				int next = localUser.NextRankExperienceDelta;
				if (rank)
				{
					rank.text = localUser.Rank.ToString();
				}
				if (vacantExperience)
				{
					// A next-rank delta of zero or less is treated as the top rank and shows the
					// localized full text in capitals; otherwise the text reads e.g. 40/100.
					vacantExperience.text = (next > 0) ? $"{delta}/{next}" : Localizator.s("full").ToUpper();
				}
				if (rankProgress)
				{
					if (next > 0)
					{
						rankProgress.maxValue = next;
						rankProgress.value = delta;
					}
					else
					{
						// Sets maxValue and then value to 1, so the bar shows full at the top
						// rank.
						rankProgress.value = rankProgress.maxValue = 1.0f;
					}
				}
			}
		}
	}
}
