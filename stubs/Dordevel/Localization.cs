// Replacement for the maker's SDK (Dordevel): languages and strings from Resources/Localization, and LocalizeText.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;

namespace Dordevel
{
    // Resources/Localization holds "languages" and "strings": each key with one text per language.
    public static class Localizator
    {
        private const string KeyLanguage = "Localizator_Language";

        private static Table table;

        private class Table
        {
            public string[] languages { get; set; }
            public Dictionary<string, string[]> strings { get; set; }
        }

        private static Table Data => table ??= JsonSerializer.Deserialize<Table>(Resources.Load<TextAsset>("Localization").text);

        public static string[] Languages => Data.languages;

        public static event Action OnLanguageChanged;

        public static string GetLanguage()
        {
            var language = SavePrefs.Get(KeyLanguage, Languages[0]);
            return Array.IndexOf(Languages, language) >= 0 ? language : Languages[0];
        }

        public static void SetLanguage(string language)
        {
            SavePrefs.Set(KeyLanguage, language);
            SavePrefs.Save();
            OnLanguageChanged?.Invoke();
        }

        // A missing key is shown as the key itself.
        public static string localized(string key) =>
            Data.strings.TryGetValue(key, out var texts) ? texts[Array.IndexOf(Languages, GetLanguage())] : key;

        public static string s(string key) => localized(key);
    }

    [RequireComponent(typeof(Text))]
    public class LocalizeText : MonoBehaviour
    {
        [SerializeField]
        private string id;

        public string ID
        {
            get => id;
            set
            {
                id = value;
                Refresh();
            }
        }

        public Text Text => GetComponent<Text>();

        public static string FirstLetterToUpper(string text) =>
            string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1);

        private void OnEnable()
        {
            Localizator.OnLanguageChanged += Refresh;
            Refresh();
        }

        private void OnDisable() => Localizator.OnLanguageChanged -= Refresh;

        private void Refresh()
        {
            if (!string.IsNullOrEmpty(id))
                Text.text = Localizator.s(id);
        }
    }
}
