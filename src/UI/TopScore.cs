/*
 * Keeps a label showing the local user's maximum score by listening to statistics changes.
 */
using Data;
using Data.Statistics;
using Dordevel.Helpers.Singletons;

using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class TopScore : MonoBehaviour
	{
		[SerializeField]
		private Text scoreLabel;

		private void Start()
		{
			UserStatistics statistics = Users.Instance.Local.Statistics;
			statistics.OnChanged.AddListener(OnStatisticChanged);
			// Calls the handler once with the stored value, so the label is filled before any
			// change arrives.
			OnStatisticChanged(UserStat.ScoreMax, statistics.Get(UserStat.ScoreMax), null);
		}

		private void OnDestroy()
		{
			Users.Instance.Local.Statistics.OnChanged.RemoveListener(OnStatisticChanged);
		}

		private void OnStatisticChanged(UserStat type, int value, object info)
		{
			// Other statistics arrive on the same event and are ignored.
			if (type == UserStat.ScoreMax)
			{
				if (scoreLabel)
				{
					scoreLabel.text = value.ToString();
				}
			}
		}
	}
}
