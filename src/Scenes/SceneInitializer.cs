using System.Collections;
using UnityEngine.Events;
using Dordevel.Helpers.Events;
using Dordevel.Helpers.Singletons;

namespace Scenes
{
	/// <summary>
	/// Scene singleton that initialises its scene in Start, reporting the progress and then itself.
	/// </summary>
	public abstract class SceneInitializer<T> : SingletonBehaviour<T> where T : SceneInitializer<T>
	{
		public readonly UnityEvent<float> OnInitProgress = new UnityEventConcrete<float>();
		public readonly UnityEvent<T> OnInitialized = new UnityEventConcrete<T>();

		private float initProgress;

		protected override bool Destroyable => true;

		protected virtual IEnumerator Start()
		{
			yield break;
		}

		/// <summary>
		/// For steps whose number is not known: each call closes half of what is left up to 1.
		/// </summary>
		protected void NotifyInfiniteInitProgress()
		{
			initProgress += (1f - initProgress) * 0.5f;
			OnInitProgress.Invoke(initProgress);
		}
	}
}
