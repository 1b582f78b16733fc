// Stand-in for SmoothSync: in one process nothing is received, so the last received velocity is only what the code sets.
using UnityEngine;

namespace Smooth
{
	public class SmoothSyncMirror : MonoBehaviour
	{
		public Vector3 latestReceivedVelocity;
	}
}
