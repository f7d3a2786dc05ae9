namespace InputWrapper
{
	using UnityEngine;
	using Dordevel.Helpers.Singletons;

	[CreateAssetMenu(fileName = "InputController", menuName = "Data/InputController")]
	public class InputController : SingletonScriptableObject<InputController>
	{
		/// <summary>
		/// The steering stick: x from the horizontal axis, y from the vertical one.
		/// </summary>
		public Vector2 Direction => new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
	}
}
