namespace Data.Skins
{
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using Dordevel.Helpers.Extensions;
	using Dordevel.Helpers.Singletons;

	[CreateAssetMenu(fileName = "Skins", menuName = "Data/Skins")]
	public class Skins : SingletonScriptableObject<Skins>
	{
		[SerializeField]
		private Kind[] kinds = default;
		public IReadOnlyList<Kind> Kinds => kinds;

		/// <summary>
		/// Every skin a player can have; the skins of a kind keep this order.
		/// </summary>
		[SerializeField]
		private Skin[] skins = default;
		public IEnumerable<Skin> AllSkins => skins;

		[SerializeField]
		private Skin creep = default;
		public Skin Creep => creep;

		public IReadOnlyList<Skin> this[Kind kind] => skins.Where(skin => skin.Kind == kind).ToArray();
		public Skin this[string name] => skins.FirstOrDefault(skin => skin.name == name);

		private Utils.ShuffleList<Color> randomColors;
		private int randomColorIndex;

		/// <summary>
		/// Bots get the colours in a shuffled order without repeats, so they differ from each other and
		/// from the given colour until the sequence runs out; then every colour is shuffled in again.
		/// </summary>
		public void ResetRandomColorSequence(Color color) => SetRandomColors(skins.Select(skin => skin.Color).Where(c => c != color));

		public Skin GetNextRandom()
		{
			if (randomColors == null || randomColorIndex >= randomColors.Count)
				SetRandomColors(skins.Select(skin => skin.Color));
			var color = randomColors[randomColorIndex++];
			return skins.Where(skin => skin.Color == color).ToArray().GetRandom();
		}

		private void SetRandomColors(IEnumerable<Color> colors)
		{
			randomColors = new Utils.ShuffleList<Color>(colors.Distinct());
			randomColorIndex = 0;
		}
	}
}
