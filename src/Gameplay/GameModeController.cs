/*
 * Runs a match from start to finish. On the gameplay start event it logs start statistics and an
 * analytics event, then runs a timer coroutine that ends the game when time runs out, or ends it
 * early when the local player's unit changes crowd. Finishing computes the local place from the
 * crowd rating, adjusts the stored difficulty, awards experience to every crowd by place, logs
 * statistics and analytics, plays a result sound and marks gameplay finished. Difficulty and mode
 * are kept in player preferences.
 */
using System.Collections;
using System.Collections.Generic;
using Data;
using Data.Statistics;
using Gameplay.Units;
using UnityEngine;
using Utils;
using Dordevel;
using Dordevel.Helpers;
using Dordevel.Helpers.Singletons;

namespace Gameplay
{
	/// <summary>
	///     Provides functionality to check, notify, distribute and store rewards.
	/// </summary>
	public class GameModeController : SingletonBehaviour<GameModeController>
	{
		// Public.

		public static float    Difficulty                      { get => Mathf.Clamp01(SavePrefs.GetFloat(KeyDifficulty)); set => SavePrefs.SetFloat(KeyDifficulty, Mathf.Clamp01(value)); }
		/// <summary>
		/// Rises toward 1 with wins: 0 wins gives 0, 1 gives 0.5, 3 gives 0.75.
		/// </summary>
		public static float    ExperienceDifficulty            { get { var wins = Users.Instance.Local.Statistics.Get(UserStat.GameWon); return 1 - 1f / (wins + 1); } }
		/// <summary>
		/// A stored value outside the enum falls back to Timer.
		/// </summary>
		public static GameMode Mode                            { get { var mode = (GameMode)PlayerPrefs.GetInt(KeyMode); return System.Enum.IsDefined(typeof(GameMode), mode) ? mode : GameMode.Timer; } set => PlayerPrefs.SetInt(KeyMode, (int)value); }
		public        Outcome  GameResult                      { get; private set; }

		public float ModeTimerDuration  => modeTimerDuration;
		public float TimeLeft           { get; private set; }

		// Unity.

		protected override bool Destroyable => true;

		// Startup.

		public void Init(GameplayController gameplay, UnitsController units)
		{
			this.gameplay = gameplay;
			gameplay.OnStarted.AddListener(OnGameStart);
			this.units = units;
		}

		// Shared.

		/// <summary>
		///     Returns how many reward to assign for the specified place.
		/// </summary>
		/// <param name="placeIndex">The index of the place (in most cases less than 4). </param>
		/// <returns>How much is rewarded</returns>
		public int GetRewardExperience(int placeIndex)
		{
			// Places past the end of the array get the last entry's reward.
			return experienceByPlace[Mathf.Clamp(placeIndex, 0, experienceByPlace.Length - 1)];
		}

		// Internal.

		[SerializeField, Range(5f, 300f)] private float  modeTimerDuration = 90f;
		[SerializeField, Range(1, 10)]    private int    winsForMaxDifficulty = 3;
		[SerializeField]                  public  int[]  experienceByPlace;
		private const string             KeyDifficulty = "GameModeController_Difficulty";
		private const string             KeyMode       = "GameplayController_Mode";

		private                 GameplayController gameplay;
		private UnitsController units;

		private void OnGameStart()
		{
			Users.Instance.Local.Statistics.Log(UserStat.GameStart, 1);
			foreach (var crowd in CrowdController.Instance.Crowds)
			{
				var stats = crowd.Player.User.Statistics;
				// These stats are captured at the start so the game-over event can report their
				// change during this match.
				stats.CaptureChange(UserStat.AbilityUsed);
				stats.CaptureChange(UserStat.EnergyGain);
				stats.CaptureChange(UserStat.Kill);
			}
			Amplitude.Instance.logEvent("game_start",
										new Dictionary<string, object>
										{
											["skin"]          = units.LocalPlayerUnit.Player.User.Skin.name,
											["skin_kind"]     = units.LocalPlayerUnit.Player.User.Skin.Kind.name,
											["skin_material"] = units.LocalPlayerUnit.Player.User.Skin.Material.name,
											["skin_color"]    = ColorUtility.ToHtmlStringRGB(units.LocalPlayerUnit.Player.User.Skin.Color),
										});
			switch (Mode)
			{
				case GameMode.Timer:
					// Any crowd change of the local player's unit ends the match as a loss.
					units.LocalPlayerUnit.OnCrowdChanged.AddListener(OnLocalPlayerCrowdChanged);
					StartCoroutine(TimerRoutine());
					break;
				default:
					Debug.LogError($"Start {Mode} is not implemented.");
					Mode = GameMode.Timer;
					break;
			}
		}

		private IEnumerator TimerRoutine()
		{
			AudioSource timerSound = null;
			TimeLeft = modeTimerDuration;
			do
			{
				yield return WaitFor.FixedUpdate;

				// Time left is read from the gameplay clock each physics step instead of being
				// summed from steps.
				TimeLeft = modeTimerDuration - gameplay.GameTime;
				if (TimeLeft < 10 && timerSound == null)
				{
					// The ticking sound starts once, in the last 10 seconds.
					timerSound = SoundManager.Play("tick-tock", true);
				}
			} while (TimeLeft > 1e-6f);
			TimeLeft = 0;
			timerSound.Stop();
			timerSound.gameObject.SetActive(false);
			FinishGame(Outcome.TimeOut);
		}

		private void OnLocalPlayerCrowdChanged(CrowdController.Crowd crowd)
		{
			FinishGame(Outcome.Lose);
		}

		private void FinishGame(Outcome result)
		{
			// Stops a second finish, for example the timer running out after a loss has already
			// ended the match.
			if (GameResult != Outcome.None) return; // Still processed.
			var stats = Users.Instance.Local.Statistics;
			var crowds = CrowdController.Instance;
			stats.LogSkinKindUsed(crowds.LocalPlayerCrowd.Player.User.Skin.Kind);
			stats.Log(UserStat.GameOver, 1);

			GameResult = result;
			var place        = crowds.GetCrowdIndexInRating(crowds.LocalPlayerCrowd);
			// Place 0 gives +1, place 1 gives +0.5, place 2 gives 0, place 3 gives -0.5, and place
			// 4 or later gives -1. Divided by a winsForMaxDifficulty of 3, a win raises difficulty
			// by 1/3, and the setter keeps the result within 0..1.
			var diffIncrease = Mathf.Clamp((2 - place) / 2f,-1f,1f);
			Difficulty += diffIncrease / winsForMaxDifficulty;

			var ratedCrowds = crowds.RatedCrowds;
			// Index i in the rating is that crowd's place, so each player earns the experience for
			// its own place.
			for (var i = 0; i < ratedCrowds.Count; i++) ratedCrowds[i].Player.User[Users.Score.Experience] += GetRewardExperience(i);

			if (place == 0)
			{
				// First place overrides whatever outcome was passed in and is recorded as a win.
				GameResult = Outcome.Win;
				stats.Log(UserStat.GameWon, 1);
			}

			stats.Log(UserStat.PlaceSumm,  place);
			stats.Log(UserStat.ScoreMax,   crowds.LocalPlayerCrowd.Count);
			Amplitude.Instance.logEvent("game_over",
										new Dictionary<string, object>
										{
											["place"]       = place + 1,
											["crowd_size"]  = crowds.LocalPlayerCrowd.Count,
											["result"]      = GameResult.ToString(),
											["fps"]         = Mathf.RoundToInt(FixedDeltaTimeTunner.Instance.AverageFPS),
											["ability_used"] = stats.GetChange(UserStat.AbilityUsed),
											["energy_gain"] = stats.GetChange(UserStat.EnergyGain),
											["kills"]       = stats.GetChange(UserStat.Kill),
											["number"]      = stats.Get(UserStat.GameOver),
										});

			// The top three places hear the win tune.
			SoundManager.Play(place < 3 ? "SUCCESS TUNE Win Complete 01" : "NEGATIVE Failure Descending Bell Run 02", false);
			
			switch (Mode)
			{
				case GameMode.Timer:
					break;
				default:
					Debug.LogError($"Finish {Mode} is not implemented.");
					Mode = GameMode.Timer;
					break;
			}
			Users.Instance.Local.Statistics.Save();
			// Statistics are saved before gameplay is flagged as finished.
			gameplay.IsFinished = true;
		}

		// Inner types.

		public enum GameMode
		{
			Timer,
		}

		public enum Outcome
		{
			None,
			TimeOut,
			Win,
			Lose,
		}
	}
}
