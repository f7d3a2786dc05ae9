/*
 * Keeps one crowd of units per player, creating the local player's crowd in Init and the others
 * when players join, and ticks each crowd's ability charge and interaction allowance every physics
 * step. A crowd's ability runs as a coroutine on this singleton that boosts the master unit's
 * speed, optionally moves its units to the no-clip layer, and drains the charge until it is empty.
 * Ranking sorts the shared list in place by crowd size, largest first, and is redone lazily after
 * each physics step marks it stale.
 */
using System.Collections;
using System.Collections.Generic;
using Gameplay.Units;
using UnityEngine;
using UnityEngine.Events;
using Dordevel.Helpers;
using Dordevel.Helpers.Events;
using Dordevel.Helpers.Singletons;

namespace Gameplay
{
	public class CrowdController : SingletonBehaviour<CrowdController>
	{
		// Public.

		public IReadOnlyList<Crowd> Crowds
		{
			get { return crowds; }
		}

		public IReadOnlyList<Crowd> RatedCrowds
		{
			get
			{
				if (isSortDirty)
				{
					// Sorts the same list that Crowds returns, so both expose rating order
					// afterwards.
					crowds.Sort(RatingComparer);
					isSortDirty = false;
				}
				return crowds;
			}
		}

		public Crowd LocalPlayerCrowd { get; private set; }

		// Events.

		public readonly UnityEvent<IReadOnlyList<Crowd>> OnCrowdsJoined = new UnityEventConcrete<IReadOnlyList<Crowd>>();

		// Actions.

		public void Init(PlayersController players)
		{
			players.OnPlayersJoined.AddListener(AddNonLocalCrowds);
			// The local crowd is added before any join event; AddNonLocalCrowds skips the local
			// player so it is not added twice.
			LocalPlayerCrowd = new Crowd(players.LocalPlayer, abilityInitialCharged);
			crowds.Add(LocalPlayerCrowd);
		}

		private void AddNonLocalCrowds(IReadOnlyList<PlayersController.Player> players)
		{
			for (var i = 0; i < players.Count; i++) if (!players[i].IsLocal)
			{
				var crowd = new Crowd(players[i], abilityInitialCharged);
				crowds.Add(crowd);
			}
			// Listeners get the whole list, including the local crowd, not just the newcomers.
			OnCrowdsJoined.Invoke(crowds);
		}

		private IEnumerator PerkRoutine(Data.Perk effect, Crowd crowd)
		{
			var fx = FXController.Instance;
			// A trail is spawned only when the speed actually changes, and it is tinted blue for
			// no-clip.
			var speedTrail = !Mathf.Approximately(effect.speedRatio, 1f) ? fx.SpawnSpeedTrail(crowd.Master.transform) : null;
			crowd.Master.MoveSpeed *= effect.speedRatio;
			if (effect.noclipMode)
			{
				foreach (var unit in crowd.Units) unit.gameObject.layer = Layers.UnitNoclip;
				speedTrail?.SetColor(new Color(.25f, .5f, 1));
			}

			// With a full charge of 1 and abilityDuration 5, the charge loses 1/5 per second, so
			// the ability lasts about 5 seconds whatever the step length.
			while (crowd.AbilityCharge > 1e-6f)
			{
				crowd.AbilityCharge -= Time.fixedDeltaTime / abilityDuration;
				yield return WaitFor.FixedUpdate;
			}

			// Dividing by the same ratio undoes the speed change; units then return to the normal
			// layer.
			crowd.Master.MoveSpeed /= effect.speedRatio;
			if (effect.noclipMode) foreach (var unit in crowd.Units) unit.gameObject.layer = Layers.Unit;
			speedTrail?.FadeOut();
			// Goes through the setter, which clears abilityRoutine and also folds any reserve into
			// the charge.
			crowd.IsAbilityInUse = false;
		}

		public int GetCrowdIndexInRating(Crowd crowd)
		{
			if (isSortDirty)
			{
				crowds.Sort(RatingComparer);
				isSortDirty = false;
			}
			var index = crowds.BinarySearch(crowd, RatingComparer);
			// Crowds of equal size compare as equal, so among ties the returned place can be any
			// of their positions.
			return index >= 0 ? index : ~index; // Binary search returns bitwise negation of where the item should be.
		}

		// Unity.

		protected override bool Destroyable => true;

		private void FixedUpdate()
		{
			// Inside FixedUpdate, Unity's Time.deltaTime equals the fixed step.
			var interactions = interactionsPerSecond * Time.deltaTime;
			foreach (var crowd in crowds)
			{
				if (!crowd.IsAbilityInUse) crowd.AbilityCharge += Time.deltaTime * abilityChargeRegeneration;
				// Each interaction spends 1. At 5 per second and a 0.02 s step, 0.1 is added per
				// step, giving one interaction every 10 steps with at most two banked.
				crowd.InteractionsCountLimit = Mathf.Min(crowd.InteractionsCountLimit + interactions, 2f);
			}
			// Units moving between crowds change sizes, so the rating is marked stale every step
			// and re-sorted on the next read.
			isSortDirty = true; // Crowds has been mutated.
		}

		// Internal.

		[SerializeField, Range(1f, 24f)] private int   interactionsPerSecond = 5;
		[SerializeField, Range(0.01f, 1f)] private float abilityChargeRegeneration = .1f;
		[SerializeField, Range(0.1f, 15f)] private float abilityDuration = 5f;

		private readonly List<Crowd>               crowds = new List<Crowd>();
		public  IComparer<Crowd>                   RatingComparer = new Crowd.ComparerBySize();
		private bool                               isSortDirty    = true;
		[SerializeField] private bool abilityInitialCharged;

		// Inner types.

		public class Crowd
		{
			public readonly  PlayersController.Player        Player;
			private readonly HashSet<Unit>                   units = new HashSet<Unit>();
			private          Unit                            _master;
			public           float                           InteractionsCountLimit;
			public           IEnumerable<Unit>               Units => units;
			public           int                             Count => units.Count;
			/// <summary>
			/// Setting the master also adds it to this crowd, taking it out of any previous one.
			/// </summary>
			public           Unit                            Master { get => _master; set => Add(_master = value); }
			private          float                           _abilityChargeReserve, _abilityCharge;
			private          Coroutine                       abilityRoutine;

			public Crowd(PlayersController.Player player, bool abilityCharged)
			{
				Player        = player;
				AbilityCharge = abilityCharged ? 1 : 0;
			}

			public void Add(Unit unit)
			{
				// Removing the unit from its old crowd first keeps each unit in only one crowd's
				// set.
				if (unit.Crowd != null) unit.Crowd.units.Remove(unit);
				units.Add(unit);
				unit.Crowd = this;
			}


			public void Remove(Unit unit)
			{
				// A unit that belongs to another crowd is left alone.
				if (unit.Crowd != this) return;
				units.Remove(unit);
				unit.Crowd = null;
			}

			/// <summary>
			///     Tries to find out of interactions limiter wheter the interaction with the other unit if the other unit specified.
			/// </summary>
			/// <param name="other">The other <see cref="Crowd"/> to intercerct with.</param>
			/// <returns>
			///     Wheter the other unit is null and this <see cref="Crowd"/> is allowed to interact.
			///     OR the other is not null <see cref="other"/> and both this <see cref="Crowd"/> and other the <see cref="Crowd"/> are allowed to interact.
			/// </returns>
			public bool TryInteract(Crowd other)
			{
				if (other == null)
				{
					if (InteractionsCountLimit >= 1f)
					{
						InteractionsCountLimit -= 1f;
						return true;
					}
					else return false;
				}
				else
				{
					if (other.InteractionsCountLimit >= 1f && this.InteractionsCountLimit >= 1f)
					{
						other.InteractionsCountLimit -= 1f;
						this.InteractionsCountLimit  -= 1f;
						return true;
					}
					else return false;
				}
			}

			public Vector2 CenterOfMass
			{
				get
				{
					// An empty crowd yields the origin instead of dividing by zero.
					if (units.Count == 0) return Vector2.zero;
					var sum = Vector2.zero;
					foreach (var unit in units) sum += unit.Position;
					return sum / units.Count;
				}
			}


			public float AbilityChargeReserve
			{
				get => _abilityChargeReserve;
				set => _abilityChargeReserve = Mathf.Clamp01(value);
			}


			public float AbilityCharge
			{
				get => _abilityCharge;
				set => _abilityCharge = Mathf.Clamp01(value);
			}

			/// <summary>
			/// The reserve counts toward the threshold, so a charge of 0.6 plus a reserve of 0.4 is
			/// enough.
			/// </summary>
			public bool IsAbilityCanUse => AbilityCharge + AbilityChargeReserve > 1 - 1e-6f;

			public bool IsAbilityInUse
			{
				get => abilityRoutine != null;
				set
				{
					// Starting and stopping both fold the reserve into the charge, clamped to 1,
					// and empty the reserve.
					AbilityCharge        += AbilityChargeReserve;
					AbilityChargeReserve =  0;
					if (value)
					{
						// Starting while already running does nothing; the perk comes from the
						// player's current skin kind.
						if (abilityRoutine == null) abilityRoutine = Instance.StartCoroutine(Instance.PerkRoutine(Player.User.Skin.Kind.Ability, this));
					}
					else if (abilityRoutine != null)
					{
						Instance.StopCoroutine(abilityRoutine);
						abilityRoutine = null;
					}
				}
			}

			public class ComparerBySize : IComparer<Crowd>
			{
				public int Compare(Crowd x, Crowd y)
				{
					// reverse ordering
					return y.Count - x.Count;
				}
			}
		}
	}
}
