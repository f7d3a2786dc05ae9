/*
 * Main menu that shows and edits the local user's nickname and initialises the user stats panel.
 * Its buttons open skins or options or start a match, each logging an analytics event and/or
 * playing a click.
 */
using Dordevel;
using Dordevel.UI;
using Gameplay;
using Data;
using static Data.Users;
using Dordevel.Helpers.Singletons;

using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
	public class MainMenuScreen : AbstractScreen
	{
		[SerializeField]
		private InputField nicknameField;
		[SerializeField]
		private UserStats userStats;

		public override void Init()
		{
			base.Init();
			if (nicknameField)
			{
				nicknameField.text = Users.Instance.Local.Name;
				nicknameField.onEndEdit.AddListener(OnNicknameChanged);
			}
			userStats?.Init();
		}

		public void ShowSkins()
		{
			ScreenController.Show<SkinsScreen>();
			Amplitude.Instance.logEvent("click_skins");
			SoundManager.PlayClick();
		}

		public void StartGame()
		{
			// Starting is requested by setting the gameplay controller's IsStarted flag rather
			// than by a direct call.
			GameplayController.Instance.IsStarted = true;
			SoundManager.PlayClick();
		}

		public void ShowOptions()
		{
			ScreenController.Show<OptionsPopup>();
			Amplitude.Instance.logEvent("click_options");
			SoundManager.PlayClick();
		}

		private void OnNicknameChanged(string newNickname)
		{
			if (nicknameField)
			{
				User user = Users.Instance.Local;
				user.Name = newNickname;
				// The field is rewritten from user.Name after the assignment, so it shows whatever
				// the User setter stored.
				nicknameField.text = user.Name;
			}
			Amplitude.Instance.logEvent("change_nickname");
			// Adds 1 to a running per-user count of nickname changes.
			Amplitude.Instance.addUserProperty("nickname_change_count", 1);
		}
	}
}
