/*
 * Asset type for a perk: an icon, a speed ratio kept to 0–10 in the inspector, and a noclip flag.
 */
namespace Data
{
	using UnityEngine;

	[CreateAssetMenu(fileName = "Perk", menuName = "Data/Perk")]
	public class Perk : ScriptableObject
	{
		[SerializeField]
		private Sprite icon = default;
		public Sprite Icon => icon;

		[SerializeField]
		[Range(0, 10)]
		public float speedRatio = 1;

		[SerializeField]
		public bool noclipMode = default;
	}
}
