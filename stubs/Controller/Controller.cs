// Stands in for the lighting controller unit, which is not available on this machine:
// answers the app over TCP on 127.0.0.1 in the app's own packet format (PacketManager, Packet,
// ConnectionUtils, Blowfish), keeps the current scenes and levels, serves configuration files
// from a folder and announces itself by UDP beacon.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using evbeRo.Comms;
using evbeRo.Util;

namespace ControllerStub
{
    public class Controller
    {
        internal const string BlowfishKey = "BLOWFISH_KEY_PLACEHOLDER";
        private const uint ServerHello = 0x100000;
        private const uint ClientHello = 0x100001;
        private const uint ServerCommand = 0x100002;
        private const uint Noop = 0x100005;
        private const uint Notification = 0x600001;
        private const uint CanCommand = 0x1000001;
        private const uint ConfigListRequest = 0xFFF10001;
        private const uint ConfigListResponse = 0xFFF10002;
        private const uint ConfigRequest = 0xFFF10003;
        private const uint ConfigResponse = 0xFFF10004;
        private const uint CurrentSceneResponse = 0xFFF10005;
        private const uint CurrentSceneRequest = 0xFFF10006;
        private const uint LevelReport = 0xFFF10007;
        private const uint TargetLevelRequest = 0xFFF10008;
        private const uint RunSequence = 0xFFF10009;
        private const uint SelectScene = 0xFFF1000A;
        private const uint SetLevel = 0xFFF1000B;
        private const uint SaveLevels = 0xFFF1000C;
        private const uint MonitorArea = 0xFFF1000D;

        private class Session
        {
            public TcpClient Client;
            public NetworkStream Stream;
            public bool HelloOk;
            public uint? MonitoredArea;
            public List<byte[]> Outgoing = new List<byte[]>();
        }

        private readonly object mLock = new object();
        private readonly List<string> mLog = new List<string>();
        private readonly string mFolder;
        private readonly string mPassword;
        private readonly Dictionary<string, string> mConfigPasswords;
        private readonly int mBeaconPort;
        private int mPort;
        private TcpListener mListener;
        private Thread mAcceptThread;
        private Timer mBeaconTimer;
        private UdpClient mUdp;
        private volatile bool mRunning;
        private Session mSession;
        private SortedDictionary<uint, SiteArea> mAreas = new SortedDictionary<uint, SiteArea>();
        private string mLoadedConfig;
        private int mNoopCount;

        /// <param name="tcpPort">Port on 127.0.0.1; 0 picks a free one (see Port after Start).</param>
        /// <param name="configPasswords">File name (with or without ".xml") → password that file requires.</param>
        /// <param name="beaconPort">UDP port on 127.0.0.1 the beacon goes to; 0 sends no beacon.</param>
        public Controller(int tcpPort, string configFolder, string password = "", string name = "Controller",
            IDictionary<string, string> configPasswords = null, int beaconPort = 9910)
        {
            mPort = tcpPort;
            mFolder = configFolder;
            mPassword = password ?? "";
            Name = name ?? "";
            mConfigPasswords = new Dictionary<string, string>(configPasswords ?? new Dictionary<string, string>());
            mBeaconPort = beaconPort;
        }

        public bool EchoToConsole { get; set; } = true;
        public string Name { get; }
        public int Port { get { return mPort; } }
        public IReadOnlyList<string> Log { get { lock (mLog) { return mLog.ToArray(); } } }
        public int NoopCount { get { lock (mLock) { return mNoopCount; } } }
        public bool ClientConnected { get { lock (mLock) { return mSession != null; } } }

        public byte GetLevel(uint area, uint channel)
        {
            lock (mLock) { return mAreas.TryGetValue(area, out SiteArea a) ? a.GetLevel(channel) : (byte)0; }
        }

        /// <summary>
        /// Selects a scene as the controller's own panels would (not asked by the app) and reports it
        /// to the connected app with the same notification and level reports as a select-scene packet.
        /// </summary>
        public void PanelSelectScene(uint area, uint scene)
        {
            Session s;
            lock (mLock)
            {
                s = mSession;
                SiteArea a = SiteArea.Get(mAreas, area);
                List<uint> changed = a.SelectScene(scene);
                int reports = 0;
                if (s != null && s.HelloOk)
                {
                    SendNotification(s, 995, new[] { (byte)(area >> 8), (byte)area, (byte)1, (byte)scene });
                    reports = SendLevelReports(s, a, changed);
                }
                WriteLog("panel selects scene area=" + area + " scene=" + scene + Reports(reports));
            }
            if (s != null)
            {
                try
                {
                    Flush(s);
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>Waits until a logged line contains text; true when one does.</summary>
        public bool WaitForLog(string text, int timeoutMs)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!Log.Any(l => l.Contains(text)))
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        public void Start()
        {
            if (!Directory.Exists(mFolder))
            {
                throw new DirectoryNotFoundException("Configuration folder not found: " + mFolder);
            }
            mListener = new TcpListener(IPAddress.Loopback, mPort);
            mListener.Start();
            mPort = ((IPEndPoint)mListener.LocalEndpoint).Port;
            mRunning = true;
            mAcceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "Controller accept" };
            mAcceptThread.Start();
            WriteLog("listening on 127.0.0.1:" + mPort + ", configurations in " + Path.GetFullPath(mFolder));
            if (mBeaconPort > 0)
            {
                mUdp = new UdpClient();
                mBeaconTimer = new Timer(_ => SendBeacon(), null, 0, 2000);
                WriteLog("beacon \"" + Name + "\" to 127.0.0.1:" + mBeaconPort + " every 2 s");
            }
        }

        public void Stop()
        {
            mRunning = false;
            mBeaconTimer?.Dispose();
            mUdp?.Dispose();
            mListener?.Stop();
            Session session;
            lock (mLock) { session = mSession; }
            session?.Client.Close();
            mAcceptThread?.Join(2000);
            WriteLog("stopped");
        }

        private void AcceptLoop()
        {
            while (mRunning)
            {
                TcpClient client;
                try
                {
                    client = mListener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    break;
                }
                Session old;
                Session session = new Session { Client = client, Stream = client.GetStream() };
                lock (mLock)
                {
                    old = mSession;
                    mSession = session;
                }
                if (old != null)
                {
                    WriteLog("new client replaces the connected one");
                    old.Client.Close();
                }
                new Thread(() => Serve(session)) { IsBackground = true, Name = "Controller client" }.Start();
            }
        }

        private void Serve(Session s)
        {
            WriteLog("client connected from " + s.Client.Client.RemoteEndPoint);
            PacketManager pm = new PacketManager();
            List<byte> text = new List<byte>();
            bool packetMode = false;
            byte[] buffer = new byte[65536];
            try
            {
                s.Stream.Write(Encoding.ASCII.GetBytes(">"));
                while (true)
                {
                    int count = s.Stream.Read(buffer, 0, buffer.Length);
                    if (count <= 0)
                    {
                        break;
                    }
                    byte[] bytes = buffer.Take(count).ToArray();
                    if (!packetMode)
                    {
                        text.AddRange(bytes);
                        int end = Encoding.ASCII.GetString(text.ToArray()).IndexOf("packet\r\n", StringComparison.Ordinal);
                        if (end < 0)
                        {
                            continue;
                        }
                        packetMode = true;
                        bytes = text.Skip(end + 8).ToArray();
                        WriteLog("client asked for packets; sending server hello");
                        lock (mLock)
                        {
                            Send(s, ServerHello, Wire.Int(1));
                        }
                        Flush(s);
                    }
                    pm.AddFromStream(bytes);
                    while (true)
                    {
                        bool ok = pm.GetNextPacket(out Packet p);
                        if (p == null)
                        {
                            break;
                        }
                        lock (mLock)
                        {
                            if (ok)
                            {
                                Handle(s, p);
                            }
                            else
                            {
                                WriteLog(string.Format("packet 0x{0:X} with a bad checksum, dropped", p.ID));
                            }
                        }
                        Flush(s);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
            {
            }
            lock (mLock)
            {
                if (mSession == s)
                {
                    mSession = null;
                }
            }
            s.Client.Close();
            WriteLog("client disconnected");
        }

        private void Handle(Session s, Packet p)
        {
            byte[] d = p.Data ?? new byte[0];
            if (p.ID == Noop)
            {
                mNoopCount++;
                WriteLog("noop");
                return;
            }
            if (p.ID == ClientHello)
            {
                HandleHello(s, d);
                return;
            }
            if (!s.HelloOk)
            {
                WriteLog(string.Format("packet 0x{0:X} ignored: no accepted client hello", p.ID));
                return;
            }
            int needed = MinimumLength(p.ID);
            if (d.Length < needed)
            {
                WriteLog(string.Format("packet 0x{0:X} ignored: {1} data bytes, {2} needed", p.ID, d.Length, needed));
                return;
            }
            switch (p.ID)
            {
                case ConfigListRequest:
                    HandleConfigList(s);
                    break;
                case ConfigRequest:
                    HandleConfigRequest(s, d);
                    break;
                case CurrentSceneRequest:
                    {
                        uint area = Get32(d, 4);
                        uint scene = mAreas.TryGetValue(area, out SiteArea a) ? a.CurrentScene : 0;
                        Send(s, CurrentSceneResponse, Wire.Join(Wire.Int(12), Wire.Int(area), Wire.Int(scene)));
                        WriteLog("current scene request area=" + area + " -> scene=" + scene);
                    }
                    break;
                case TargetLevelRequest:
                case LevelReport:
                    {
                        uint area = Get32(d, 4);
                        uint channel = Get32(d, 8);
                        byte level = mAreas.TryGetValue(area, out SiteArea a) ? a.GetLevel(channel) : (byte)0;
                        Send(s, LevelReport, Wire.Join(Wire.Int(13), Wire.Int(area), Wire.Int(channel), new[] { level }));
                        WriteLog((p.ID == LevelReport ? "level" : "target level") + " request area=" + area + " channel=" + channel + " -> level=" + level);
                    }
                    break;
                case SelectScene:
                    {
                        uint area = Get32(d, 4);
                        uint scene = Get32(d, 8);
                        SiteArea a = SiteArea.Get(mAreas, area);
                        List<uint> changed = a.SelectScene(scene);
                        SendNotification(s, 995, new[] { (byte)(area >> 8), (byte)area, (byte)1, (byte)scene });
                        int reports = SendLevelReports(s, a, changed);
                        WriteLog("select scene area=" + area + " scene=" + scene + " fade=" + d[12] + Reports(reports));
                    }
                    break;
                case SetLevel:
                    {
                        uint area = Get32(d, 4);
                        uint channel = Get32(d, 8);
                        SiteArea a = SiteArea.Get(mAreas, area);
                        a.SetLevel(channel, d[12]);
                        int reports = SendLevelReports(s, a, new List<uint> { channel });
                        WriteLog("set level area=" + area + " channel=" + channel + " level=" + d[12] + Reports(reports));
                    }
                    break;
                case SaveLevels:
                    {
                        uint area = Get32(d, 4);
                        SiteArea a = SiteArea.Get(mAreas, area);
                        a.SaveLevels();
                        WriteLog("save levels area=" + area + " scene=" + a.CurrentScene + " levels=" + LevelText(a));
                    }
                    break;
                case MonitorArea:
                    if (Get32(d, 4) != 0 && d.Length >= 12)
                    {
                        s.MonitoredArea = Get32(d, 8);
                        WriteLog("monitor area=" + s.MonitoredArea);
                    }
                    else
                    {
                        s.MonitoredArea = null;
                        WriteLog("monitor off");
                    }
                    break;
                case RunSequence:
                    WriteLog("run sequence number=" + Get32(d, 4) + " segment=" + d[8] + " node=" + d[9] + " step=" + Get16(d, 10));
                    break;
                case CanCommand:
                    HandleCan(s, d);
                    break;
                default:
                    WriteLog(string.Format("unknown packet 0x{0:X} length={1}", p.ID, d.Length));
                    break;
            }
        }

        private static int MinimumLength(uint id)
        {
            switch (id)
            {
                case ConfigRequest: return 12;
                case CurrentSceneRequest: case SaveLevels: case MonitorArea: return 8;
                case TargetLevelRequest: case LevelReport: case RunSequence: return 12;
                case SelectScene: case SetLevel: return 13;
                case CanCommand: return 9;
                default: return 0;
            }
        }

        private void HandleHello(Session s, byte[] d)
        {
            if (d.Length < 18)
            {
                WriteLog("client hello too short (" + d.Length + " bytes)");
                return;
            }
            int length = Math.Min(Get16(d, 16), d.Length - 18);
            byte[] encrypted = new byte[length];
            Array.Copy(d, 18, encrypted, 0, length);
            new Blowfish(BlowfishKey).DecryptDataInPlace(encrypted);
            string password = Encoding.UTF8.GetString(encrypted);
            if (password == mPassword)
            {
                s.HelloOk = true;
                WriteLog("client hello password=\"" + password + "\" accepted");
            }
            else
            {
                Send(s, ServerCommand, Wire.Int(4));
                WriteLog("client hello password=\"" + password + "\" incorrect; sent server command 4 (incorrect password)");
            }
        }

        private List<string> ListConfigs()
        {
            return Directory.GetFiles(mFolder, "*.xml").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal).ToList();
        }

        private string RequiredPassword(string file)
        {
            string name = Path.GetFileName(file);
            if (mConfigPasswords.TryGetValue(name, out string password) ||
                mConfigPasswords.TryGetValue(Path.GetFileNameWithoutExtension(name), out password))
            {
                return password;
            }
            return null;
        }

        private void HandleConfigList(Session s)
        {
            List<string> files = ListConfigs();
            List<byte> names = new List<byte>();
            byte[] structs = new byte[12 + files.Count * 16];
            for (int i = 0; i < files.Count; i++)
            {
                int at = 12 + i * 16;
                Put32(structs, at, (uint)(i + 1));
                Put32(structs, at + 4, (uint)(structs.Length + names.Count));
                Put32(structs, at + 8, RequiredPassword(files[i]) != null ? 1u : 0u);
                Put32(structs, at + 12, (uint)new FileInfo(files[i]).Length);
                names.AddRange(Encoding.UTF8.GetBytes(Path.GetFileName(files[i])));
                names.Add(0);
            }
            byte[] data = Wire.Join(structs, names.ToArray());
            Put32(data, 0, (uint)data.Length);
            Put32(data, 4, (uint)files.Count);
            Put32(data, 8, 16);
            Send(s, ConfigListResponse, data);
            WriteLog("config list request -> " + files.Count + " configs: " + string.Join(", ",
                files.Select((f, i) => (i + 1) + "=" + Path.GetFileName(f) + (RequiredPassword(f) != null ? " (password)" : ""))));
        }

        private void HandleConfigRequest(Session s, byte[] d)
        {
            uint id = Get32(d, 4);
            uint passwordOffset = Get32(d, 8);
            string given = null;
            if (passwordOffset != 0 && passwordOffset <= d.Length)
            {
                byte[] rest = d.Skip((int)passwordOffset).TakeWhile(b => b != 0).ToArray();
                given = Encoding.UTF8.GetString(rest);
            }
            List<string> files = ListConfigs();
            byte status;
            byte[] file = new byte[0];
            string result;
            if (id < 1 || id > files.Count)
            {
                status = 2;
                result = "bad id";
            }
            else
            {
                string required = RequiredPassword(files[(int)id - 1]);
                if (required != null && given != required)
                {
                    status = 1;
                    result = given == null ? "password required" : "password incorrect";
                }
                else
                {
                    status = 0;
                    file = File.ReadAllBytes(files[(int)id - 1]);
                    result = "sent " + Path.GetFileName(files[(int)id - 1]) + " (" + file.Length + " bytes)";
                }
            }
            uint checksum = status == 0 ? PacketManager.ChecksumData(file, 0, file.Length) : 0;
            byte[] data = Wire.Join(Wire.Int(0), new[] { status }, Wire.Int(checksum), Wire.Int((uint)file.Length), file);
            Put32(data, 0, (uint)data.Length);
            Send(s, ConfigResponse, data);
            WriteLog("config request type=" + Get32(d, 0) + " id=" + id + (given != null ? " password=\"" + given + "\"" : "") + " -> status " + status + ", " + result);
            if (status == 0)
            {
                LoadState(Path.GetFileName(files[(int)id - 1]), file);
            }
        }

        private void LoadState(string name, byte[] file)
        {
            if (name == mLoadedConfig)
            {
                WriteLog("state of " + name + " kept (already loaded)");
                return;
            }
            try
            {
                mAreas = SiteArea.Load(new StreamReader(new MemoryStream(file)).ReadToEnd());
                mLoadedConfig = name;
                WriteLog("state loaded from " + name + ": " + string.Join("; ", mAreas.Values.Select(a =>
                    "area " + a.Number + " scene=" + a.CurrentScene + " levels=" + LevelText(a))));
            }
            catch (Exception ex)
            {
                WriteLog("state not loaded, " + name + " does not parse: " + ex.Message);
            }
        }

        private void HandleCan(Session s, byte[] d)
        {
            uint id = Get32(d, 4);
            int dlc = Math.Min(Math.Min((int)d[8], 8), d.Length - 9);
            byte[] can = d.Skip(9).Take(dlc).ToArray();
            uint area = dlc >= 2 ? (uint)(can[0] << 8 | can[1]) : 0;
            if (id == 0x3E9 && dlc >= 3 && can[2] == 3)
            {
                uint scene = mAreas.TryGetValue(area, out SiteArea a) ? a.CurrentScene : 0;
                SendNotification(s, 1001, new[] { can[0], can[1], (byte)1, (byte)scene });
                WriteLog("CAN current scene request area=" + area + " -> scene=" + scene);
            }
            else if (id == 0x3E8 && dlc >= 6 && (can[4] == 2 || can[4] == 3))
            {
                bool raise = can[4] == 2;
                int reports = 0;
                if (mAreas.TryGetValue(area, out SiteArea a))
                {
                    reports = SendLevelReports(s, a, a.RaiseLower(raise, can[5]));
                }
                WriteLog((raise ? "raise" : "lower") + " area=" + area + " offset=" + can[5] +
                    " fade=" + (dlc >= 7 ? can[6] : 0) + Reports(reports));
            }
            else
            {
                WriteLog(string.Format("CAN message id=0x{0:X3} data={1}", id, BitConverter.ToString(can).Replace("-", " ")));
            }
        }

        /// <summary>Notification 0x600001 carrying one CAN message, laid out as ProcessNotification reads it.</summary>
        private void SendNotification(Session s, uint canId, byte[] can)
        {
            byte[] d = new byte[32 + 15];
            Put32(d, 0, 1);
            Put32(d, 4, 8);
            Put32(d, 8, 16);
            Put32(d, 16, 1);
            Put32(d, 20, 2);
            Put32(d, 24, 15);
            Put32(d, 28, 32);
            d[32] = 0;
            d[33] = 15;
            Put32(d, 34, canId);
            d[38] = (byte)can.Length;
            Array.Copy(can, 0, d, 39, can.Length);
            Send(s, Notification, d);
        }

        private int SendLevelReports(Session s, SiteArea a, List<uint> channels)
        {
            if (s.MonitoredArea != a.Number)
            {
                return 0;
            }
            foreach (uint channel in channels)
            {
                Send(s, LevelReport, Wire.Join(Wire.Int(13), Wire.Int(a.Number), Wire.Int(channel), new[] { a.GetLevel(channel) }));
            }
            return channels.Count;
        }

        /// <summary>Frames a packet as ConnectionManager.SendPacket does (encrypted, flag 1) and queues it.</summary>
        private void Send(Session s, uint id, byte[] data)
        {
            s.Outgoing.Add(Wire.Frame(id, data));
        }

        private void Flush(Session s)
        {
            // PanelSelectScene flushes from the caller's thread: one writer at a time per session
            lock (s)
            {
                List<byte[]> packets;
                lock (mLock)
                {
                    packets = s.Outgoing.ToList();
                    s.Outgoing.Clear();
                }
                foreach (byte[] packet in packets)
                {
                    s.Stream.Write(packet);
                }
            }
        }

        /// <summary>Beacon as UDP_Parent.NewEG2Found reads it: port at 4, name offset at 6, passcode offset at 15, length at 19.</summary>
        private void SendBeacon()
        {
            try
            {
                byte[] name = Encoding.UTF8.GetBytes(Name);
                byte[] passcode = Encoding.UTF8.GetBytes(mPassword);
                Blowfish blowfish = new Blowfish(BlowfishKey);
                blowfish.EncryptDataInPlace(passcode);
                blowfish.EncryptDataInPlace(passcode);
                int nameOffset = 21;
                int passcodeOffset = nameOffset + name.Length + 1;
                byte[] beacon = new byte[passcodeOffset + passcode.Length];
                beacon[4] = (byte)(mPort >> 8);
                beacon[5] = (byte)mPort;
                Put32(beacon, 6, (uint)nameOffset);
                Put32(beacon, 15, (uint)passcodeOffset);
                beacon[19] = (byte)(passcode.Length >> 8);
                beacon[20] = (byte)passcode.Length;
                Array.Copy(name, 0, beacon, nameOffset, name.Length);
                Array.Copy(passcode, 0, beacon, passcodeOffset, passcode.Length);
                mUdp.Send(beacon, beacon.Length, new IPEndPoint(IPAddress.Loopback, mBeaconPort));
            }
            catch (Exception)
            {
                // nobody listening, or stopped
            }
        }

        private void WriteLog(string line)
        {
            lock (mLog)
            {
                mLog.Add(line);
            }
            if (EchoToConsole)
            {
                Console.WriteLine(line);
            }
        }

        private static string LevelText(SiteArea a)
        {
            return "[" + string.Join(",", a.Levels.Select(l => l.Key + ":" + l.Value)) + "]";
        }

        private static string Reports(int count)
        {
            return count > 0 ? " (" + count + (count == 1 ? " level report)" : " level reports)") : "";
        }

        private static void Put32(byte[] buffer, int offset, uint value)
        {
            Array.Copy(Wire.Int(value), 0, buffer, offset, 4);
        }

        private static uint Get32(byte[] buffer, int offset)
        {
            return PacketManager.NetworkToHostOrderUInt32(buffer, offset);
        }

        private static int Get16(byte[] buffer, int offset)
        {
            return PacketManager.NetworkToHostOrderUInt16(buffer, offset);
        }
    }

    /// <summary>The packet framing both ends share: ID, length, flags, checksum, data (big-endian).</summary>
    public static class Wire
    {
        public static byte[] Int(uint value)
        {
            return ConnectionUtils.ToNetworkOrder(BitConverter.GetBytes(value));
        }

        public static byte[] Join(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        public static byte[] Frame(uint id, byte[] data, bool encrypted = true)
        {
            byte[] body = (byte[])data.Clone();
            if (encrypted)
            {
                new Blowfish(Controller.BlowfishKey).EncryptDataInPlace(body);
            }
            return Join(Int(id), Int((uint)data.Length), Int(encrypted ? 1u : 0u), Int(ConnectionUtils.ChecksumData(data, 0, data.Length)), body);
        }
    }
}
