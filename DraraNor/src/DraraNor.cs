/*
 * Builds and reads the text session descriptions and ICE candidate lines that peers exchange to
 * set up a connection. SdpMessage splits a description on "m=" into one session-level block plus
 * media blocks, which it hands to SdpMedia; Serialize rebuilds the text, taking the origin line's
 * ID and version from an SdpSession. Candidate records one transport endpoint and the base it came
 * from, and both constructors that set a base ask the ICE Controller for a local preference and
 * priority and then hash a foundation. CandidatePair joins a local and a remote candidate under a
 * Session whose isControlling flag sets the pair's priority. The ICE AttributeType adds codes to
 * the STUN attribute type and decodes them from a byte buffer.
 */
namespace DraraNor
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
    using System.Runtime.InteropServices;
	using System.Security;
	using System.Security.Cryptography;
	using System.Text;
    using Ice;
    using Sdp;
    using Stun;




    namespace Sdp
    {
        /// <summary>
        /// Holds one session description: the origin and default connection addresses,
        /// session-level attributes and the media sections. One instance is either built empty and
        /// filled through AddAttribute/AddMedia, or parsed from text.
        /// </summary>
        internal class SdpMessage
        {
            public IPAddress originAddress;
            public IPAddress defaultMediaAddress;
            /// <summary>
            /// Keyed by attribute name, so a repeated name keeps only its last value, both when
            /// parsing and through AddAttribute.
            /// </summary>
            public Dictionary<string, string> attributes = new Dictionary<string, string>();
            public List<SdpMedia> media = new List<SdpMedia>();

            public SdpMessage(IPAddress originAddress = null, IPAddress defaultMediaAddress = null)
            {
                this.originAddress = originAddress;
                this.defaultMediaAddress = defaultMediaAddress;
            }

            public SdpMessage(string sdpMessage)
            {
                // Everything before the first "m=" is session level and goes to index 0. Each
                // later piece starts just after an "m=" and runs to the next one, so each is a
                // whole media section without its prefix.
                var mediaSplit = sdpMessage.Split(new[] { "m=" }, StringSplitOptions.None);
                var globalSplit = mediaSplit[0].Split('\n');

                foreach (var g in globalSplit)
                {
                    if (g == string.Empty)
                    {
                        continue;
                    }

                    // The statement is the text before the first '='; only o, c and a lines are
                    // read, so v, s, t and unknown lines are skipped.
                    var split = g.Split('=');
                    var statement = split[0];


                    switch (statement)
                    {
                        case "o":
                            DeserializeOrigin(split[1]);
                            break;
                        case "c":
                            // A line such as "c=IN IP4 <address>" splits into network type,
                            // address type and address, so the address is the third value.
                            var vals = split[1].Split(' ');
                            defaultMediaAddress = IPAddress.Parse(vals[2]);
                            break;
                        case "a":
                            // "a=name:value" becomes key "name" and value "value". A line with no
                            // colon leaves no value and throws IndexOutOfRangeException.
                            var attrSplit = split[1].Split(':');
                            attributes[attrSplit[0]] = attrSplit[1];
                            break;
                    }
                }

                // Starts at 1 because index 0 is the session-level block read above; empty pieces
                // are skipped instead of becoming empty media sections.
                for (int i = 1; i < mediaSplit.Length; i++)
                {
                    if (mediaSplit[i] == string.Empty)
                    {
                        continue;
                    }

                    var m = new SdpMedia(mediaSplit[i]);
                    media.Add(m);
                }
            }

            /// <summary>
            /// Writes fixed v, s and t lines, then o and c lines from the session and addresses, so
            /// originAddress and defaultMediaAddress must both be set first. Each media section is
            /// appended straight after its "m=" prefix with no newline added here, so
            /// SdpMedia.Serialize must supply its own line endings.
            /// </summary>
            public string Serialize(SdpSession session)
            {
                string message = "v=0\n";
                message += "o=" + SerializeOrigin(session) + "\n";
                message += "s= \n";
                message += "t=0 0\n";
                message += "c=IN ";
                message += defaultMediaAddress.AddressFamily == AddressFamily.InterNetworkV6 ? "IP6" : "IP4";
                message += " ";
                message += defaultMediaAddress.ToString();
                message += "\n";

                if (attributes != null)
                {
                    foreach (var attr in attributes)
                    {
                        message += "a=" + attr.Key + ":" + attr.Value + "\n";
                    }
                }

                foreach (var m in media)
                {
                    message += "m=" + m.Serialize();
                }

                return message;
            }

            public void AddAttribute(string key, string value)
            {
                attributes[key] = value;
            }

            public void AddMedia(SdpMedia sdpMedia)
            {
                media.Add(sdpMedia);
            }


            /// <summary>
            /// Reads the positional origin fields "&lt;user&gt; &lt;id&gt; &lt;version&gt; IN
            /// &lt;type&gt; &lt;address&gt;": the second value must parse as a Guid, and only the
            /// sixth, the address, is stored on the message.
            /// </summary>
            public void DeserializeOrigin(string originStr)
            {
                var vals = originStr.Split(' ');
                Guid id = NetworkUtil.ParseGuid(vals[1]);
                string versionStr = vals[2]; // version
                originAddress = IPAddress.Parse(vals[5]);
            }

            /// <summary>
            /// Lays out the same six positions that DeserializeOrigin reads, with "-" as the user
            /// name and the ID in "n" format, 32 hex digits with no hyphens.
            /// </summary>
            public string SerializeOrigin(SdpSession session)
            {
                string[] values = {
                    "-",
                    session.ID.ToString("n"),
                    session.VersionNumber,
                    "IN",
                    originAddress.AddressFamily == AddressFamily.InterNetworkV6 ? "IP6" : "IP4",
                    originAddress.ToString()
                };

                return String.Join(" ", values);
            }

        }

        /// <summary>
        /// Gives a description its origin identity: a new random Guid and a clock-based version
        /// string, both fixed when the object is created.
        /// </summary>
        public class SdpSession
        {
            public readonly Guid ID;
            private string versionNumber;
            public string VersionNumber {
                get
                {
                    return versionNumber;
                }
            }

            public SdpSession()
            {
                ID = Guid.NewGuid();
                // An 18-digit string with year through ten-thousandths of a second, taken from the
                // local clock, so sessions created later on the same clock get numerically larger
                // versions.
                versionNumber = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            }
        }
    }






    namespace Ice
    {
        /// <summary>
        /// Adds the ICE codes to the STUN attribute type so they can be compared as ushorts and
        /// decoded by CreateAttribute.
        /// </summary>
        public class AttributeType : Stun.AttributeType
        {
            /// <summary>
            /// These static fields may come before the constants below because const values are
            /// fixed at compile time, not set during static initialization.
            /// </summary>
            public static readonly AttributeType Priority = new AttributeType(PRIORITY);
            public static readonly AttributeType UseCandidate = new AttributeType(USE_CANDIDATE);
            public static readonly AttributeType IceControlled = new AttributeType(ICE_CONTROLLED);
            public static readonly AttributeType IceControlling = new AttributeType(ICE_CONTROLLING);
            public static readonly AttributeType Bandwidth = new AttributeType(BANDWIDTH);

            private const UInt16 PRIORITY = 0x0024;
            private const UInt16 USE_CANDIDATE = 0x0025;
            private const UInt16 ICE_CONTROLLED = 0x8029;
            private const UInt16 ICE_CONTROLLING = 0x802A;
            private const ushort BANDWIDTH = 0X8010;

            public AttributeType(UInt16 value) : base(value)
            {
            }

            /// <summary>
            /// The implicit conversion lets an ICE attribute type be passed wherever a raw ushort
            /// code is expected.
            /// </summary>
            public static implicit operator UInt16(AttributeType a)
            {
                return a.value;
            }

            public static explicit operator AttributeType(ushort a)
            {
                return new AttributeType(a);
            }

            /// <summary>
            /// Reads the type code at bufferIndex, then passes the same index by ref to the
            /// attribute constructor so it continues from there. The parameter is a copy, so the
            /// caller's index does not move. Priority and bandwidth become int attributes, the two
            /// control roles long attributes, use-candidate a bare attribute built without the
            /// buffer, and any other code returns null, which the caller must handle.
            /// </summary>
            public static Stun.Attribute CreateAttribute(byte[] buffer, int bufferIndex)
            {
                AttributeType type = (AttributeType)NetworkUtil.ToUShort(buffer, ref bufferIndex);
                Stun.Attribute attribute = null;
                switch (type.value)
                {
                    case AttributeType.PRIORITY:
                        attribute = new Stun.AttributeInt(type, buffer, ref bufferIndex);
                        break;
                    case AttributeType.USE_CANDIDATE:
                        attribute = new Stun.Attribute(type, ref bufferIndex);
                        break;
                    case AttributeType.ICE_CONTROLLED:
                    case AttributeType.ICE_CONTROLLING:
                        attribute = new Stun.AttributeLong(type, buffer, ref bufferIndex);
                        break;
                    case AttributeType.BANDWIDTH:
                        attribute = new Stun.AttributeInt(type, buffer, ref bufferIndex);
                        break;
                }

                return attribute;
            }
        }

        public class Candidate
        {
            public Controller controller;
            public CandidateType candidateType;
            /// <summary>
            /// Host, relayed and request-built peer-reflexive candidates point at themselves;
            /// reflexive candidates built from another candidate point at that candidate.
            /// </summary>
            public Candidate baseCandidate;

            public IPEndPoint transportEndPoint;
            public IPAddress TransportAddress
            {
                get
                {
                    return transportEndPoint.Address;
                }
            }
            public UInt16 TransportPort {
                get
                {
                    // IPEndPoint ports are limited to 0 through 65535, so this narrowing cast
                    // loses nothing.
                    return (UInt16)transportEndPoint.Port;
                }
            }
            public Stun.Controller stunController;
            public IPEndPoint baseEndPoint;
            public IPEndPoint relatedEndPoint;
            public string foundation;
            public UInt32 priority;
            public UInt32 localPreference;
            public bool isDefault;


            /// <summary>
            /// The base pairs the given address with the STUN socket's local port. No transport
            /// endpoint is passed, so the constructor uses stunController.localEndPoint as the
            /// transport.
            /// </summary>
            public static Candidate CreateHostCandidate(Controller controller, IPAddress address, Stun.Controller stunController)
            {
                UInt16 localPort = (UInt16)stunController.localEndPoint.Port;
                IPEndPoint baseEndPoint = new IPEndPoint(address, localPort);
                return new Candidate(controller, CandidateType.HOST, stunController, baseEndPoint);
            }

            /// <summary>
            /// The base combines baseAddress with the STUN socket's port, while the transport is
            /// the relay endpoint that was passed in.
            /// </summary>
            public static Candidate CreateRelayedCandidate(Controller controller, Stun.Controller stunController, IPAddress baseAddress, IPEndPoint transportEndPoint)
            {
                UInt16 localPort = (UInt16)stunController.localEndPoint.Port;
                IPEndPoint baseEndPoint = new IPEndPoint(baseAddress, localPort);
                return new Candidate(controller, CandidateType.RELAYED, stunController, baseEndPoint, transportEndPoint);
            }

            /// <summary>
            /// The base candidate supplies the base endpoint, STUN controller and component ID;
            /// only the transport endpoint is new.
            /// </summary>
            public static Candidate CreateServerReflexiveCandidate(Controller controller, Candidate baseCandidate, IPEndPoint transportEndPoint)
            {
                return new Candidate(controller, CandidateType.SERVER_REFLEXIVE, baseCandidate, transportEndPoint);
            }

            public static Candidate CreateServerReflexiveExclusiveCandidate(Controller controller, Candidate baseCandidate, IPEndPoint transportEndPoint)
            {
                return new Candidate(controller, CandidateType.SERVER_REFLEXIVE_EXCLUSIVE, baseCandidate, transportEndPoint);
            }

            public static Candidate CreatePeerReflexiveCandidateFromResponse(Controller controller, Candidate baseCandidate, IPEndPoint transportEndPoint)
            {
                Candidate candidate = new Candidate(controller, CandidateType.PEER_REFLEXIVE, baseCandidate, transportEndPoint);
                // The related endpoint is what Serialize writes after the type for every non-host
                // candidate.
                candidate.relatedEndPoint = baseCandidate.transportEndPoint;

                return candidate;
            }

            /// <summary>
            /// Transport and base are both the sender's endpoint. The constructor first computes a
            /// priority and foundation, and the assignments below overwrite both, so they must stay
            /// after the constructor call.
            /// </summary>
            public static Candidate CreatePeerReflexiveCandidateFromRequest(Controller controller, Stun.Controller stunController, IPEndPoint transportEndPoint, UInt32 priority)
            {
                Candidate candidate = new Candidate(controller, CandidateType.PEER_REFLEXIVE, stunController, transportEndPoint, transportEndPoint);
                candidate.priority = priority;
                candidate.relatedEndPoint = stunController.localEndPoint;

                candidate.foundation = NetworkUtil.RandomString(32);
                return candidate;
            }





            public UInt16 componentID = 1;

            /// <summary>
            /// Copies the base's endpoint, controller and component, so baseCandidate must be
            /// non-null and already built.
            /// </summary>
            public Candidate(Controller controller, CandidateType candidateType, Candidate baseCandidate, IPEndPoint transportEndPoint)
            {
                Init(controller, candidateType, transportEndPoint);

                SetBase(baseCandidate, baseCandidate.baseEndPoint, baseCandidate.stunController, baseCandidate.componentID);
            }

            public Candidate(Controller controller, CandidateType candidateType, Stun.Controller stunController, IPEndPoint baseEndPoint, IPEndPoint transportEndPoint = null, UInt16 componentID = 1)
            {
                if (transportEndPoint == null)
                {
                    transportEndPoint = stunController.localEndPoint;
                }

                Init(controller, candidateType, transportEndPoint);
                // The candidate is its own base. componentID defaults to 1, as the field
                // initializer does.
                SetBase(this, baseEndPoint, stunController, componentID);
            }

            /// <summary>
            /// Must run before SetBase, because SetBase reads controller and candidateType to
            /// compute preference and priority.
            /// </summary>
            private void Init(Controller controller, CandidateType candidateType, IPEndPoint transportEndPoint)
            {
                this.controller = controller;
                this.candidateType = candidateType;
                this.transportEndPoint = transportEndPoint;
            }

            /// <summary>
            /// Stores the base fields before computing anything, because GenerateFoundation reads
            /// baseEndPoint and stunController and the priority needs componentID.
            /// </summary>
            private void SetBase(Candidate baseCandidate, IPEndPoint baseEndPoint, Stun.Controller stunController, UInt16 componentID)
            {
                this.baseCandidate = baseCandidate;
                this.baseEndPoint = baseEndPoint;
                this.componentID = componentID;
                this.stunController = stunController;

                localPreference = controller.GetLocalPreference(baseEndPoint.Address);
                priority = controller.CalculatePriority(candidateType, localPreference, componentID);

                GenerateFoundation();
            }

            /// <summary>
            /// Parses "&lt;foundation&gt; &lt;component&gt; &lt;transport&gt; &lt;priority&gt;
            /// &lt;address&gt; &lt;port&gt; typ &lt;type&gt; [&lt;related address&gt; &lt;related
            /// port&gt;]". The transport and "typ" tokens are not checked, and no base, STUN
            /// controller or local preference is set, so localPreference stays 0.
            /// </summary>
            public Candidate(Controller controller, string candidateStr)
            {
                this.controller = controller;

                string[] values = candidateStr.Split(' ');
                foundation = values[0];
                componentID = UInt16.Parse(values[1]);
                priority = UInt32.Parse(values[3]);
                IPAddress addr = IPAddress.Parse(values[4]);
                UInt16 port = UInt16.Parse(values[5]);
                transportEndPoint = new IPEndPoint(addr, port);
                candidateType = DeserializeCandidateType(values[7]);

                // Non-host lines must carry the two related-endpoint values, or indexing values[8]
                // throws.
                if (candidateType != CandidateType.HOST)
                {
                    IPAddress relAddr = IPAddress.Parse(values[8]);
                    UInt16 relPort = UInt16.Parse(values[9]);
                    relatedEndPoint = new IPEndPoint(relAddr, relPort);
                }
            }

            /// <summary>
            /// Produces the same positional layout the string constructor reads, always with "UDP"
            /// as the transport; non-host candidates need relatedEndPoint set before this is
            /// called.
            /// </summary>
            public string Serialize()
            {
                string[] values = {
                    foundation,
                    componentID.ToString(),
                    "UDP",
                    priority.ToString(),
                    TransportAddress.ToString(),
                    transportEndPoint.Port.ToString(),
                    "typ",
                    SerializeCandidateType()
                };

                string serialized = String.Join(" ", values);

                if (candidateType != CandidateType.HOST)
                {
                    serialized += " " + relatedEndPoint.Address.ToString();
                    serialized += " " + relatedEndPoint.Port.ToString();
                }

                return serialized;
            }

            /// <summary>
            /// Inverse of SerializeCandidateType; any other token throws, so unknown candidate
            /// types in received lines abort parsing.
            /// </summary>
            private CandidateType DeserializeCandidateType(string candidateTypeStr)
            {
                switch (candidateTypeStr)
                {
                    case "host":
                        return CandidateType.HOST;
                    case "prflx":
                        return CandidateType.PEER_REFLEXIVE;
                    case "srflx":
                        return CandidateType.SERVER_REFLEXIVE;
                    case "srflxex":
                        return CandidateType.SERVER_REFLEXIVE_EXCLUSIVE;
                    case "relay":
                        return CandidateType.RELAYED;
                }

                throw new Exception("Invalid candidate type");
            }

            private string SerializeCandidateType()
            {
                switch (candidateType)
                {
                    case CandidateType.HOST:
                        return "host";
                    case CandidateType.PEER_REFLEXIVE:
                        return "prflx";
                    case CandidateType.SERVER_REFLEXIVE:
                        return "srflx";
                    case CandidateType.SERVER_REFLEXIVE_EXCLUSIVE:
                        return "srflxex";
                    case CandidateType.RELAYED:
                        return "relay";
                }

                throw new Exception("Invalid candidate type");
            }

            /// <summary>
            /// Candidates of the same type on the same base endpoint get equal foundations.
            /// Server-reflexive and relayed candidates also mix in the STUN server endpoint, so
            /// different servers give different foundations; a null server endpoint adds nothing.
            /// The result is the 16-byte MD5 hash as 32 lowercase hex characters.
            /// </summary>
            private void GenerateFoundation()
            {
                // The type's numeric value is appended straight after the endpoint text, with no
                // separator.
                string computed = baseEndPoint.ToString() + ((UInt16)candidateType).ToString();

                if (candidateType == CandidateType.SERVER_REFLEXIVE || candidateType == CandidateType.RELAYED)
                    computed += stunController.config.stunServerEndPoint?.ToString();

                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(Encoding.ASCII.GetBytes(computed));

                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < hash.Length; i++)
                    {
                        sb.Append(hash[i].ToString("x2"));
                    }

                    foundation = sb.ToString();
                }
            }

            public string ToString(bool includePriority)
            {
                // Without priority the output is exactly the plain ToString form.
                if (!includePriority)
                    return ToString();

                string pStr = this.ToString();
                pStr += " priority: " + priority.ToString();

                if (isDefault) pStr += " [DEFAULT]";

                return pStr;
            }

            public override string ToString()
            {
                string str = candidateType.ToString();
                str += " (";
                str += transportEndPoint.ToString();
                // The base is shown after "=>" only for non-host candidates whose base is set and
                // differs from the transport endpoint.
                if (candidateType != CandidateType.HOST && baseEndPoint != null && !baseEndPoint.Equals(transportEndPoint))
                {
                    str += " => ";
                    str += baseEndPoint.ToString();
                }
                str += ")";

                return str;
            }
        }

        public class CandidatePair
        {
            public Candidate localCandidate;
            public Candidate remoteCandidate;
            public Session session;

            /// <summary>
            /// Two pairs share a foundation only when both their local and remote foundations
            /// match.
            /// </summary>
            public string Foundation
            {
                get
                {
                    return localCandidate.foundation + remoteCandidate.foundation;
                }
            }

            public UInt64 Priority
            {
                get
                {
                    UInt32 g, d;
                    // The pair's priority depends on the session's current role, so a role change
                    // reorders pairs without touching the candidates.
                    if (session.isControlling)
                    {
                        g = localCandidate.priority;
                        d = remoteCandidate.priority;
                    }
                    else
                    {
                        g = remoteCandidate.priority;
                        d = localCandidate.priority;
                    }

                    // Pair priority per the ICE rule: G is the controlling side's candidate
                    // priority, D the controlled side's; result is 2^32*min(G,D) + 2*max(G,D) +
                    // (G>D?1:0). Example: G=100, D=50 gives 50*4294967296 + 200 + 1 =
                    // 214748364801.
                    return ((UInt64)Math.Min(g, d) << 32) + 2UL * Math.Max(g, d) + (g > d ? 1UL : 0UL);
                }
            }

            public enum State
            {
                FROZEN = 0, WAITING, IN_PROGRESS, SUCCEEDED, FAILED
            }

            public State state = State.FROZEN;

            public bool isNominated = false;
            public bool isPreNominated = false;

            /// <summary>
            /// The session is required because Priority reads session.isControlling; the candidates
            /// themselves are not checked.
            /// </summary>
            public CandidatePair(Candidate local, Candidate remote, Session session)
            {
                if (session == null)
                    throw new Exception("Session can not be null");

                localCandidate = local;
                remoteCandidate = remote;
                this.session = session;
            }

            public string ToString(bool includePriority)
            {
                string pStr = localCandidate.ToString(includePriority) + " => " + remoteCandidate.ToString(includePriority);

                if (!includePriority)
                    return pStr;

                // The pair priority follows both candidate strings, in brackets, so it can be
                // compared against each candidate's own priority.
                return pStr + " [" + Priority + "]";
            }

            public override string ToString()
            {
                return localCandidate.ToString() + " => " + remoteCandidate.ToString();
            }
        }
    }
}
