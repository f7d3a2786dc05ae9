/*
 * In-match screen whose Init hands the crowd, unit, bonus and game-mode singletons to its score
 * bar, marks, timer and kill counter.
 */
using UI.Gameplay;
using Dordevel.UI;
using Dordevel.Helpers.Singletons;

using Gameplay;
using Gameplay.Units;
using Gameplay.Bonuses;

using Scenes;

using UnityEngine;

namespace UI.Screens
{
	public class GameplayScreen : AbstractScreen
	{
		[SerializeField]
		private ScoresBar scoresBar;
		[SerializeField]
		private HUDMarks marks;
		[SerializeField]
		private Timer timer;
		[SerializeField]
		private KillsCount killsCount;

		public override void Init()
		{
			base.Init();
			UnitsController units = UnitsController.Instance;
			CrowdController crowds = CrowdController.Instance;
			BonusesController bonuses = BonusesController.Instance;
			GameModeController mode = GameModeController.Instance;
			scoresBar?.Init(crowds);
			marks?.Init(units, bonuses);
			timer?.Init(mode);
			killsCount?.Init();
		}

		/// <summary>
		/// Restarts the current scene through the scene controller.
		/// </summary>
		public void RestartLevel()
		{
			ScenesController.Instance.Restart();
		}

		/// <summary>
		/// Back does nothing during a match.
		/// </summary>
		public override void OnBackPressed() { }
	}
}
