/*
 * Shows a loading overlay with a progress bar while scenes load, toggling its own GameObject on
 * the loading start and finish events and copying progress into the slider.
 */
using Dordevel.UI;
using Scenes;
using Dordevel.Helpers.Singletons;

using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class Loading : SingletonBehaviour<Loading>
	{
		[SerializeField]
		private Slider progressBar;

		protected override void Awake()
		{
			base.Awake();

			ScenesController scenes = ScenesController.Instance;
			// Without a scene controller there is nothing to follow, so the overlay removes itself
			// before subscribing.
			if (scenes == null)
			{
				Destroy(gameObject);
				return;
			}

			scenes.OnLoadingStart.AddListener(_ => gameObject.SetActive(true));
			scenes.OnLoadingFinish.AddListener(_ => gameObject.SetActive(false));
			scenes.OnLoadingProgress.AddListener(OnLoadingProgress);
			// Hidden only after subscribing, so the start listener is already in place to
			// reactivate it.
			gameObject.SetActive(false);
		}

		private void OnLoadingProgress(float progress)
		{
			progressBar.value = progress;
		}
	}
}
