/*
 * Names NAT behaviour categories; UNKNOWN is the zero default.
 */
using System.Net.Sockets;

namespace DraraNor {
    enum NATType{
        UNKNOWN,
        ENDPOINT_INDEPENDENT,
        ADDRESS_DEPENDENT,
        ADDRESS_AND_PORT_DEPENDENT,
    }
}
