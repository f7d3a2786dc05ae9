/*
 * Holds the player profiles the game uses: one persisted local user and throwaway generated
 * opponents. User defines the shared contract (name, skin, owned skins, clamped scores,
 * statistics) along with change events, and derives rank data from the experienceForRanks table on
 * the Users singleton. UserSimple keeps everything in memory, while UserLocal reads and writes
 * each value through SavePrefs and saves right away. OnEnable loads the local statistics and
 * caches the ScoreInfo list, which score reads and writes need for initial values and clamping.
 */
namespace Data
{
	using Data.Statistics;
	using UnityEngine;
	using UnityEngine.Events;
	using Dordevel;
	using Dordevel.Helpers.Common;
	using Dordevel.Helpers.Events;
	using Dordevel.Helpers.Extensions;
	using Dordevel.Helpers.Singletons;
	using System.Collections.Generic;
	using System.Linq;

	public class Users : SingletonScriptableObject<Users>
	{
		public enum Score { Experience = 0 }

		[System.Serializable]
		public class ScoreInfo
		{
			[SerializeField]
			private Score score = default;
			public Score Score => score;

			/// <summary>
			/// Limits are an inclusive minimum and maximum for Clamp; with the defaults, -5 becomes
			/// 0.
			/// </summary>
			[SerializeField]
			private Vector2Int limits = new Vector2Int(0, 999999999);
			public Vector2Int Limits => limits;

			[SerializeField]
			private int initial = default;
			public int Initial => initial;

			public int Clamp(int value) => Mathf.Clamp(value, limits.x, limits.y);
		}

		public abstract class User
		{
			public abstract string Name { get; set; }
			public abstract UserStatistics Statistics { get; }
			public abstract Skins.Skin Skin { get; set; }
			public abstract bool IsOwned(Skins.Skin skin);
			public abstract void Own(Skins.Skin skin);

			public abstract int this[Score score] { get; set; }

			public readonly UnityEvent<string> OnNameChanged = new UnityEventString();
			public readonly UnityEvent<Skins.Skin> OnSkinChanged = new UnityEventConcrete<Skins.Skin>();
			public readonly UnityEvent<Skins.Skin> OnSkinOwned = new UnityEventConcrete<Skins.Skin>();
			public readonly UnityEvent<Score, int> OnScoreChanged = new UnityEventConcrete<Score, int>();

			/// <summary>
			/// With an ascending table, rank is the number of thresholds at or below the current
			/// experience. Example with thresholds 0, 100 and 300: 150 experience gives rank 2,
			/// VacantExperience 50 and NextRankExperienceDelta 200.
			/// </summary>
			public int Rank =>
				SingletonScriptableObject<Users>.Instance
				.ExperienceToRank(this[Score.Experience]);
			public int VacantExperience =>
				this[Score.Experience] - SingletonScriptableObject<Users>.Instance
				.RankToExperience(Rank);
			public int NextRankExperienceDelta =>
				SingletonScriptableObject<Users>.Instance.RankToExperienceDelta(Rank + 1);
		}

		[System.Serializable]
		private class UserSimple : User
		{
			public override string Name
			{
				get => _name;
				// Assigns first, then raises the event with the new name.
				set => OnNameChanged.Invoke(_name = value);
			}
			public override UserStatistics Statistics => statistics;
			public override Skins.Skin Skin
			{
				get => _skin;
				set => OnSkinChanged.Invoke(_skin = value);
			}
			public override bool IsOwned(Skins.Skin skin) => ownedSkins.Contains(skin);
			public override void Own(Skins.Skin skin)
			{
				// HashSet.Add returns false for a skin already owned, so the event fires only the
				// first time.
				if (ownedSkins.Add(skin))
					OnSkinOwned.Invoke(skin);
			}

			public override int this[Score score]
			{
				// An unset score reads as the ScoreInfo initial value and is not stored.
				get => scores.TryGetValue(score, out int value) ? value :
					SingletonScriptableObject<Users>.Instance.GetScoreInfo(score).Initial;
				set
				{
					value = SingletonScriptableObject<Users>.Instance.GetScoreInfo(score).Clamp(value);
					scores[score] = value;
					OnScoreChanged.Invoke(score, value);
				}
			}

			private readonly UserStatistics statistics = new UserStatistics();
			private readonly HashSet<Skins.Skin> ownedSkins = new HashSet<Skins.Skin>();
			private readonly Dictionary<Score, int> scores = new Dictionary<Score, int>();

			private string _name = default;
			private Skins.Skin _skin = default;

			public UserSimple(string name, Skins.Skin skin)
			{
				Name = name;
				Skin = skin;
			}
		}

		private class UserLocal : User
		{
			private const string KeyLocalPrefix = "Users_Local_";
			private const string KeyLocalName = "Users_Local_Name";
			private const string KeyLocalSkin = "Users_Local_Skin";
			private const string KeyLocalOwnedSkins = "Users_Local_OwnedSkins";

			public override string Name
			{
				// With no stored name, each read returns a freshly generated random nickname,
				// because nothing is saved.
				get => SavePrefs.Get(KeyLocalName, GeneratedNickname);
				set
				{
					//On empty should set to default (nickname generated), shouldn't set empty value
					if (string.IsNullOrWhiteSpace(value))
						SavePrefs.DeleteKey(KeyLocalName);
					else
						SavePrefs.Set(KeyLocalName, value);

					SavePrefs.Save();
					// Listeners receive the value as given, even when it was blank and the key was
					// deleted.
					OnNameChanged.Invoke(value);
				}
			}

			public override UserStatistics Statistics => statistics;
			private readonly LocalUserStatistics statistics = new LocalUserStatistics();

			public override Skins.Skin Skin
			{
				get
				{
					// On the first read with no stored skin, a random owned skin of the first kind
					// is picked and stored through the setter, which also raises OnSkinChanged.
					if (!SavePrefs.HasKey(KeyLocalSkin))
					{
						//Pick a random owned skin of the first kind
						var skins = SingletonScriptableObject<Skins.Skins>.Instance;
						var skin = skins[skins.Kinds[0]].Where(IsOwned).ToArray().GetRandom();
						Skin = skin;
						return skin;
					}
					return SingletonScriptableObject<Skins.Skins>.Instance[SavePrefs.Get(KeyLocalSkin, GeneratedNickname)];
				}
				set
				{
					// Only the skin asset's name is stored; the getter resolves it back through
					// the Skins singleton.
					SavePrefs.Set(KeyLocalSkin, value.name);
					SavePrefs.Save();
					OnSkinChanged.Invoke(value);
				}
			}
			public override bool IsOwned(Skins.Skin skin)
			{
				// Owned skins are one comma-separated string of names, and a piece has to match
				// the skin name exactly.
				foreach (var ownedSkin in SavePrefs.Get(KeyLocalOwnedSkins, string.Empty).Split(','))
					if (ownedSkin == skin.name)
						return true;
				return false;
			}
			public override void Own(Skins.Skin skin)
			{
				// The first owned name is written alone and later ones are appended after a comma,
				// so the list never starts with a comma.
				if (SavePrefs.HasKey(KeyLocalOwnedSkins))
				{
					var ownedSkins = SavePrefs.Get(KeyLocalOwnedSkins, string.Empty);
					// IndexOf can hit part of a longer name, so a match only counts when a comma
					// or the string edge sits on both sides; every hit is checked.
					var nameIndex = ownedSkins.IndexOf(skin.name);
					while (nameIndex >= 0)
					{
						var beforeIndex = nameIndex - 1;
						var afterIndex = nameIndex + skin.name.Length;
						if ((beforeIndex < 0 || ownedSkins[beforeIndex] == ',') &&
							(afterIndex >= ownedSkins.Length || ownedSkins[afterIndex] == ','))
						{
							return;
						}
						nameIndex = ownedSkins.IndexOf(skin.name, nameIndex + 1);
					}

					SavePrefs.Set(KeyLocalOwnedSkins, ownedSkins + ',' + skin.name);
				}
				else
					SavePrefs.Set(KeyLocalOwnedSkins, skin.name);
				SavePrefs.Save();
				// The early return for a name already present skips both the save and OnSkinOwned.
				OnSkinOwned.Invoke(skin);
			}

			public override int this[Score score]
			{
				// Each score lives under its own key, made of the prefix plus the enum name, such
				// as Users_Local_Experience.
				get => SavePrefs.Get(KeyLocalPrefix + score.ToString(),
					SingletonScriptableObject<Users>.Instance.GetScoreInfo(score).Initial, true);
				set
				{
					value = SingletonScriptableObject<Users>.Instance.GetScoreInfo(score).Clamp(value);
					SavePrefs.Set(KeyLocalPrefix + score.ToString(), value, true);
					SavePrefs.Save();
					OnScoreChanged.Invoke(score, value);
				}
			}
		}

		[SerializeField]
		private string[] predefinedNicknames = default;
		private Utils.ShuffleList<string> shuffleNicknames;
		private int shuffleIndex;
		/// <summary>
		/// Integer Random.Range excludes the upper bound, so the suffix is always four hex digits
		/// from 1000 to FFFF.
		/// </summary>
		public static string GeneratedNickname => "Player#" + Random.Range(0x1000, 0x10000).ToString("X");
		public string RandomNickname
		{
			get
			{
				// The shuffled list is built lazily on first use, and the index wraps to 0 after
				// the last name.
				if (shuffleNicknames == null)
				{
					shuffleNicknames = new Utils.ShuffleList<string>(predefinedNicknames);
					shuffleIndex = 0;
				}
				if (shuffleIndex >= shuffleNicknames.Count)
					shuffleIndex = 0;
				return shuffleNicknames[shuffleIndex++];
			}
		}
		public string FakeNickname
		{
			get
			{
				float generatedChance = Random.value;
				// The chance of a generated name shrinks as the local player starts more games:
				// 0.5 with none, and 0.125 after three.
				float generatedThreshold = 0.5f / (Local.Statistics.Get(UserStat.GameStart) + 1);
				bool generated = generatedChance < generatedThreshold;
				return generated ? GeneratedNickname : RandomNickname;
			}
		}

		[SerializeField]
		private ScoreInfo[] scoreInfos = default;
		/// <summary>
		/// Returned for any score missing from the inspector list, which gives an initial value of
		/// 0 and limits of 0 to 999999999.
		/// </summary>
		private static readonly ScoreInfo DefaultScoreInfo = new ScoreInfo();
		private readonly Dictionary<Score, ScoreInfo> scoreInfosCached = new Dictionary<Score, ScoreInfo>();

		[SerializeField]
		private List<int> experienceForRanks = default;

		public readonly User Local = new UserLocal();
		/// <summary>
		/// Each read builds a new in-memory user with a fake nickname and the next random skin.
		/// </summary>
		public User NextRandom => new UserSimple(FakeNickname, SingletonScriptableObject<Skins.Skins>.Instance.GetNextRandom());

		public ScoreInfo GetScoreInfo(Score score) =>
			scoreInfosCached.TryGetValue(score, out var scoreInfo) ? scoreInfo : DefaultScoreInfo;

		/// <summary>
		/// Rank r maps to table entry r-1, clamped to the table, so rank 0 reuses the first entry
		/// and ranks past the end reuse the last; at the top rank the delta to the next rank is 0.
		/// </summary>
		private int RankToExperience(int rank) => experienceForRanks[Mathf.Clamp(rank - 1, 0, experienceForRanks.Count - 1)];
		private int RankToExperienceDelta(int rank) => RankToExperience(rank) - RankToExperience(rank - 1);
		private int ExperienceToRank(int experience)
		{
			// BinarySearch needs the table in ascending order. An exact hit at index i gives rank
			// i+1, and a miss gives the insertion index, which is the number of smaller entries.
			// Example with 0, 100 and 300: 100 gives 2 and 50 gives 1.
			var rank = experienceForRanks.BinarySearch(experience);
			return rank >= 0 ? rank + 1 : ~rank;
		}

		private void OnEnable()
		{
			// Statistics are loaded only once SavePrefs is initialised; their Init also logs and
			// saves a new session.
			SavePrefs.Init();
			((Local as UserLocal)?.Statistics as LocalUserStatistics)?.Init();

			//Register ScoreInfos
			for (int i = 0; i < scoreInfos.Length; i++)
				scoreInfosCached[scoreInfos[i].Score] = scoreInfos[i];
		}
	}
}
