using System.Collections;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Dordevel.Helpers.Events;
using Dordevel.Helpers.Singletons;

namespace Scenes
{
	/// <summary>
	/// Kept over scene loads: loads scenes in the background and reports each load from start to finish.
	/// </summary>
	public class ScenesController : SingletonBehaviour<ScenesController>
	{
		public readonly UnityEvent<string> OnLoadingStart = new UnityEventString();
		public readonly UnityEvent<string> OnLoadingFinish = new UnityEventString();
		public readonly UnityEvent<float> OnLoadingProgress = new UnityEventConcrete<float>();

		public void Restart()
		{
			StartCoroutine(LoadRoutine(SceneManager.GetActiveScene().name));
		}

		private IEnumerator LoadRoutine(string sceneName)
		{
			OnLoadingStart.Invoke(sceneName);
			var loading = SceneManager.LoadSceneAsync(sceneName);
			while (!loading.isDone)
			{
				OnLoadingProgress.Invoke(loading.progress);
				yield return null;
			}
			OnLoadingProgress.Invoke(1f);
			OnLoadingFinish.Invoke(sceneName);
		}
	}
}
