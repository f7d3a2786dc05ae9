/*
 * Unlocks skins for the local user from a serialized list of entries, each pairing a skin array
 * with an optional delivery condition: none, a skin-kind usage count, or a rank to reach. Init
 * hooks gameplay initialization and at once delivers every entry that has no condition. Later
 * checks deliver at most one conditional entry per call: the first whose condition is met and
 * whose skins are not all owned yet. Conditions read live progress from the local user's
 * statistics and rank, and GetCondition lets callers show that progress and a localized message
 * for a skin.
 */
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Skins;
using UnityEngine;
using Dordevel;
using Dordevel.Helpers.Attributes;
using Dordevel.Helpers.Singletons;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Gameplay
{
	public class ContentController : SingletonScriptableObject<ContentController>
	{
		// Actions.

		public void Init(GameplayController gameplay)
		{
			gameplay.OnInitialized.AddListener(OnGameplayInitialized);
			// Each pass delivers at most one initial entry and returns true, so repeating until
			// false delivers all of them; an entry counts as delivered once its skins are owned,
			// which ends the loop.
			while (CheckAndDeliver(true)) { }
		}

		public void OnGameplayInitialized(GameplayController gameplay)
		{
			// Only one conditional entry is delivered here; the rest wait for later calls to the
			// public CheckAndDeliver.
			CheckAndDeliver(false);
		}

		public DeliveryCondition GetCondition(Skin skin)
		{
			// The first entry listing the skin wins; a skin listed in no entry also gets null.
			for (var i = 0; i < skins.Length; i++) if (skins[i].Content.Contains(skin)) return skins[i].Condition;
			return null; // Initially delivered.
		}

		public bool CheckAndDeliver()
		{
			return CheckAndDeliver(false);
		}

		// Internal.

		private bool CheckAndDeliver(bool initial)
		{
			// Entries are scanned in array order and the scan stops at the first delivery, so
			// array order sets priority; initial and conditional passes skip each other's entries.
			for (var i = 0; i < skins.Length; i++) if (skins[i].IsInitial == initial && skins[i].CheckAndDeliver()) return true;
			return false;
		}

		private void OnValidate()
		{
			// Builds a space-separated caption from the skins' asset names for each entry.
			foreach (var skinContent in skins)
				skinContent.editorCaption = string.Join(" ", skinContent.Content.Select(s => s.name));
		}

		// Inner types.

		[System.Serializable]
		private abstract class Content
		{
			private enum Type { None, UseKind, ReachRank }

			// Public.

			public bool IsInitial => condition == Type.None;

			// Private.

			[SerializeField, HideInInspector] public string editorCaption;
			[SerializeField, ReadOnly(null, false, nameof(condition), (int)Type.UseKind, true)]   private ConditionUseKind    useKind;
			[SerializeField, ReadOnly(null, false, nameof(condition), (int)Type.ReachRank, true)] private ConditionReachRank reachRank;

			// Internal.

			protected abstract bool IsDelivered    { get; }
			/// <summary>
			/// Entries with no condition are always satisfied; the rest defer to the condition
			/// chosen by the condition field.
			/// </summary>
			private            bool IsSatisfied    => IsInitial || Condition.IsSatisfied;
			public             DeliveryCondition Condition => condition switch {
				Type.UseKind    => useKind,
				Type.ReachRank  => reachRank,
				_               => null,
			};

			public bool CheckAndDeliver()
			{
				// Delivering only while some skin is still unowned keeps repeated checks harmless:
				// once all are owned, this returns false.
				if (IsSatisfied && !IsDelivered)
				{
					Deliver();
					return true;
				}
				return false;
			}

			protected abstract void Deliver();
			[SerializeField] private Type condition;
		}

		[System.Serializable]
		private class SkinContent : Content
		{
			// Serialized.

			[Space] [SerializeField] private Skin[] content;

			// Internal.

			public ICollection<Skin> Content        => content;
			/// <summary>
			/// Null slots count as owned, and an empty array counts as fully delivered, so such an
			/// entry never delivers.
			/// </summary>
			protected override      bool IsDelivered => content.All(s => !s || Users.Instance.Local.IsOwned(s));

			protected override void Deliver()
			{
				var user = Users.Instance.Local;
				// Null slots are skipped, so a gap in the array does not stop the other skins from
				// being owned.
				for (var i = 0; i < content.Length; i++) if (content[i]) user.Own(content[i]);
			}
		}

		public abstract class DeliveryCondition
		{
			// Public.

			public virtual bool IsActive   => ProgressMax > 0;
			/// <summary>
			/// With a maximum of 10, progress 9 fails and 10 or 11 passes; a maximum of 0 makes the
			/// condition inactive, so it is never satisfied.
			/// </summary>
			public bool       IsSatisfied  => IsActive && !(Progress < ProgressMax);
			public abstract int    Progress    { get; }
			public abstract int    ProgressMax { get; }
			public abstract string Message     { get; }
		}

		[System.Serializable]
		private class ConditionUseKind : DeliveryCondition
		{
			// Serialized.

			[SerializeField]                       private Kind kind;
			[SerializeField, Range(0, 1000)] private int  useCount;

			// Public.

			public override int    Progress    => Users.Instance.Local.Statistics.GetSkinKindUsed(kind);
			public override int    ProgressMax => useCount;
			/// <summary>
			/// Also inactive when no kind is assigned.
			/// </summary>
			public override bool   IsActive    => base.IsActive && kind;
			public override string Message     => string.Format(Localizator.s("content_use_kind"), ProgressMax, Localizator.s($"kind_{kind.name}"));
		}

		[System.Serializable]
		private class ConditionReachRank : DeliveryCondition
		{
			// Serialized.

			[SerializeField, Range(0, 100)] private int rank;

			// Public.

			public override int    Progress    => Users.Instance.Local.Rank;
			public override int    ProgressMax => rank;
			public override string Message     => string.Format(Localizator.s("content_reach_rank"), ProgressMax);
		}

		[SerializeField] private SkinContent[] skins;
	}
}
