/*
 * End-of-match screen. Show reads the outcome from the game mode and titles the screen from it,
 * then fills the leaderboard and the local reward. It finishes by forcing an immediate layout
 * rebuild of each listed root. Pressing back first lets HUDController show any pending reward, and
 * restarts the scene only when none remains.
 */
using Dordevel.UI;
using Dordevel;
using UI.Gameplay;
using Dordevel.Helpers.Extensions;
using Gameplay;
using Gameplay.Units;
using Dordevel.Helpers.Singletons;
using Scenes;

using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
	public class FinishScreen : AbstractScreen
	{
		[SerializeField]
		private LocalizeText title;
		[SerializeField]
		private Transform leaderboardPlace;
		[SerializeField]
		private Text rewardExperience;
		[SerializeField]
		private GameObject loseVisible;
		[SerializeField]
		private RectTransform[] layoutRoots;

		private GameModeController mode;
		private CrowdController crowds;
		private UnitsController units;

		/// <summary>
		/// Each back press shows at most one pending reward; the restart and interstitial happen
		/// only on a press where CheckReward finds nothing left.
		/// </summary>
		public override void OnBackPressed()
		{
			if(!HUDController.Instance.CheckReward())
			{
				ScenesController.Instance.Restart();
				DordevelLocator.getPlugin().ShowInterstitial();
			}
			SoundManager.PlayClick();
		}

		public override void Show(object[] args = null)
		{
			base.Show(args);

			mode = GameModeController.Instance;
			crowds = CrowdController.Instance;
			units = UnitsController.Instance;

			if (title)
			{
				// The localization ID is the outcome name plus _title, e.g. Win_title.
				title.ID = mode.GameResult.ToString() + "_title";
			}

			switch (mode.GameResult)
			{
				case GameModeController.Outcome.TimeOut:
				case GameModeController.Outcome.Win:
					BuildLeaderboard(false);
					break;
				case GameModeController.Outcome.Lose:
					if (title)
					{
						var user = units.LocalPlayerUnit.Crowd.Player.User;
						string color = ColorUtility.ToHtmlStringRGB(user.Skin.Color);
						// The localized lose title is used as a format string, and its placeholder
						// becomes the local player's name coloured with their skin colour.
						title.Text.text = string.Format(title.Text.text, $"<color=#{color}>{user.Name}</color>");
					}
					BuildLeaderboard(true);
					break;
			}

			if (rewardExperience)
			{
				// Reward experience depends on the local crowd's place in the rating, the same
				// index BuildLeaderboard uses for each row.
				int index = crowds.GetCrowdIndexInRating(crowds.LocalPlayerCrowd);
				int experience = mode.GetRewardExperience(index);
				rewardExperience.text = experience.ToString();
			}
			if (loseVisible)
			{
				loseVisible.SetActive(mode.GameResult == GameModeController.Outcome.Lose);
			}
			for(int i = 0; i < layoutRoots.Length; i++)
            {
				LayoutRebuilder.ForceRebuildLayoutImmediate(layoutRoots[i]);
			}
		}

		/// <summary>
		/// Reuses or clones child rows under leaderboardPlace, numbered by activeRows so skipped
		/// crowds leave no gaps. With onlyLocal, only the local player's row is built, but its
		/// place and reward still come from its full rating index i.
		/// </summary>
		private void BuildLeaderboard(bool onlyLocal)
		{
			if (leaderboardPlace == null)
			{
				return;
			}
			List<LeaderboardRow> rows = null;
			var ratedCrowds = crowds.RatedCrowds;
			int activeRows = 0;
			for (int i = 0; i < ratedCrowds.Count; i++)
			{
				var ratedCrowd = ratedCrowds[i];
				if (onlyLocal && !ratedCrowd.Player.IsLocal)
				{
					continue;
				}
				LeaderboardRow row = leaderboardPlace.GetChildOrClone(activeRows++, ref rows);
				row.Init(ratedCrowd, mode.GetRewardExperience(i), i);
			}
		}
	}
}
