/*
 * Switches the HUD's screens as gameplay moves through its phases, and raises reward and kill
 * popups for the local user. Init must run first. It wires the gameplay events, records the local
 * user's rank and the skin kinds already owned, and subscribes to skin and statistics events.
 * CheckReward and the skin handler compare new values against those records, then advance them so
 * each gain is announced once.
 */
using Dordevel;
using Gameplay;
using Gameplay.Units;
using UI.Screens;
using Dordevel.UI;
using Data;
using static Data.Users;
using Data.Statistics;
using Data.Skins;
using Dordevel.Helpers.Singletons;

using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

namespace UI
{
	[RequireComponent(typeof(ScreenController))]
	public class HUDController : SingletonBehaviour<HUDController>
	{
		/// <summary>
		/// Kinds with at least one owned skin; decides whether a newly owned skin is announced on
		/// its own or as a new kind.
		/// </summary>
		private readonly HashSet<Kind> ownedKindsOld = new HashSet<Kind>();
		private User localUser;
		private int rankOld;

		public void Init(GameplayController gameplay)
		{
			gameplay.OnInitialized.AddListener((_) => ScreenController.Show<MainMenuScreen>());
			gameplay.OnStarted.AddListener(() => ScreenController.Show<GameplayScreen>());
			gameplay.OnFinished.AddListener(() => ScreenController.Show<FinishScreen>());

			localUser = Users.Instance.Local;
			rankOld = localUser.Rank;
			localUser.OnSkinOwned.AddListener(OnLocalPlayerSkinOwned);

			foreach (Skin skin in Skins.Instance.AllSkins)
			{
				if (localUser.IsOwned(skin))
				{
					ownedKindsOld.Add(skin.Kind);
				}
			}
			localUser.Statistics.OnChanged.AddListener(OnStatisticChange);
		}

		/// <summary>
		/// Shows at most one reward per call, rank-up first and then a content delivery, and
		/// returns true when something was shown.
		/// </summary>
		public bool CheckReward()
		{
			if (localUser.Rank > rankOld)
			{
				ScreenController.Show<RewardPopup>(new object[] { localUser, Score.Experience });
				Amplitude.Instance.logEvent("levelup", new Dictionary<string, object>() { { "rank", localUser.Rank } });
				rankOld = localUser.Rank;
				return true;
			}

			if (ContentController.Instance.CheckAndDeliver())
			{
				return true;
			}

			return false;
		}

		private void OnDestroy()
		{
			localUser?.OnSkinOwned.RemoveListener(OnLocalPlayerSkinOwned);
			localUser?.Statistics.OnChanged.RemoveListener(OnStatisticChange);
		}

		private void OnLocalPlayerSkinOwned(Skin skin)
		{
			// The first skin of a kind is announced as the kind; later skins of an already owned
			// kind are announced one by one.
			if (ownedKindsOld.Contains(skin.Kind))
			{
				ScreenController.Show<RewardPopup>(new object[] { skin });
			}
			else
			{
				ScreenController.Show<RewardPopup>(new object[] { skin.Kind });
			}
			ownedKindsOld.Add(skin.Kind);
		}

		private void OnStatisticChange(UserStat type, int value, object info)
		{
			if (type == UserStat.Kill && info is Unit unit)
			{
				ScreenController.Show<KillPopup>(new object[] { unit.Player });
			}
		}
	}
}
