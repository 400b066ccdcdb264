/*
 * Contract implemented by UDP_Parent: start and stop UDP, query state, and receive discovered EG2
 * units through OnReceiveNewEG2.
 */
using Xamarin.Forms;
using evbeRo;
using evbeRo.Util;
using evbeRo.Items;
using evbeRo.Interface;
using evbeRo.Comms;



namespace evbeRo.Interface
{
    public interface IUDP
    {
        void Disconnect();

        void Connect();

        bool IsConnected();

        event ConnectionDelegates.ReceiveNewEG2 OnReceiveNewEG2;
    }
}
