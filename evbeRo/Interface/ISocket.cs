/*
 * Stream socket contract: connect to an address and port, send raw bytes, abort, and report
 * incoming data as a PacketManager, disconnection and errors through events.
 */
using Xamarin.Forms;
using evbeRo;
using evbeRo.Util;
using evbeRo.Items;
using evbeRo.Interface;
using evbeRo.Comms;



using System;

namespace evbeRo.Interface
{
    public interface ISocket
    {
        void SendBytes(byte[] Bytes);

        bool Connect(String ipAddress, int port);

        bool IsConnected();

        void Abort();

        event ConnectionDelegates.OnDisconnectedEvent OnSocketDisconnected;
        event ConnectionDelegates.RecieveBytes OnIncomingData;
        event ConnectionDelegates.OnSocketError OnSocketError;
    }
}
