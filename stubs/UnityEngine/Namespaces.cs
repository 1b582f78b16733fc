// Stand-in for UnityEngine.Assertions and UnityEngine.Serialization: the game imports both namespaces and calls nothing in them.
namespace UnityEngine.Assertions
{
	static class Assert { }
}

namespace UnityEngine.Serialization
{
	sealed class FormerlySerializedAsAttribute : System.Attribute { }
}
