// Replacement for the maker's SDK (Dordevel): SavePrefs over PlayerPrefs, and the build fingerprint.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using UnityEngine;

namespace Dordevel
{
    // Strings are kept as they are and other values as JSON; the extra flag is accepted and changes nothing.
    public static class SavePrefs
    {
        public static void Init() { }

        public static bool HasKey(string key) => PlayerPrefs.HasKey(key);
        public static void DeleteKey(string key) => PlayerPrefs.DeleteKey(key);
        public static void Save() => PlayerPrefs.Save();

        public static T Get<T>(string key, T defaultValue, bool encrypted = false) =>
            !PlayerPrefs.HasKey(key) ? defaultValue :
            typeof(T) == typeof(string) ? (T)(object)PlayerPrefs.GetString(key) :
            JsonSerializer.Deserialize<T>(PlayerPrefs.GetString(key));
        public static void Set<T>(string key, T value, bool encrypted = false) =>
            PlayerPrefs.SetString(key, value is string text ? text : JsonSerializer.Serialize(value));

        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static void SetFloat(string key, float value) => Set(key, value);
    }
}

namespace Dordevel.Crypto
{
    public static class Crypto
    {
        // SHA-1 of the game's assembly, so every build has its own.
        public static string GetFingerprint() =>
            Convert.ToHexString(SHA1.HashData(File.ReadAllBytes(typeof(Crypto).Assembly.Location))).ToLowerInvariant();
    }
}
