using UnityEngine;
using Dordevel.Helpers.Singletons;

namespace Utils
{
	/// <summary>
	/// Measures the frame rate, averaged over the whole run.
	/// </summary>
	public class FixedDeltaTimeTunner : SingletonBehaviour<FixedDeltaTimeTunner>
	{
		private int frames;
		private float duration;

		public float AverageFPS => duration > 0f ? frames / duration : 0f;

		private void Update()
		{
			frames++;
			duration += Time.deltaTime;
		}
	}
}
