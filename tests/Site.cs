using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ControllerStub;
using evbeRo.Comms;
using evbeRo.Util;

namespace evbeRo.Tests
{
    /// <summary>
    /// The controller stand-in serving the demo site or the given one (a_demo.xml, and with two configurations also
    /// b_second.xml, its copy with "Foyer" for "Lobby") and the phone that has it as manual entry "Ctl".
    /// </summary>
    public sealed class Site : IDisposable
    {
        public static readonly string Demo = new StreamReader(typeof(App).Assembly.GetManifestResourceStream("evbeRo.demo_site.xml")).ReadToEnd();

        public readonly Controller Ctl;
        public Host.Host Phone;
        public string Data;

        public Site(string password = "pw", bool twoConfigs = false, IDictionary<string, string> configPasswords = null, int beaconPort = 0, string name = "Controller", string demo = null)
        {
            string folder = Tests.Phone.NewDataDir();
            File.WriteAllText(Path.Combine(folder, "a_demo.xml"), demo ?? Demo);
            if (twoConfigs)
            {
                File.WriteAllText(Path.Combine(folder, "b_second.xml"), Demo.Replace("Lobby", "Foyer"));
            }
            Ctl = new Controller(0, folder, password, name, configPasswords, beaconPort) { EchoToConsole = false };
            Ctl.Start();
        }

        /// <summary>Starts the app with "Ctl" pointing at this controller; prefs are key, value pairs.</summary>
        public Host.Host Open(string password = "pw", params string[] prefs)
        {
            Data = DataDir(Ctl.Port, password, prefs);
            Phone = Tests.Phone.Start(Data);
            return Phone;
        }

        /// <summary>A data folder with transitions off, config data shown, the prefs given and "Ctl" as manual entry.</summary>
        public static string DataDir(int port, string password, params string[] prefs)
        {
            string dir = Tests.Phone.NewDataDir();
            Directory.CreateDirectory(Path.Combine(dir, "Documents"));
            var values = new Dictionary<string, string> { ["PageTransitions"] = "False", ["DisplayConfigData"] = "True" };
            for (int i = 0; i + 1 < prefs.Length; i += 2)
            {
                values[prefs[i]] = prefs[i + 1];
            }
            File.WriteAllText(Path.Combine(dir, "preferences.json"),
                "{\"Values\":{" + string.Join(",", values.Select(v => "\"" + v.Key + "\":\"" + v.Value + "\"")) + "},\"Sets\":{}}");
            if (port > 0)
            {
                File.WriteAllText(Path.Combine(dir, "Documents", "EG2_MANUAL.xml"), "<ArrayOfEG2><EG2><IP>127.0.0.1</IP><DisplayName>Ctl</DisplayName><Password>" +
                    password + "</Password><Port>" + port + "</Port><Discovered>false</Discovered></EG2></ArrayOfEG2>");
            }
            return dir;
        }

        public void Dispose()
        {
            Phone?.Run("sleep");
            Ctl.Stop();
        }
    }

    /// <summary>
    /// A peer the test scripts: it accepts one app and, unless serverType is null (then it never
    /// answers), greets it with '>' and a server hello of that type, then answers each packet with
    /// the bytes reply gives.
    /// </summary>
    public sealed class RawPeer : IDisposable
    {
        private readonly TcpListener mListener = new TcpListener(IPAddress.Loopback, 0);
        private TcpClient mClient;

        public RawPeer(uint? serverType, Func<Packet, byte[]> reply = null)
        {
            mListener.Start();
            new Thread(() => Serve(serverType, reply)) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)mListener.LocalEndpoint).Port; } }

        private void Serve(uint? serverType, Func<Packet, byte[]> reply)
        {
            try
            {
                mClient = mListener.AcceptTcpClient();
                NetworkStream stream = mClient.GetStream();
                if (serverType == null)
                {
                    return;
                }
                stream.Write(Encoding.ASCII.GetBytes(">"));
                byte[] buffer = new byte[65536];
                string text = "";
                while (!text.Contains("packet\r\n"))
                {
                    text += Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                }
                stream.Write(Wire.Frame(0x100000, Wire.Int(serverType.Value)));
                var pm = new PacketManager();
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pm.AddFromStream(buffer.Take(count).ToArray());
                    while (pm.GetNextPacket(out Packet p))
                    {
                        byte[] answer = reply?.Invoke(p);
                        if (answer != null)
                        {
                            stream.Write(answer);
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
            {
            }
        }

        public void Dispose()
        {
            mClient?.Close();
            mListener.Stop();
        }
    }
}
