/*
 * Asset type that links a skin kind to a single Perk, set in the inspector.
 */
namespace Data.Skins
{
	using UnityEngine;

	[CreateAssetMenu(fileName = "NewKind", menuName = "Data/Kind")]
	public class Kind : ScriptableObject
	{
		[SerializeField]
		private Perk _ability;
		public Perk Ability => _ability;
	}
}
