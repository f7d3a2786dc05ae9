/*
 * Keeps the player's statistics and skin-kind usage counts in memory, stores them through
 * SavePrefs and mirrors them to Amplitude. Init has to run first: it loads the saved parallel
 * arrays, reports a fingerprint check, logs and saves a new session, and records the first launch
 * day. Save writes the same arrays back and then pushes every statistic except Session as user
 * properties. The base UserStatistics holds the counters, raises OnChanged on each Log, and can
 * measure how much a statistic grew between two capture points.
 */
namespace Data.Statistics
{
	using Data.Skins;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using UnityEngine;
	using UnityEngine.Events;
	using Dordevel;
	using Dordevel.Helpers.Common;
	using Dordevel.Helpers.Events;

	public class LocalUserStatistics : UserStatistics
	{
		public void Init()
		{
			SavePrefs.Init();

			// Keys and values are stored as separate arrays, and pairing stops at the shorter one,
			// so only the unmatched tail of a longer array is dropped.
			int[] keys = SavePrefs.Get(@"PlayerStatistics_keys", new int[0]);
			int[] values = SavePrefs.Get(@"PlayerStatistics_values", new int[0]);
			int length = Mathf.Min(keys.Length, values.Length);
			for (int i = 0; i < length; i++)
				statistics.Add((UserStat)keys[i], values[i]);

			string[] nameKinds = SavePrefs.Get(@"PlayerStatistics_Kinds", new string[0]);
			int[] countKinds = SavePrefs.Get(@"PlayerStatistics_KindsCount", new int[0]);
			// Skin-kind counts are paired by asset name in the same way; if a name repeats, the
			// later count wins.
			int lengthKind = Mathf.Min(nameKinds.Length, countKinds.Length);
			for (int i = 0; i < lengthKind; i++)
				skinKindUsage[nameKinds[i]] = countKinds[i];

			CheckFingerPrint();

			// Every Init counts as a new session, saved at once, and the running total is sent.
			var session = Log(UserStat.Session);
			Save();
			Amplitude.Instance.logEvent("Start Session custom", new System.Collections.Generic.Dictionary<string, object>() { { "session", session } });

			// The install day is written only once, as a UTC yyyyMMdd string, and later launches
			// reuse it.
			if (!SavePrefs.HasKey("first_launch"))
			{
				SavePrefs.Set<string>("first_launch", System.DateTime.UtcNow.ToString(@"yyyyMMdd"));
				SavePrefs.Save();
			}
			Amplitude.Instance.setUserProperty("inst_day", SavePrefs.Get("first_launch", System.DateTime.UtcNow.ToString(@"yyyyMMdd")));
		}

		public override void Save()
		{
			// A Dictionary's Keys and Values enumerate in matching order, so each saved name stays
			// aligned with its count.
			SavePrefs.Set(@"PlayerStatistics_Kinds", skinKindUsage.Keys.ToArray());
			SavePrefs.Set(@"PlayerStatistics_KindsCount", skinKindUsage.Values.ToArray());

			SavePrefs.Set(@"PlayerStatistics_keys", statistics.Keys.Select(e => (int)e).ToArray());
			SavePrefs.Set(@"PlayerStatistics_values", statistics.Values.ToArray());

			SavePrefs.Save();

			// Properties are pushed after the prefs are written, so every Save also refreshes the
			// analytics profile.
			SetProperties();
		}

		private void CheckFingerPrint()
		{
			var fingerprint = Dordevel.Crypto.Crypto.GetFingerprint();
			// Only a true or false result of comparing the device fingerprint with a fixed value
			// is sent.
			Amplitude.Instance.setUserProperty("fingerprint_check", fingerprint == "af111c4bc8d06c495a74f19a7dba242e19d41b2a");
		}

		private void SetProperties()
		{
			var dic = new System.Collections.Generic.Dictionary<string, object>();

			var enums = System.Enum.GetValues(typeof(UserStat));

			for (int i = 0; i < enums.Length; i++)
			{
				var e = (UserStat)enums.GetValue(i);
				// Session is left out here because Init reports it through its own start event.
				if (e != UserStat.Session)
					dic.Add(e.ToString(), Get(e));
			}

			Amplitude.Instance.setUserProperties(dic);
		}
	}

	public class UserStatistics
	{
		public readonly UnityEvent<UserStat, int, object> OnChanged = new UnityEventConcrete<UserStat, int, object>();
		protected readonly Dictionary<string, int> skinKindUsage = new Dictionary<string, int>();
		protected readonly Dictionary<UserStat, int> statistics = new Dictionary<UserStat, int>();
		protected readonly Dictionary<UserStat, int> capturedStatistics = new Dictionary<UserStat, int>();
		public int Get(UserStat type) => statistics.TryGetValue(type, out int count) ? count : 0;
		/// <summary>
		/// Adds value to the running total, except for ScoreMax, which keeps the larger of the
		/// stored and new value; a first log stores value as is. Example: with ScoreMax at 40,
		/// Log(ScoreMax, 25) leaves 40. Listeners get the new total and info.
		/// </summary>
		public int Log(UserStat type, int value = 1, object info = null)
		{
			if (statistics.ContainsKey(type))
			{
				if (type == UserStat.ScoreMax)
					statistics[type] = Mathf.Max(statistics[type], value);
				else
					statistics[type] += value;
			}
			else
				statistics.Add(type, value);
			int countTotal = statistics[type];

			OnChanged.Invoke(type, countTotal, info);

			return countTotal;
		}

		/// <summary>
		/// Usage is keyed by the kind asset's name, so two kinds with the same name share a
		/// counter.
		/// </summary>
		public int GetSkinKindUsed(Kind kind) => skinKindUsage.TryGetValue(kind.name, out int count) ? count : 0;
		public int LogSkinKindUsed(Kind kind)
		{
			if (skinKindUsage.ContainsKey(kind.name))
				return ++skinKindUsage[kind.name];

			skinKindUsage.Add(kind.name, 1);
			return 1;
		}

		/// <summary>
		/// Returns 0 until CaptureChange has run once for this type; after that it returns the
		/// growth since the last capture without moving the mark.
		/// </summary>
		public int GetChange(UserStat type) =>
			capturedStatistics.TryGetValue(type, out var capturedCount) ?
			Get(type) - capturedCount : 0;

		/// <summary>
		/// Returns the growth since the previous capture and moves the mark to the current value.
		/// Example: the first capture at 5 returns 0, the value grows to 8, and the next capture
		/// returns 3.
		/// </summary>
		public int CaptureChange(UserStat type)
		{
			var count = Get(type);
			var change = capturedStatistics.TryGetValue(type, out var capturedCount) ?
				count - capturedCount : 0;
			capturedStatistics[type] = count;
			return change;
		}

		/// <summary>
		/// Does nothing in the base class; only LocalUserStatistics persists anything.
		/// </summary>
		public virtual void Save() { }
	}
}
