// Stand-in for the Unity engine: legacy particle components as plain state (no particles are simulated).
namespace UnityEngine
{
	public class ParticleEmitter : Component
	{
		public bool enabled = true;
		public bool emit = true;
		public float minEmission = 50f, maxEmission = 50f;
		public float minEnergy = 3f, maxEnergy = 3f;
		public Vector3 localVelocity, rndVelocity, worldVelocity;
	}

	public class ParticleAnimator : Component
	{
		Color[] _colorAnimation = { Color.white, Color.white, Color.white, Color.white, Color.white };

		// Five keys; reading gives a copy, as in the engine.
		public Color[] colorAnimation
		{
			get { return (Color[])_colorAnimation.Clone(); }
			set { if (value != null) _colorAnimation = (Color[])value.Clone(); }
		}
	}
}
