/*
 * Detects horizontal swipes over a UI area. The pointer-down position is stored in units of the
 * shorter screen side, and dragging scales the left and right indicators to preview the direction.
 * Releasing fires OnSwipeLeft or OnSwipeRight when the horizontal move passes the threshold, then
 * resets both indicators.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UI
{
	public class SwipeArea : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
	{
		[SerializeField]
		public UnityEvent OnSwipeLeft = new UnityEvent();
		[SerializeField]
		public UnityEvent OnSwipeRight = new UnityEvent();

		[SerializeField, Range(0.0f, 0.5f)]
		private float swipeThreshold = 0.015f;
		[SerializeField]
		private Transform leftSwipeIndicator;
		[SerializeField]
		private Transform rightSwipeIndicator;

		private Vector2 startPosition;

		public void OnPointerDown(PointerEventData eventData)
		{
			// Dividing by the shorter side keeps the threshold independent of resolution: 0.015 is
			// about 16 px on a 1080-wide portrait screen.
			startPosition = eventData.position / Mathf.Min(Screen.width, Screen.height);
		}

		public void OnDrag(PointerEventData eventData)
		{
			Vector2 delta = eventData.position / Mathf.Min(Screen.width, Screen.height) - startPosition;
			// Growth is logarithmic in the move: a delta of 0.5 gives 1 + ln 1.5, about 1.41, and
			// the opposite indicator shrinks to the reciprocal, about 0.71.
			float factor = 1.0f + Mathf.Log(1.0f + Mathf.Abs(delta.x));
			if (delta.x < -swipeThreshold)
			{
				leftSwipeIndicator.localScale = Vector3.one * factor;
				rightSwipeIndicator.localScale = Vector3.one * (1.0f / factor);
			}
			else if (delta.x > swipeThreshold)
			{
				leftSwipeIndicator.localScale = Vector3.one * (1.0f / factor);
				rightSwipeIndicator.localScale = Vector3.one * factor;
			}
			else
			{
				leftSwipeIndicator.localScale = Vector3.one;
				rightSwipeIndicator.localScale = Vector3.one;
			}
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			Vector2 delta = eventData.position / Mathf.Min(Screen.width, Screen.height) - startPosition;
			// A move within the threshold in either direction fires nothing.
			if (delta.x < -swipeThreshold)
			{
				OnSwipeLeft.Invoke();
			}
			else if (delta.x > swipeThreshold)
			{
				OnSwipeRight.Invoke();
			}
			leftSwipeIndicator.localScale = Vector3.one;
			rightSwipeIndicator.localScale = Vector3.one;
		}
	}
}
