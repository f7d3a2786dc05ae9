using Gameplay;
using Dordevel;
using Dordevel.UI;

using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
	public class KillPopup : AbstractPopup
	{
		[SerializeField]
		private Text message;
		[SerializeField, Range(0.0f, 5.0f)]
		private float showDuration = 2.0f;

		/// <summary>
		/// Any args other than a single player still show the popup, with the message left
		/// unchanged.
		/// </summary>
		public override void Show(object[] args = null)
		{
			base.Show(args);
			if (args?.Length == 1 && args[0] is PlayersController.Player player)
			{
				Show(player);
			}
			// Closes itself after showDuration seconds as if back was pressed; a close still
			// pending from an earlier show is dropped.
			CancelInvoke(nameof(OnBackPressed));
			Invoke(nameof(OnBackPressed), showDuration);
		}

		private void Show(PlayersController.Player player)
		{
			if (message)
			{
				// The victim's name is coloured with their skin colour.
				message.text = LocalizeText.FirstLetterToUpper($"{Localizator.s("message_kill")} <color=#{ColorUtility.ToHtmlStringRGB(player.User.Skin.Color)}>{player.User.Name}</color>");
			}
		}
	}
}
