/*
 * Defines ICE candidate and connection kinds, both stored as 16-bit unsigned values.
 */
using System;

namespace DraraNor.Ice
{
    public enum CandidateType : UInt16 { HOST, SERVER_REFLEXIVE, SERVER_REFLEXIVE_EXCLUSIVE, PEER_REFLEXIVE, RELAYED};    
    public enum ConnectionType : UInt16 { DIRECT, PUNCHTHROUGH, RELAY, NONE };
}
