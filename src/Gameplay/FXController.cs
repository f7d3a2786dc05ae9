/*
 * Spawns score particles and speed trails, and applies radial impulses to unit bodies near a
 * point, reusing a fixed collider buffer for the overlap query.
 */
using Gameplay.Units;
using UnityEngine;
using Dordevel.Helpers;
using Dordevel.Helpers.Singletons;

namespace Gameplay
{
	/// <summary>
	///     Provides functionality to spawn VFX.
	/// </summary>
	public class FXController : SingletonBehaviour<FXController>
	{
		// Serizlized.

		[Header("Score")]
		[SerializeField] private ParticleSystem scoreParticles;
		[SerializeField] private ParticleSystem scoreParticles5;
		[SerializeField] private float          scoreParticleZ;

		[Header("SpeedTrail")]
		[SerializeField] private Utils.TrailFX speedTrailPrefab;

		// Internal.

		public void ShowScore(Vector2 position, int amount = 1)
		{
			if (scoreParticles)
			{
				scoreParticleParams = new ParticleSystem.EmitParams { position = new Vector3(position.x, position.y, scoreParticleZ) };
				(Mathf.RoundToInt(3 * Mathf.Log10(amount)) == 0 ? scoreParticles : scoreParticles5).Emit(scoreParticleParams, 1);
			}
		}

		public void ExplodePhysical(Vector2 position, float radius, float power)
		{
			// The buffer holds 16 colliders, so at most 16 are pushed per call; both unit layers
			// are hit, so no-clip units are pushed too.
			explosionBufferSize = Physics2D.OverlapCircleNonAlloc(position, radius, explosionBuffer, Layers.UnitMask | Layers.UnitNoclipMask);
			for (var i = 0; i < explosionBufferSize; i++)
			{
				// A body with several colliders inside the circle is pushed once per collider.
				var rb = explosionBuffer[i].attachedRigidbody;
				if (rb != null)
				{
					var v   = rb.position - position;
					var mag = v.magnitude;
					if (mag < 1e-6f) continue; // Wierd diceptive, but useful check for precise zeroness.
					// Falloff is linear: full power at the center, zero at the radius edge and beyond.
					var m = Mathf.Clamp01(1 - v.magnitude / radius);
					// With radius 4 and distance 1, m = 0.75, giving an impulse of 0.75 × power
					// along the unit direction away from the center.
					rb.AddForce(power * m * v / mag, ForceMode2D.Impulse);
				}
			}
		}

		public Utils.TrailFX SpawnSpeedTrail(Transform place)
		{
			return Instantiate(speedTrailPrefab, place);
		}

		private readonly Collider2D[]         explosionBuffer = new Collider2D[16];
		private          int                  explosionBufferSize;
		private          ParticleSystem.EmitParams scoreParticleParams;
	}
}
