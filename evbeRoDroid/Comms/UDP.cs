/*
 * Listens for UDP datagrams on port 9910 on all local addresses and hands each payload, with its
 * sender's address, to NewEG2Found from UDP_Parent. RunUDP loops until StopUDP cancels the token
 * and closes the client; closing is what ends a ReceiveAsync that is still waiting. The finally
 * block clears mConnected and disposes the client.
 */
using evbeRo.Comms;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace evbeRo.Droid.Comms
{
    public class UDP : UDP_Parent
    {
        UdpClient mUdpclient = null;
        protected CancellationTokenSource Canceller { get; set; }

        /// <summary>
        /// If the port cannot be bound, the exception is logged and the method returns, with
        /// mConnected reset in finally.
        /// </summary>
        protected async override Task RunUDP()
        {
            try
            {
                byte[] mUDPBuffer = new byte[1500];
                IPAddress localAddress = IPAddress.Any;
                mUdpclient = new UdpClient(9910);
                mConnected = true;
                IPEndPoint ep = new IPEndPoint(localAddress, 9910);
                // A new source is made on each run; StopUDP cancels whichever one is current.
                Canceller = new CancellationTokenSource();
                using (Canceller.Token.Register(UDPCancelCallback))
                {

                    while (!Canceller.IsCancellationRequested)
                    {
                        var T = await mUdpclient.ReceiveAsync();
                        // Checked after the receive, so a datagram that completes after a stop is
                        // dropped.
                        if (Canceller.IsCancellationRequested)
                        {
                            break;
                        }
                        else
                        {
                            // Each datagram gets a fresh array sized to its length, so NewEG2Found
                            // never sees bytes that a later receive overwrites.
                            mUDPBuffer = new byte[T.Buffer.Length];
                            T.Buffer.CopyTo(mUDPBuffer, 0);
                            NewEG2Found(mUDPBuffer, T.RemoteEndPoint.Address.ToString());

                        }

                    }


                    return;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                return;
            }
            finally
            {
                mConnected = false;
                if (mUdpclient != null)
                {
                    mUdpclient.Close();
                    mUdpclient.Dispose();
                    mUdpclient = null;
                }
            }
        }
        private void UDPCancelCallback()
        {
        }
        /// <summary>
        /// Runs the base stop first, then cancels, then closes the client so a pending receive
        /// ends.
        /// </summary>
        protected override void StopUDP()
        {
            base.StopUDP();
            if (Canceller != null)
            {
                Canceller.Cancel();
            }
            if (mUdpclient != null)
            {
                mUdpclient.Close();
            }
        }
    }
}
