using UnityEngine;

namespace UI
{
	/// <summary>
	/// Keeps a HUD mark at its target's place on the screen, clamped inside the screen's edges.
	/// </summary>
	public class UIPositionFrom3D : MonoBehaviour
	{
		private bool? inView;

		public Transform Target { get; set; }
		public RectTransform RectTransform => (RectTransform)transform;
		/// <summary>
		/// How far, in viewport units, the clamp moved the mark; 0 while the target is on screen.
		/// </summary>
		protected float ClampDistance { get; private set; }

		/// <summary>
		/// The anchors hold the clamped viewport point, so (0.5, 0.5) is the centre of the screen.
		/// </summary>
		protected virtual void LateUpdate()
		{
			var camera = Camera.main;
			if (!Target || !camera)
			{
				return;
			}
			Vector2 point = camera.WorldToViewportPoint(Target.position);
			var clamped = new Vector2(Mathf.Clamp01(point.x), Mathf.Clamp01(point.y));
			ClampDistance = (point - clamped).magnitude;
			RectTransform.anchorMin = RectTransform.anchorMax = clamped;
			bool view = ClampDistance < 1e-6f;
			if (inView != view)
			{
				inView = view;
				OnInView(view);
			}
		}

		protected virtual void OnInView(bool inView) { }
	}
}
