/*
 * Follows the local player's unit, steering the view direction toward the unit's movement and
 * pulling back as the unit's crowd grows. Distance and visible span are interpolated by the
 * crowd's share of all units. The field of view is then recomputed from the actual distance so the
 * frame covers the wanted span, and both position and span are smoothed with SmoothDamp.
 */
using Gameplay.Units;
using UnityEngine;
using Dordevel.Helpers.Singletons;

namespace Gameplay
{
	[RequireComponent(typeof(Camera))]
	public class GameplayCamera : SingletonBehaviour<GameplayCamera>
	{
		// Serialized.

		[SerializeField, Range(0f, 10f)] private float finalDemensionRatio = 5;
		[SerializeField, Range(1, 1000)] private float initialDistance     = 100;
		[SerializeField, Range(1, 1000)] private float finalDistance       = 100;
		[SerializeField, Range(0f, 1f)]  private float movementDamp        = .1f;
		[SerializeField, Range(0f, 30f)] private float rotationSpeed       = 10f;

		[SerializeField] public float TargetHeight;

		[SerializeField] public Vector3 targetOffsetLocal;

		// Public.

		public Camera Camera { get; private set; }
		public Unit   Target { get; private set; }

		public float                      InitialDimension;

		// Private.

		private Vector3 positionVelocity;

		private float dimensionVelocity;

		private Vector3 direction;

		private float dimension;

		// Startup.

		public void Init(UnitsController units)
		{
			Target = units.LocalPlayerUnit;
		}

		// Unity.

		protected override bool Destroyable => true;

		protected override void Awake()
		{
			base.Awake();

			Camera = GetComponent<Camera>();
			// This is the width of the view at initialDistance: a 60° field of view at 100 gives 2
			// × 100 × tan 30° ≈ 115.5.
			dimension = InitialDimension = 2 * initialDistance * Mathf.Tan(Camera.fieldOfView * Mathf.Deg2Rad / 2);
			direction = transform.forward;
			// z holds a height, not a direction component, and direction is never normalized, so
			// how far the camera backs off scales with its magnitude.
			direction.z = TargetHeight;
		}

		private void LateUpdate()
		{
			if (Target == null) return;
			var dir = Target.MoveDirection;
			if (rotationSpeed > 1e-6f)
			{
				if (dir.sqrMagnitude > 1e-6f)
				{
					var diff = Time.deltaTime * rotationSpeed;
					dir.Normalize();
					direction.x += (dir.x - direction.x) * diff;
					direction.y += (dir.y - direction.y) * diff;
				}
			}
			if (movementDamp > 1e-6f) direction.z += (TargetHeight - direction.z) * (Time.deltaTime / movementDamp);
			else direction.z                                          =  TargetHeight;


			// This is the target crowd's share of all units, from 0 to 1: 20 of 100 units gives
			// 0.2, and with a ratio of 5 the span becomes 1.8 times InitialDimension.
			var t        = (float)Target.Crowd.Count / Dordevel.Helpers.Singletons.SingletonBehaviour<UnitsController>.Instance.Units.Count;
			var distance = Mathf.LerpUnclamped(initialDistance, finalDistance, t);
			var cameraPlace  = Target.transform.TransformPoint(targetOffsetLocal) - direction * distance;

			transform.position = movementDamp > 1e-6f ? Vector3.SmoothDamp(transform.position, cameraPlace, ref positionVelocity, movementDamp) : cameraPlace;
			// Measured from the smoothed position, so the field of view matches where the camera
			// actually is this frame.
			distance = (Target.transform.position - transform.position).magnitude;
			var newDimension = Mathf.LerpUnclamped(InitialDimension, InitialDimension * finalDemensionRatio, t);
			dimension = movementDamp > 1e-6f ? Mathf.SmoothDamp(dimension, newDimension, ref dimensionVelocity, movementDamp) : newDimension;
			// Inverts the span formula in Awake, giving the angle whose view is exactly dimension
			// wide at that distance.
			Camera.fieldOfView = 2 * Mathf.Atan(dimension / (2 * distance)) * Mathf.Rad2Deg;
			// The camera's up is pointed toward negative z.
			transform.rotation = Quaternion.LookRotation(direction, Vector3.back);
		}
	}
}
