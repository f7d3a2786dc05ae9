// Replacement for the maker's SDK (Dordevel): SoundManager keeps the levels and vibration in SavePrefs; sources play silently and no device vibrates.
using System.Collections.Generic;
using UnityEngine;

namespace Dordevel
{
    public static class SoundManager
    {
        private const string KeySound = "SoundManager_Sound";
        private const string KeyMusic = "SoundManager_Music";
        private const string KeyVibration = "SoundManager_Vibration";

        private static readonly Dictionary<string, AudioSource> sources = new Dictionary<string, AudioSource>();
        private static GameObject root;

        public static float GetSoundLevel() => SavePrefs.Get(KeySound, 1f);
        public static void SetSoundLevel(float level) => Store(KeySound, level);
        public static float GetMusicLevel() => SavePrefs.Get(KeyMusic, 1f);
        public static void SetMusicLevel(float level) => Store(KeyMusic, level);
        public static bool GetVibration() => SavePrefs.Get(KeyVibration, true);
        public static void SetVibration(bool vibration) => Store(KeyVibration, vibration);

        // One source per clip, kept over scene loads.
        public static AudioSource Play(string clipName, bool loop = false)
        {
            if (!root)
            {
                root = new GameObject(nameof(SoundManager));
                Object.DontDestroyOnLoad(root);
            }
            if (!sources.TryGetValue(clipName, out var source) || !source)
            {
                source = new GameObject(clipName).AddComponent<AudioSource>();
                source.transform.SetParent(root.transform);
                sources[clipName] = source;
            }
            source.gameObject.SetActive(true);
            source.loop = loop;
            source.volume = GetSoundLevel();
            source.Play();
            return source;
        }

        public static void PlayClick() => Play("click");

        public static void Vibrate(float duration) { }

        private static void Store<T>(string key, T value)
        {
            SavePrefs.Set(key, value);
            SavePrefs.Save();
        }
    }
}
