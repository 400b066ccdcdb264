/*
 * Base class for UDP discovery: Connect and Disconnect forward to the virtual RunUDP and StopUDP,
 * which do nothing here. Derived classes pass datagrams to NewEG2Found, which decodes one
 * advertisement and raises OnReceiveNewEG2 with the sender address, name, decrypted passcode and
 * port.
 */
using System;
using System.Linq;
using System.Text;


using System.Net.Sockets;
using System.Threading.Tasks;

using Xamarin.Forms;

using evbeRo;
using evbeRo.Util;
using evbeRo.Items;
using evbeRo.Interface;

using Encoding = System.Text.Encoding;

namespace evbeRo.Comms
{
    public class UDP_Parent : IUDP
    {
        #region Members
        protected bool mConnected = false;
        #endregion

        #region Events

        public event ConnectionDelegates.ReceiveNewEG2 OnReceiveNewEG2;
        #endregion

        #region Methods
        virtual protected void StopUDP()
        {
        }
        virtual protected Task RunUDP()
        {
            return null;
        }

        /// <summary>
        /// Big-endian fields: port at bytes 4-5, name offset 6-9, passcode offset 15-18, passcode
        /// length 19-20, hence the 21-byte minimum. Offsets past the end throw inside the try, are
        /// swallowed, and no event is raised.
        /// </summary>
        protected void NewEG2Found(Byte[] packet, string ip )
        {
            if (packet.Count() < 21)
                return;

            try
            {
                // Get the port
                int port = (packet[4] << 8) | packet[5];

                // get the offset of the name
                int nameOffset = (packet[6] << 24) | (packet[7] << 16) | (packet[8] << 8) | packet[9];

                // get the offset of the passcode
                int passcodeOffset = (packet[15] << 24) | (packet[16] << 16) | (packet[17] << 8) | packet[18];

                // get the size of the passcode
                int passcodeLength = (packet[19] << 8) | packet[20];

                byte[] passBytes = new byte[passcodeLength];

                // get passcode
                for (int i = 0; i < passcodeLength; i++)
                {
                    passBytes[i] = (packet[passcodeOffset + i]);
                }

                // The passcode bytes are decrypted twice in place with the same key, then each
                // byte becomes one character.
                Blowfish b = new Blowfish("BLOWFISH_KEY_PLACEHOLDER");
                b.DecryptDataInPlace(passBytes);
                b.DecryptDataInPlace(passBytes);

                string passcode = "";
                for (int i = 0; i < passcodeLength; i++)
                {
                    passcode += (char)passBytes[i];
                }

                //get the name
                string name = "";
                for (int i = nameOffset; i < packet.Length; i++)
                {
                    if (packet[i] == 0x00)
                        break;
                    name += (char)packet[i];
                }

                if( OnReceiveNewEG2 != null )
                { 
                    OnReceiveNewEG2(ip, name, passcode, port );
                }

            }
            catch (Exception)
            {
            }
        }
        
        public void Connect()
        {
            // The returned task is not awaited, so Connect returns at once.
            RunUDP();
        }


        public void Disconnect()
        {
            StopUDP();
        }
        public bool IsConnected()
        {
            return mConnected;
        }
        #endregion
    }

}
