/*
 * Delegate signatures for socket and UDP events; ReceiveNewEG2 carries the sender address, name,
 * passcode and port decoded from a discovery datagram.
 */
using evbeRo.Items;
using System;

namespace evbeRo.Comms
{
    public static class ConnectionDelegates
    {
        public delegate void OnSocketError(String error);

        public delegate void UDPAddressAlreadyInUse();

        public delegate void RecieveBytes(PacketManager pm);

        public delegate void OnDisconnectedEvent();

        public delegate void UDPLoopTerminated(Exception code);

        public delegate void ReceiveNewEG2( string ip, string name, string password, int port );
    }
}
