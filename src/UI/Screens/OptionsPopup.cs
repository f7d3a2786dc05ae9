/*
 * Options popup whose buttons toggle sound, music, vibration and language. Each switch flips the
 * setting in SoundManager or Localizator and logs the new state to analytics. It then calls
 * OnChange, which rebuilds all three localized on/off labels and tints their graphics from the
 * current settings. OnChange also runs on each language change (subscribed in Awake, removed in
 * OnDestroy) and before each Show.
 */
using Dordevel;
using Dordevel.UI;

using System;

using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
	public class OptionsPopup : AbstractPopup
	{
		[SerializeField]
		private Text soundLabel;
		[SerializeField]
		private Text musicLabel;
		[SerializeField]
		private Text vibrationLabel;
		[SerializeField]
		private Graphic soundGraphic;
		[SerializeField]
		private Graphic musicGraphic;
		[SerializeField]
		private Graphic vibrationGraphic;
		[SerializeField]
		private Color colorEnabled;
		[SerializeField]
		private Color colorDisabled;

		public void SwitchLanguage()
		{
			// Cycles to the next language and wraps at the end: with three languages, index 2
			// becomes (2 + 1) % 3 = 0. If the current language is not in the list, IndexOf gives
			// -1 and the first language is chosen.
			int index = Array.IndexOf(Localizator.Languages, Localizator.GetLanguage());
			Localizator.SetLanguage(Localizator.Languages[(index + 1) % Localizator.Languages.Length]);
			Amplitude.Instance.logEvent("switch_language", new System.Collections.Generic.Dictionary<string, object>() { { "name", Localizator.GetLanguage().ToString()} });
			Amplitude.Instance.setUserProperty("language", Localizator.GetLanguage().ToString());
		}

		public void SwitchSound()
		{
			// Sound counts as on above 0.5 here, so a level at or below 0.5 switches to full and a
			// higher level to silent.
			SoundManager.SetSoundLevel((SoundManager.GetSoundLevel() > 0.5f) ? 0.0f : 1.0f);
			soundLabel.text = LocalizeText.FirstLetterToUpper(Localizator.localized("sound") + " " + Localizator.localized(SoundManager.GetSoundLevel() > 0.0f ? "on" : "off"));
			bool sound = SoundManager.GetSoundLevel() > 0.5f;
            Amplitude.Instance.logEvent("switch_sound", new System.Collections.Generic.Dictionary<string, object>() { { "state", sound} });
			Amplitude.Instance.setUserProperty("sound", sound);
			OnChange();
		}

		public void SwitchMusic()
		{
			// Music toggles on any non-zero level: a level above 0 becomes 0, and exactly 0
			// becomes 1.
			SoundManager.SetMusicLevel((SoundManager.GetMusicLevel() > 0.0f) ? 0.0f : 1.0f);
			musicLabel.text = LocalizeText.FirstLetterToUpper(Localizator.localized("music") + " " + Localizator.localized(SoundManager.GetMusicLevel() > 0.0f ? "on" : "off"));
			bool music = SoundManager.GetMusicLevel() > 0.5f;
			Amplitude.Instance.logEvent("switch_music", new System.Collections.Generic.Dictionary<string, object>() { { "state", music} });
			Amplitude.Instance.setUserProperty("music", music);
			OnChange();
		}

		public void SwitchVibration()
		{
			SoundManager.SetVibration(!SoundManager.GetVibration());
			vibrationLabel.text = LocalizeText.FirstLetterToUpper(Localizator.localized("vibration") + " " + Localizator.localized(SoundManager.GetVibration() ? "on" : "off"));
			bool vibration = SoundManager.GetVibration();
            Amplitude.Instance.logEvent("switch_vibration", new System.Collections.Generic.Dictionary<string, object>() { { "state", vibration} });
			Amplitude.Instance.setUserProperty("vibration", vibration);
			OnChange();
		}

		private void Awake()
		{
			Localizator.OnLanguageChanged += OnChange;
		}

		private void OnDestroy()
		{
			Localizator.OnLanguageChanged -= OnChange;
		}

		private void OnChange()
		{
			// Compares with a tiny epsilon rather than zero, so a level such as 0.0000001 is shown
			// as off.
			bool sound = SoundManager.GetSoundLevel() > 0.000001f;
			soundLabel.text = LocalizeText.FirstLetterToUpper(Localizator.localized("sound") + " " + Localizator.localized(sound ? "on" : "off"));
			soundGraphic.color = sound ? colorEnabled : colorDisabled;
			bool music = SoundManager.GetMusicLevel() > 0.000001f;
			musicLabel.text = LocalizeText.FirstLetterToUpper(Localizator.localized("music") + " " + Localizator.localized(music ? "on" : "off"));
			musicGraphic.color = music ? colorEnabled : colorDisabled;
			bool vibration = SoundManager.GetVibration();
			vibrationLabel.text = LocalizeText.FirstLetterToUpper(Localizator.localized("vibration") + " " + Localizator.localized(vibration ? "on" : "off"));
			vibrationGraphic.color = vibration ? colorEnabled : colorDisabled;
		}

		/// <summary>
		/// Labels are refreshed before the base Show is called.
		/// </summary>
		public override void Show(object[] args = null)
		{
			OnChange();
			base.Show(args);
		}
	}
}
