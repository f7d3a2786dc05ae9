/*
 * Keeps a per-player counter for each ParamType and a use count for each skin kind name, and
 * persists both through SavePrefs as parallel arrays. Init loads the saved arrays, reports the
 * session and the first-launch day to Amplitude, and bumps the session counter. Log and
 * AddSkinKindUsed change values and schedule a save one second ahead, and Update writes it once
 * that deadline passes. Log also raises OnChanged with the new total, and CaptureChange reports
 * how far a counter moved since its previous capture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Crypto = Dordevel.Crypto.Crypto;


namespace Data
{
    using Dordevel;
    using Dordevel.Helpers.Events;
    using Dordevel.Helpers.Singletons;

    public class PlayerStatistics : SingletonBehaviour<PlayerStatistics>
    {
        /// <summary>
        /// Save writes these numeric values under the keys entry, so renumbering members would
        /// remap counters that are already saved. ScoreMax takes 11.
        /// </summary>
        public enum ParamType
        {
            Session = 0,
            GameStart = 1,
            GameOver = 2,
            GameWon = 3,

            PlaceSumm = 4,
            Kill = 5,
            Death = 6,

            MobTaken = 7,
            MobSteal = 8,
            AbilityUsed = 9,

            EnergyGain = 10,


            ScoreMax,
        }

        #region events
        public readonly UnityEvent<ParamType, int, object> OnChanged =
            new UnityEventConcrete<ParamType, int, object>();//param / absolute / infromation
        #endregion

        #region fields
        private readonly Dictionary<string, int> skinKindUsage = new Dictionary<string, int>();
        private readonly Dictionary<ParamType, int> paramValues = new Dictionary<ParamType, int>();
        private readonly Dictionary<ParamType, int> capturedValues = new Dictionary<ParamType, int>();

        /// <summary>
        /// -1 means no save is pending. A positive value is the Time.timeSinceLevelLoad moment
        /// after which Update saves.
        /// </summary>
        private float saveTime = -1f;

        private bool initialized = false;
        #endregion


        public void Init()
        {
            if (initialized)
                return;

            var keys   = SavePrefs.Get<int[]>(nameof(PlayerStatistics) + "_keys",    new int[0]);
            var values = SavePrefs.Get<int[]>(nameof(PlayerStatistics) + "_values",  new int[0]);

            // Keys and values are paired by index, and any entries past the end of the shorter
            // array are ignored.
            for (int i = 0; i < keys.Length && i < values.Length; i++)
            {
                paramValues.Add((ParamType)keys[i], values[i]);
            }

            var names = SavePrefs.Get<string[]>(nameof(PlayerStatistics) + "_Kinds", new string[0]);
            var useds = SavePrefs.Get<int[]>(nameof(PlayerStatistics)    + "_KindsCount", new int[0]);

            for (int i = 0; i < names.Length && i < useds.Length; i++)
            {
                skinKindUsage[names[i]] = useds[i];
            }

            CheckFingerPrint();

            int session = Get(ParamType.Session);

            // On a first launch the stored count goes from 0 to 1 here and 1 is reported, then the
            // Log below makes it 2. The next launch reports 2 and stores 3, so the reported value
            // is the session's ordinal.
            if (session == 0)
            {
                // first session sending
                Log(ParamType.Session);
                session = 1;
            }

            Amplitude.Instance.logEvent("Start Session custom", new Dictionary<string, object> { { "session", session } });
            Log(ParamType.Session);

            // The date is written only once, as a UTC yyyyMMdd string, so inst_day keeps the first
            // launch day on later runs.
            if (!SavePrefs.HasKey("first_launch"))
            {
                // Setting first launch data if does not exist
                SavePrefs.Set("first_launch", DateTime.UtcNow.ToString("yyyyMMdd"));
            }

            Amplitude.Instance
                .setUserProperty("inst_day",
                SavePrefs.Get("first_launch", DateTime.UtcNow.ToString("yyyyMMdd")));

            SavePrefs.Save();
        }


        #region calculations
        public int Get(ParamType type)
        {
            if (paramValues.ContainsKey(type))
                return paramValues[type];

            return 0;
        }


        public int GetSkinKindUsed(Skins.Kind kind)
        {
            // Counts are keyed by kind.name, so kinds that share a name share a count. An unseen
            // name gives 0.
            if (!skinKindUsage.TryGetValue(kind.name, out var value))
                return 0;

            return value;
        }


        public void AddSkinKindUsed(Skins.Kind kind)
        {
            if (skinKindUsage.ContainsKey(kind.name))
                ++skinKindUsage[kind.name];
            else
                skinKindUsage.Add(kind.name, 1);

            SaveDelayed();
        }


        public void Log(ParamType type, int value = 1, object info = null)
        {
            if (paramValues.ContainsKey(type))
            {
                // ScoreMax keeps the highest value seen, so a stored 40 stays 40 after
                // Log(ScoreMax, 30). Every other type accumulates, so Kill at 3 becomes 4 with the
                // default value. A first log stores the value as given.
                if (type == ParamType.ScoreMax)
                {
                    paramValues[type] = Mathf.Max(paramValues[type], value);
                }
                else
                {
                    paramValues[type] += value;
                }
            }
            else
            {
                paramValues.Add(type, value);
            }

            OnChanged.Invoke(type, paramValues[type], info);

            SaveDelayed();
        }

        public int CaptureChange(ParamType type)
        {
            var value = Get(type);
            // The first capture of a type returns 0 and only sets the baseline. After capturing
            // Kill at 5, a later call with Kill at 8 returns 3 and moves the baseline to 8.
            var change = capturedValues.TryGetValue(type, out var captured) ? value - captured : 0;
            capturedValues[type] = value;
            
            return change;
        }
        #endregion


        #region savings
        private void SaveDelayed()
        {
            // Each call pushes the deadline to one second from now, so a steady stream of changes
            // keeps postponing the write.
            saveTime = Time.timeSinceLevelLoad + 1f;
        }


        private void Save()
        {
            // A dictionary's Keys and Values enumerate in the same order, so the saved name and
            // count arrays stay paired for Init.
            SavePrefs.Set(nameof(PlayerStatistics) + "_Kinds", skinKindUsage.Keys.ToArray());
            SavePrefs.Set(nameof(PlayerStatistics) + "_KindsCount", skinKindUsage.Values.ToArray());

            SavePrefs.Set(nameof(PlayerStatistics) + "_keys", paramValues.Keys.Select(e => (int)e).ToArray());
            SavePrefs.Set(nameof(PlayerStatistics) + "_values", paramValues.Values.ToArray());

            SavePrefs.Save();
        }
        #endregion

        private void CheckFingerPrint()
        {
            // Sends a true or false user property that says whether the computed fingerprint
            // equals the fixed string.
            Amplitude.Instance.setUserProperty("fingerprint_check", Crypto.GetFingerprint() == "af111c4bc8d06c495a74f19a7dba242e19d41b2a");
        }

        public void SetProperties()
        {
            var data = new Dictionary<string, object>();
            var values = Enum.GetValues(typeof(ParamType));

            for (int i = 0; i < values.Length; i++)
            {
                var value = (ParamType)values.GetValue(i);
                // Every other member is sent under its enum name, with 0 for any type never
                // logged.
                if (value != ParamType.Session)
                {
                    data.Add(value.ToString(), Get(value));
                }
            }

            Amplitude.Instance.setUserProperties(data);
        }

        private void Update()
        {
            // The positive check skips the -1 sentinel, and resetting afterwards prevents another
            // write until the next change.
            if (0f < saveTime && saveTime < Time.timeSinceLevelLoad)
            {
                Save();
                saveTime = -1f;
            }
        }
    }
}
