// Stand-in for UnityEngine.ParticleSystem: the modules hold what is set; no particles are simulated.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float startRotation;
		MinMaxCurve speed = 5;
		MinMaxGradient color = Color.white;
		bool emitting = true;

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);

		// There are no particles to remove.
		public void Clear() { }

		public struct MainModule
		{
			readonly ParticleSystem ps;
			internal MainModule(ParticleSystem ps) => this.ps = ps;
			public MinMaxCurve startSpeed { get => ps.speed; set => ps.speed = value; }
			public MinMaxGradient startColor { get => ps.color; set => ps.color = value; }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem ps;
			internal EmissionModule(ParticleSystem ps) => this.ps = ps;
			public bool enabled { get => ps.emitting; set => ps.emitting = value; }
		}

		public struct MinMaxCurve
		{
			public float constant;
			public static implicit operator MinMaxCurve(float v) => new MinMaxCurve { constant = v };
		}

		public struct MinMaxGradient
		{
			public Color color;
			public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient { color = c };
		}
	}
}
