/*
 * Creates one instance of each bonus prefab and places bonuses at map spawn points. Init
 * instantiates them and hooks game start, which respawns every bonus; until then each stays hidden
 * because Awake deactivates it. When a unit overlaps a bonus and Interact accepts it, the
 * controller moves that bonus to the next spawn point.
 */
namespace Gameplay.Bonuses
{
	using Gameplay.Units;
	using System.Collections.Generic;
	using UnityEngine;
	using Dordevel.Helpers.Singletons;

	public class BonusesController : SingletonBehaviour<BonusesController>
	{
		public abstract class BonusBehaviour : MonoBehaviour
		{
			public abstract bool Interact(Unit unit);

			public bool IsActive
			{
				get => gameObject.activeSelf;
				set => gameObject.SetActive(value);
			}

			private void Awake()
			{
				gameObject.layer = Layers.Bonus;
				IsActive = false;
			}

			public void Respawn()
			{
				IsActive = true;

				transform.position = MapInfo.Instance.NextSpawnPoint.position;
			}

			/// <summary>
			/// Runs on each physics step of the overlap, so when Interact refuses, the bonus stays
			/// in place and is tried again.
			/// </summary>
			private void OnTriggerStay2D(Collider2D collider)
			{
				var unit = collider.GetComponent<Unit>();
				if (unit && Interact(unit))
					BonusesController.Instance.OnInteracted(this);
			}
		}

		[SerializeField]
		private BonusBehaviour[] bonusPrefabs = default;

		private readonly List<BonusBehaviour> bonuses = new List<BonusBehaviour>();

		protected override bool Destroyable => true;
		public IList<BonusBehaviour> Bonuses => bonuses;

		public void Init(GameplayController gameplay)
		{
			foreach (var bonusPrefab in bonusPrefabs)
			{
				var behaviour = Instantiate(bonusPrefab);
				bonuses.Add(behaviour);
			}

			gameplay.OnStarted.AddListener(OnGameStarted);
		}

		private void OnGameStarted()
		{
			foreach (var bonus in bonuses)
				bonus.Respawn();
		}

		private void OnInteracted(BonusBehaviour bonus)
		{
			bonus.Respawn();
		}
	}
}
