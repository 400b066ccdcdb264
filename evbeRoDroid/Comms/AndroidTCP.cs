/*
 * Wraps a TcpClient as an ISocket. Connect waits up to two seconds for the link, takes the
 * client's stream into a read reference and a write reference, and starts the read loop in Start
 * without waiting for it. Start feeds each chunk it reads into one PacketManager and raises
 * OnIncomingData. It stops on cancellation, on a zero-byte read or on an exception, and its
 * finally block closes and clears the client and streams and raises OnSocketDisconnected.
 * SendBytes writes through the write reference while IsConnected holds, and Abort ends the loop
 * from outside.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using evbeRo.Interface;
using static evbeRo.Comms.ConnectionDelegates;
using System.Threading.Tasks;
using evbeRo.Comms;

namespace evbeRo.Droid.Comms
{
    public class AndroidTCP : ISocket
    {

        /// <summary>
        /// Set by Connect and cleared by a failed Connect or by Start's finally block; IsConnected
        /// tests it.
        /// </summary>
        TcpClient mConnection = null;
        /// <summary>
        /// Read by the loop in Start. Both stream fields come from GetStream on the same client,
        /// and mWriteStream is the one SendBytes writes to.
        /// </summary>
        private NetworkStream mStream = null;
        private NetworkStream mWriteStream = null;
        /// <summary>
        /// Null until the first Start; each Start creates a new source.
        /// </summary>
        protected CancellationTokenSource Canceller { get; set; }
        /// <summary>
        /// Holds the task of the read loop started by Connect.
        /// </summary>
        private Task mCurrentTask = null;

        public event RecieveBytes OnIncomingData;
        public event OnDisconnectedEvent OnSocketDisconnected;
        public event OnSocketError OnSocketError;

        public AndroidTCP()
        {

        }
        /// <summary>
        /// The token is not passed to ReadAsync, so cancelling alone cannot end a read that is
        /// waiting; closing the streams is what ends it. Errors here are written to the console,
        /// not raised as OnSocketError.
        /// </summary>
        public void Abort()
        {
            try
            {
                if (Canceller != null)
                {
                    Canceller.Cancel();
                }
                if (mStream != null)
                {
                    mStream.Close();
                }
                if (mWriteStream != null)
                {
                    mWriteStream.Close();
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }


        }
        /// <summary>
        /// Returns true once connected and the loop is running. A timeout or refused connection
        /// closes the client, raises OnSocketError and returns false. An exception is only logged,
        /// and the call still returns false.
        /// </summary>
        public bool Connect(string ipAddress, int port)
        {
            try
            {
                mConnection = new TcpClient() { NoDelay = true };
                var state = new State { Client = mConnection, Success = true };
                // The wait is capped at two seconds. If connecting takes longer, Connected is
                // still false at the test below and the attempt is treated as failed.
                mConnection.BeginConnect(ipAddress, port, null, state).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(2));
                if (state.Success && mConnection.Connected)
                {
                    mStream = mConnection.GetStream();
                    mWriteStream = mConnection.GetStream();
                    // Start returns at its first await, so Connect does not block on the loop.
                    mCurrentTask = Start();
                    return true;

                }
                else
                {
                    mWriteStream = null;
                    mStream = null;
                    mConnection.Close();
                    mConnection = null;
                    OnSocketError?.Invoke("Connection Failed");
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }

            return false;
        }
        /// <summary>
        /// Needs mStream set by Connect before it runs.
        /// </summary>
        public async Task Start()
        {
            try
            {
                Canceller = new CancellationTokenSource();
                // Cancelling the source also runs Abort through this registration, which is
                // removed when the block ends.
                using (Canceller.Token.Register(Abort))
                {
                    // Reused for every read; only the first byteCount bytes of a read are
                    // meaningful.
                    byte[] Buffer = new byte[32000];
                    // One manager lives for the whole loop and gets every chunk in arrival order;
                    // subscribers receive this same instance on each event.
                    PacketManager TCPPacketManager = new PacketManager();
                    while (!Canceller.IsCancellationRequested)
                    {
                        var byteCount = await mStream.ReadAsync(Buffer,0,Buffer.Count());
                        // Checked again after the read, so data that arrives after a cancel is
                        // dropped.
                        if (Canceller.IsCancellationRequested)
                        {
                            break;
                        }
                        else if (byteCount == 0)
                        {
                            // Remote side closed the connection
                            break;
                        }
                        else if (byteCount < Buffer.Count())
                        {

                            // Copies only what was read, e.g. a 120-byte read yields a 120-byte
                            // array, so leftover bytes from earlier, longer reads are not passed
                            // on.
                            byte[] fewerBytes = new byte[byteCount];
                            System.Buffer.BlockCopy(Buffer, 0, fewerBytes, 0, byteCount);
                            TCPPacketManager.AddFromStream(fewerBytes);

                            OnIncomingData?.Invoke(TCPPacketManager);
                        }
                        else
                        {
                            // The read filled the whole buffer
                            TCPPacketManager.AddFromStream(Buffer);

                            OnIncomingData?.Invoke(TCPPacketManager);
                        }

                    }
                    Buffer = null;
                    TCPPacketManager = null;
                }

            }
            catch (Exception ex)
            {
                // This includes a read that fails because Abort closed the streams.
                OnSocketError?.Invoke(ex.Message);
            }
            finally
            {
                lock (this)
                {
                    if (mConnection != null)
                    {
                        mConnection.Close();
                    }
                    if (mStream != null)
                    {
                        mStream.Close();
                    }
                    if (mWriteStream != null)
                    {
                        mWriteStream.Close();
                    }
                   
                }
                // Clearing the fields makes IsConnected false, so later SendBytes calls do
                // nothing.
                mWriteStream = null;
                mStream = null;
                mConnection = null;
                // Raised on every way out of the loop, whether the cause was a remote close, Abort
                // or an error.
                OnSocketDisconnected?.Invoke();
            }
        }

        public bool IsConnected()
        {
            return mConnection != null && mConnection.Connected;
        }
        /// <summary>
        /// This method is async void, so callers cannot await it; failures, including a null array,
        /// come back through OnSocketError instead of being thrown.
        /// </summary>
        public async void SendBytes(byte[] Bytes)
        {
            if (IsConnected())
            {
                try
                {
                    if(mWriteStream != null && mWriteStream.CanWrite)
                    {
                        await mWriteStream.WriteAsync(Bytes, 0, Bytes.Length);
                        mWriteStream.Flush();
                    }
                    else
                    {
                        OnSocketError?.Invoke("zenraToSocket.SendBytes() - CanWrite == false!");
                    }

                }
                catch (Exception ex)
                {
                    OnSocketError?.Invoke(ex.ToString());
                }
            }

        }




        /// <summary>
        /// Passed as the async state to BeginConnect.
        /// </summary>
        private class State
        {
            public TcpClient Client { get; set; }
            public bool Success { get; set; }
        }

    }
}
