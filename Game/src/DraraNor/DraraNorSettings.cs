/*
 * Asset holding the game identifier and the relay port, 3478 by default and hidden in the
 * inspector.
 */
using UnityEngine;

namespace DraraNor
{
    public class DraraNorSettings : ScriptableObject
    {
        [Tooltip("Used to identify your game and authenticate with the relay servers")]
        public string gameID;

        [HideInInspector]
        public ushort relayServerPort = 3478;
    }
}
