/*
 * Drives a unit's mesh-swap animation and its skin. Awake subscribes to the parent Unit, so a
 * crowd change sets the crowd player's skin (or the creep skin when there is no crowd) and
 * enabling the unit switches between Move and Idle. The component enables itself only while it is
 * visible and has a skin, so Update runs only then. Idle bobs and tilts a single mesh, while Move
 * cycles through the skin's move meshes at 24 frames per second.
 */
namespace Gameplay.Units
{
	using Data.Skins;
	using UnityEngine;
	using Dordevel.Helpers.Singletons;

	[RequireComponent(typeof(Renderer), typeof(MeshFilter))]
	public class UnitView : MonoBehaviour
	{
		private const float frameRate = 24;

		private readonly static Vector3 initialScale = Vector3.one;
		private readonly static Vector3 initialEulerAngles = new Vector3(90, 0, 180);
		private readonly static Quaternion initialRotation = Quaternion.Euler(initialEulerAngles);

		public enum Animation : int { Idle, Move }

		private Animation _state;
		public Animation State
		{
			get => _state;
			set
			{
				_state = value;
				// Resets the transform that the Idle animation distorts, so a state switch starts
				// from the rest pose.
				transform.localScale = initialScale;
				transform.localRotation = initialRotation;
				// The highlight takes the skin colour only while moving, and only when the
				// highlight, the skin and its kind are all set.
				if (_state == Animation.Move && highlight && Skin && Skin.Kind)
					highlight.color = Skin.Color;
			}
		}

		private Skin _skin;
		public Skin Skin
		{
			get => _skin;
			set
			{
				_skin = value;
				if (_skin)
					renderer.sharedMaterial = _skin.Material;
				enabled = IsVisible && Skin != null;
			}
		}

		private bool _isVisible = true;
		public bool IsVisible
		{
			get => _isVisible;
			set
			{
				_isVisible = value;
				enabled = IsVisible && Skin != null;
			}
		}

		[SerializeField]
		private SpriteRenderer highlight = default;

		//Components
		new private Renderer renderer;
		private MeshFilter meshFilter;

		//Compute helper
		private float timeShift;
		private float GlobalTime => Time.timeSinceLevelLoad + timeShift;
		/// <summary>
		/// Example: 1.5 s gives frame 36, and with 8 move meshes Update shows mesh 4.
		/// </summary>
		private int GlobalFrameIndex => (int)(GlobalTime * frameRate);

		private void Awake()
		{
			// A random offset of up to one second keeps units from animating in lockstep.
			timeShift = Random.value;
			//Components
			renderer = GetComponent<Renderer>();
			meshFilter = GetComponent<MeshFilter>();
			//Handle events
			var unit = GetComponentInParent<Unit>();
			if (unit)
			{
				unit.OnCrowdChanged.AddListener(OnUnitCrowdChanged);
				OnUnitCrowdChanged(unit.Crowd);
				unit.OnEnabled.AddListener(OnUnitEnabled);
				OnUnitEnabled(unit.enabled);
			}

			//Check visibility
			IsVisible = renderer.isVisible;
		}

		private void OnUnitCrowdChanged(CrowdController.Crowd crowd) =>
			Skin = crowd != null ? crowd.Player.User.Skin : SingletonScriptableObject<Skins>.Instance.Creep;

		private void OnUnitEnabled(bool enabled) =>
			State = enabled ? Animation.Move : Animation.Idle;

		private void OnBecameVisible() => IsVisible = true;

		private void OnBecameInvisible() => IsVisible = false;

		private void Update()
		{
			switch (State)
			{
				case Animation.Idle:
					meshFilter.sharedMesh = Skin.MeshIdle;
					//Shape animation
					transform.localScale = new Vector3(1, 1 + 0.05f * Mathf.Cos(GlobalTime * 6), 1);
					transform.localRotation = Quaternion.Euler(initialEulerAngles.x + 5 * Mathf.Sin(GlobalTime * 3),
															  initialEulerAngles.y,
															  initialEulerAngles.z);
					break;

				case Animation.Move:
					var meshesMove = Skin.MeshesMove;
					meshFilter.sharedMesh = meshesMove[GlobalFrameIndex % meshesMove.Length];
					break;
			}
		}
	}
}
