using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components.Projectiles
{
	/// <summary>
	/// Lightning projectile.
	/// </summary>
	[AddComponentMenu("GalsaNia/Battleworlds/Units/Lightning Projectile")]
	public class LightningProjectile : Projectile 
	{
		/// <summary>
		/// The lightning.
		/// </summary>
		private Lightning[] lightnings;

		/// <summary>
		/// The material.
		/// </summary>
		public Material material;

		/// <summary>
		/// The lightning count.
		/// </summary>
		public int lightningCount = 1;

		/// <summary>
		/// The vertex count per meter.
		/// </summary>
		public int vertexPerMeter = 10;

		/// <summary>
		/// The scale.
		/// </summary>
		public float scale = 1;

		/// <summary>
		/// Effect spawned on target position when spell takes effect.
		/// </summary>
		public GameObject effectHit;

		/// <summary>
		/// Delay before explosion factor will be incremented. The intend is to keep the lightning at the center
		/// position till the warmUp period expired.
		/// </summary>
		public float warmUp = 2f;

		/// <summary>
		/// Seconds till projectile is destroyed
		/// </summary>
		public float duration = 5f;

		/// <summary>
		/// Width/thickness of the projectile.
		/// </summary>
		public float width = 0.1f;

		/// <summary>
		/// The vertex count.
		/// </summary>
		private int vertexCount;

		/// <summary>
		/// Reciprocal of the vertex count.
		/// </summary>
		private float oneOverZigs;

		/// <summary>
		/// Instantiated hit effect.
		/// </summary>
		private GameObject _hit;

		/// <summary>
		/// Start this instance.
		/// </summary>
		public void Start()
		{
			// set some variables and precalculate some values
			Done = false;
			// Vertex count scales with the straight distance to the target, e.g. 10 per meter over
			// 4.5 m gives 45 points; the cast truncates.
			vertexCount = (int)(vertexPerMeter * Vector3.Distance(transform.position, TargetPosition));
			// Step along the line per vertex, so j * oneOverZigs runs from 0 up to just below 1
			// and the last point stops short of the target.
			oneOverZigs = 1f / vertexCount;

			// create an array of lightnings
			lightnings = new Lightning[lightningCount];

			// Each lightning gets its own child object because a GameObject holds only one
			// LineRenderer.
			for (int i = 0; i < lightningCount; i++) {
				// create one lightning
				GameObject line = new GameObject("Lightning");
				// Parenting keeps the lines under the projectile, so destroying the projectile
				// also removes them.
				line.transform.parent = transform;
				LineRenderer lineRenderer = line.AddComponent<LineRenderer>();
				lineRenderer.material = material;
				lineRenderer.SetColors(Color.cyan, Color.white);
				lineRenderer.SetWidth(width, width);
				// Must match vertexCount, since AnimateLightnings writes exactly that many
				// positions.
				lineRenderer.SetVertexCount(vertexCount);

				// create a Lightning and store it in the array
				Lightning l = new Lightning(lineRenderer);
				lightnings[i] = l;
			}
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		public void Update()
		{
			// Accumulates elapsed seconds since Start; warmUp and duration are compared against
			// this sum.
			Time += UnityEngine.Time.deltaTime;

			// A negative duration keeps the effect alive indefinitely.
			if (Time < duration || duration < 0) {
				if (Time > warmUp)
				{
					// animate the lightnings
					AnimateLightnings();

					// The hit effect is spawned once, on the first animated frame after warm-up.
					if(!_hit) {
						_hit = FX.Spawn(effectHit, TargetPosition, Quaternion.identity, 1);
					}
				} else {
					// keep a small lightning on the center position till warmUp expired.
					particleSystem.emissionRate = 2f + Time * 3f;
				}
			} else {
				// Destroying only the line renderers stops the drawing while the projectile object
				// lives on for the delayed destroy below.
				foreach (Lightning l in lightnings) {
					// stop animating lightning
					Destroy(l.lineRenderer);

					// Destroy impact effect
					Destroy(_hit);
				}

				// stop emitting particles...
				particleSystem.enableEmission = false;

				// Destroy effect after particles faded imputed by the smoke effect duration
				Destroy(gameObject, 3f);

				// Set last, after all teardown has been scheduled.
				Done = true;
			}
		}

		/// <summary>
		/// Rebuilds every point of every lightning each frame from the current time, so no state
		/// carries between frames.
		/// </summary>
		private void AnimateLightnings()
		{
			foreach (Lightning l in lightnings) {
				// three different times for x, y, z
				float timeX = UnityEngine.Time.time * Speed * l.timeRandomizer.x;
				float timeY = UnityEngine.Time.time * Speed * l.timeRandomizer.y;
				float timeZ = UnityEngine.Time.time * Speed * l.timeRandomizer.z;

				// set all points of a lightning
				for (int j = 0; j < vertexCount; j++) {
					// evaluate sine to get zigzag waves
					float sine = Mathf.Sin(oneOverZigs * j * Mathf.PI);

					// go from start to end in a line
					Vector3 line = Vector3.Lerp(transform.position, TargetPosition, oneOverZigs * j);

					// three different sets of perlin noise values. 
					// use x and z to avoid points in a straight line (when x or y are equal)
					// We get values between 0 and 1, but we want to center it to 0;
					// hence subtract 0.5
					Vector3 noise = new Vector3(
						Mathf.PerlinNoise(timeX + line.x, timeX + line.z) - .5f,
						Mathf.PerlinNoise(timeY + line.x, timeY + line.z) - .5f,
						Mathf.PerlinNoise(timeZ + line.x, timeZ + line.z) - .5f
					);

					// To make it a wave, multiply with the result of the sine.
					line += noise * scale * sine + Vector3.up * sine;

					// finally set the point in the LineRenderer
					l.SetPosition(j, line);
				}
			}
		}

		/// <summary>
		/// A single lightning drawn by a line renderer.
		/// </summary>
		private class Lightning
		{
			/// <summary>
			/// The line renderer.
			/// </summary>
			public LineRenderer lineRenderer;

			/// <summary>
			/// Random factors for the animation time on each axis.
			/// </summary>
			public Vector3 timeRandomizer;

			/// <summary>
			/// Wraps a renderer and picks its random time factors once at creation.
			/// </summary>
			public Lightning(LineRenderer line)
			{
				lineRenderer = line;
				timeRandomizer = Random.insideUnitSphere;
			}

			public void SetPosition(int index, Vector3 position)
			{
				lineRenderer.SetPosition(index, position);
			}
		}
	}
}
