namespace Data.Skins
{
	using UnityEngine;

	[CreateAssetMenu(fileName = "NewSkin", menuName = "Data/Skin")]
	public class Skin : ScriptableObject
	{
		[SerializeField]
		private Kind kind = default;
		public Kind Kind => kind;

		[SerializeField]
		private Color color = Color.white;
		public Color Color => color;

		[SerializeField]
		private Material material = default;
		public Material Material => material;

		[SerializeField]
		private Mesh meshIdle = default;
		public Mesh MeshIdle => meshIdle;

		/// <summary>
		/// Frames of the move animation, played in a loop.
		/// </summary>
		[SerializeField]
		private Mesh[] meshesMove = default;
		public Mesh[] MeshesMove => meshesMove;
	}
}
