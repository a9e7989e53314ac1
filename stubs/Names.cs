// Stand-ins for the Particle Playground asset and the SimpleJSON library: the names that src/ declares, nothing more.
namespace ParticlePlayground
{
	public class PlaygroundParticlesC : UnityEngine.MonoBehaviour
	{
	}
}

namespace SimpleJSON
{
}
