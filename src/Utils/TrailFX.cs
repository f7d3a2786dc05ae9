using UnityEngine;

namespace Utils
{
	/// <summary>
	/// Speed trail that follows its parent; when it fades out it stays behind, stops emitting and is
	/// destroyed once its trail is gone.
	/// </summary>
	[RequireComponent(typeof(TrailRenderer))]
	public class TrailFX : MonoBehaviour
	{
		public void SetColor(Color color)
		{
			var trail = GetComponent<TrailRenderer>();
			trail.startColor = color;
			trail.endColor = new Color(color.r, color.g, color.b, 0f);
		}

		public void FadeOut()
		{
			var trail = GetComponent<TrailRenderer>();
			transform.SetParent(null, true);
			trail.emitting = false;
			Destroy(gameObject, trail.time);
		}
	}
}
