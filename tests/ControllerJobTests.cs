using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using ControllerStub;
using evbeRo.Comms;
using Xunit;

namespace evbeRo.Tests
{
    /// <summary>
    /// The jobs that need a controller, done as the user does them: the real App on the phone
    /// stand-in, the controller stand-in (or a peer the test scripts) on 127.0.0.1.
    /// </summary>
    public class ControllerJobTests
    {
        /// <summary>
        /// The demo configuration as bytes: the file that ConfigPeer sends and whose length it
        /// states.
        /// </summary>
        private static readonly byte[] DemoFile = Encoding.UTF8.GetBytes(Site.Demo);

        private static Host.Host Connect(Site site, params string[] prefs)
        {
            Host.Host host = site.Open("pw", prefs);
            host.Tap("Ctl");
            return host;
        }

        private static Host.Host Dial(RawPeer peer)
        {
            Host.Host host = Phone.Start(Site.DataDir(peer.Port, ""));
            host.Tap("Ctl");
            return host;
        }

        [Fact]
        public void J2_ABeaconAddsTheNamedControllerWithItsPort()
        {
            using var site = new Site(name: "Site A", beaconPort: 9910);
            site.Phone = Phone.Start(Site.DataDir(0, ""));
            // The app lists the site from its beacon alone, by name, with the controller's port.
            site.Phone.Do("show", "Site A  IP: 127.0.0.1 Port: " + site.Ctl.Port);

            // The controller is stopped first, so that no later beacon can renew the entry. The
            // entry's last tick is then set 61 s back, and the entry must be gone within 11 s.
            site.Ctl.Stop();
            site.Phone.Invoke(() => site.Phone.App.FindEG2MatchingIPInDiscovered("127.0.0.1").LastTickCount = Environment.TickCount - 61000);
            Assert.True(site.Phone.WaitFor(() => site.Phone.App.NumDiscovered() == 0, 11000));
        }

        [Fact]
        public void J4_TwoConfigurationsAskWhichOneAndItsPassword()
        {
            using var site = new Site("pässwort", twoConfigs: true, configPasswords: new Dictionary<string, string> { ["b_second"] = "secret" });
            Host.Host host = site.Open("pässwort");
            host.Tap("Ctl");
            host.Tap("b_second");
            // A wrong password for b_second drops the connection. The retry from the controller
            // row asks again, and the right password opens Foyer.
            host.Do("type 1 wrong");
            host.Do("press OK");
            host.Disconnected("Configuration Password Incorrect");
            host.Tap("Ctl");
            host.Tap("b_second");
            host.Do("type 1 secret");
            host.Do("press OK", "Foyer  [A1]");
        }

        [Fact]
        public void J4_BackOnTheConfigurationPasswordLetsTheControllerGo()
        {
            using var site = new Site(configPasswords: new Dictionary<string, string> { ["a_demo"] = "secret" });
            Host.Host host = Connect(site);
            host.Do("show", "Save Password");
            // Going back from the configuration password prompt closes it. Tapping the controller
            // again brings the same prompt, and the right password opens the Lobby.
            host.Do("back");
            host.Gone("Save Password");
            host.Tap("Ctl");
            host.Do("show", "Save Password");
            host.Do("type 1 secret");
            host.Do("press OK", "Lobby  [A1]");
        }

        [Fact]
        public void J4_AWrongControllerPasswordOrADeadAddressIsRefused()
        {
            using var site = new Site();
            // The password bad is refused. Once the controller is stopped, the same row fails to
            // open a connection.
            site.Open("bad").Tap("Ctl");
            site.Phone.Disconnected("Incorrect password");
            site.Ctl.Stop();
            site.Phone.Tap("Ctl");
            site.Phone.Disconnected("Unable to open connection");
        }

        [Fact]
        public void J7_SceneSequenceMessageAndRaiseReachTheController()
        {
            using var site = new Site();
            // Tablet mode is forced off, so the Lobby shows its scenes with the Raise button on
            // the phone page.
            Host.Host host = Connect(site, "ForceTableModeOnPhone", "False");
            host.Tap("Lobby");
            host.Do("show", "[Raise]");
            host.Do("press Raise");
            // The controller must log Raise with offset 5 and fade 10.
            Assert.True(site.Ctl.WaitForLog("raise area=1 offset=5 fade=10", 3000));
            host.Tap("Evening");
            Assert.True(site.Ctl.WaitForLog("select scene area=1 scene=2 fade=100", 3000));
            host.Tap("Welcome Sequence");
            Assert.True(site.Ctl.WaitForLog("run sequence number=4 segment=0 node=1 step=1", 3000));
            // The message button asks for password 3333 before its CAN message goes out.
            host.Tap("Blinds Down");
            host.Do("type 1 3333");
            host.Do("press OK");
            Assert.True(site.Ctl.WaitForLog("CAN message id=0x3E7 data=00 01 05", 3000));
        }

        [Fact]
        public void J8_ALevelChangeAndSaveReachTheControllersScene()
        {
            using var site = new Site();
            Host.Host host = Connect(site, "ForceTableModeOnPhone", "False");
            host.Tap("Lobby");
            host.Tap("Evening");
            host.Do("tool Channels", "== Lobby [A1, S2] ==");
            host.Do("tool Unlock Edit Feature");
            host.Do("type 1 2222");
            host.Do("press OK");
            Assert.True(host.WaitFor(() => !host.Screen().Contains("[Cancel]")));
            host.Do("level 2 100");
            // The new level reaches the controller's area 1 channel 2 live, before Save.
            Assert.True(host.WaitFor(() => site.Ctl.GetLevel(1, 2) == 100));
            host.Do("tool Save");
            host.Do("type 1 3333");
            host.Do("press OK");
            Assert.True(site.Ctl.WaitForLog("save levels area=1 scene=2", 3000));
            // Selecting scene 1 and then scene 2 at the panel reloads scene 2. A level of 100 then
            // shows that Save stored it in the controller's scene, not only in the live channel.
            site.Ctl.PanelSelectScene(1, 1);
            site.Ctl.PanelSelectScene(1, 2);
            Assert.Equal(100, site.Ctl.GetLevel(1, 2));
        }

        [Fact]
        public void J10_ASceneChangeAtTheControllerMovesTheAppsCurrentScene()
        {
            // Corridor also holds the Lobby's Bright, which can raise and lower
            using var site = new Site(demo: Site.Demo.Replace("<Button Name=\"Night\">",
                "<Button Name=\"Lobby Bright\"><Scene Area=\"1\" Num=\"1\" CanRaiseLower=\"true\" /></Button><Button Name=\"Night\">"));
            Host.Host host = Connect(site);
            host.Tap("Lobby");
            host.Do("show", "* Bright");
            // Opening the Lobby makes the app ask the controller for area 1 channel 3's target
            // level.
            Assert.True(site.Ctl.WaitForLog("target level request area=1 channel=3", 3000));
            // A scene chosen at the controller's panel moves the app's current scene and the
            // channel levels it shows.
            site.Ctl.PanelSelectScene(1, 2);
            host.Do("show", "* Evening");
            host.Do("show", "Downlights  level 80");

            host.Tap("Corridor");
            host.Tap("Lobby Bright");
            host.Do("show", "* Lobby Bright  [A1, S1], Fade: 0 Ms  [Lower]  [Raise]");
            // Lobby Bright sits in Corridor but selects area 1 scene 1. A panel change of area 1
            // to scene 2 clears its current mark, and tapping it again makes it current.
            site.Ctl.PanelSelectScene(1, 2);
            host.Gone("* Lobby Bright");
            host.Tap("Lobby Bright");
            host.Do("show", "* Lobby Bright  [A1, S1], Fade: 0 Ms  [Lower]  [Raise]");
        }

        [Fact]
        public void J13_AutomaticReconnectionOpensTheLastConfiguration()
        {
            using var site = new Site(twoConfigs: true);
            // With AutoReconnect on, the second configuration is opened and the app is put to
            // sleep. A new phone on the same data goes straight to Foyer, and the controller logs
            // b_second.xml as sent twice, once per run.
            Host.Host host = Connect(site, "AutoReconnect", "True");
            host.Tap("b_second");
            host.Do("show", "Foyer  [A1]");
            host.Run("sleep");
            site.Phone = Phone.Start(site.Data);
            site.Phone.Do("show", "Foyer  [A1]");
            Assert.Equal(2, site.Ctl.Log.Count(l => l.Contains("sent b_second.xml")));
        }

        [Fact]
        public void NetworkResetLetsGoOfTheConfigurationAndListensAgain()
        {
            using var site = new Site();
            Connect(site, "AutoReconnect", "True").Do("show", "Lobby  [A1]");
            site.Phone.Run("sleep");
            Host.Host host = site.Phone = Phone.Start(site.Data);
            // Settings opens while the app reopens the last configuration, which lands on top of it
            host.Do("tool Settings", "Reset Connection");
            host.Do("show", "Lobby  [A1]");
            host.Do("back", "Reset Connection");
            // Before the reset, the app must hold its UDP link and the controller a client. After
            // the reset, the client goes and the current configuration is null, and UDP must be
            // back within 1.5 s plus up to 2 s.
            Assert.True(host.WaitFor(() => host.App.UDP.IsConnected()) && site.Ctl.ClientConnected);
            host.Do("press Reset Connection");
            Assert.True(host.WaitFor(() => !site.Ctl.ClientConnected));
            Assert.Null(host.Invoke(() => host.App.ConnMgr.CurrentConfig));
            Thread.Sleep(1500);
            Assert.True(host.WaitFor(() => host.App.UDP.IsConnected(), 2000));
        }

        [Fact]
        public void J14_AnIdleLinkSendsNoopsAndASilentControllerTimesOut()
        {
            using (var site = new Site())
            {
                Connect(site).Do("show", "Lobby  [A1]");
                // Over 4.5 s of idling, the controller must count at least two more noops and keep
                // its client.
                int before = site.Ctl.NoopCount;
                Thread.Sleep(4500);
                Assert.True(site.Ctl.NoopCount >= before + 2 && site.Ctl.ClientConnected);
            }
            using var silent = new RawPeer(null);
            // A RawPeer built from null alone must end in Connection Timed Out.
            Dial(silent).Disconnected("Connection Timed Out");
        }

        [Fact]
        public void J14_ALinkLostWhileConnectedIsReopenedOnResume()
        {
            using var site = new Site();
            Host.Host host = Connect(site);
            host.Do("show", "Lobby  [A1]");
            // The link is cut while connected and the controller is started again. Sleep and
            // resume must then reopen the link: the configuration file is sent a second time, and
            // the status reads Connected with no alert shown.
            site.Ctl.Stop();
            Assert.True(host.WaitFor(() => !host.App.ConnMgr.IsSocketConnected()));
            site.Ctl.Start();
            host.Run("sleep");
            host.Run("resume");
            Assert.True(host.WaitFor(() => site.Ctl.Log.Count(l => l.Contains("sent a_demo.xml")) == 2));
            Assert.True(host.WaitFor(() => host.App.ConnMgr.RunningStatus.StartsWith("iRSiteDataManager_Status_Connected\nSocket: Connected")));
            Assert.Empty(host.Alerts);
        }

        [Theory]
        [InlineData(1u, 0u, "Server is shutting down")]
        [InlineData(1u, 1u, "Connection terminated by server")]
        [InlineData(1u, 2u, "Software not supported")]
        [InlineData(1u, 3u, "Unknown user")]
        [InlineData(2u, 0u, "Invalid server type")]
        public void TheHandshakeEndsWithTheServersReason(uint serverType, uint command, string reason)
        {
            // The peer answers the app's 0x100001 packet with 0x100002, holding the command value.
            // With server type 2, the test expects the server-type reason whatever the command.
            using var peer = new RawPeer(serverType, p => p.ID == 0x100001 ? Wire.Frame(0x100002, Wire.Int(command)) : null);
            Host.Host host = Dial(peer);
            host.Disconnected(reason);
            host.Run("sleep");
        }

        /// <summary>
        /// Lists one configuration, ID 7 "site.xml", in structs of structSize bytes, and answers a
        /// request for ID 7 with status and the demo file, its size stated extra bytes too large
        /// (any other ID: status 2); more answers the other packets.
        /// </summary>
        private static RawPeer ConfigPeer(uint structSize, byte status, uint extra, Func<Packet, byte[]> more = null)
        {
            // The struct is written as four 4-byte fields plus stride - 16 zero bytes, so it is at
            // least 16 bytes however small structSize is. With structSize 12, the list states 12
            // while 16 bytes follow.
            uint stride = Math.Max(structSize, 16);
            // The name follows three header ints (12 bytes) and one struct, so it starts at 12 +
            // stride, the value written into the struct; for structSize 24 that is 36. The
            // requested ID is read at byte 4 of the request in network order, and only 7 gets the
            // given status.
            return new RawPeer(1, p =>
                p.ID == 0xFFF10001 ? Wire.Frame(0xFFF10002, Wire.Join(Wire.Int(0), Wire.Int(1), Wire.Int(structSize), Wire.Int(7), Wire.Int(12 + stride), Wire.Int(0),
                    Wire.Int((uint)DemoFile.Length), new byte[stride - 16], Encoding.ASCII.GetBytes("site.xml\0"))) :
                p.ID == 0xFFF10003 ? Wire.Frame(0xFFF10004, Wire.Join(Wire.Int(0), new[] { PacketManager.NetworkToHostOrderUInt32(p.Data, 4) == 7 ? status : (byte)2 },
                    Wire.Int(0), Wire.Int((uint)DemoFile.Length + extra), DemoFile)) :
                more?.Invoke(p));
        }

        [Theory]
        [InlineData(12u, 0, 0u, "Invalid Configuration List")]
        [InlineData(24u, 2, 0u, "Configuration ID Invalid")]
        [InlineData(24u, 9, 0u, "Configuration Status Unknown")]
        [InlineData(24u, 0, 10u, "Invalid Configuration")]
        public void TheConfigurationListAndConfigurationAreReadAsSent(uint structSize, int status, uint extra, string reason)
        {
            // The cases change one thing each: a struct size below 16, status 2 or 9 for ID 7, or
            // a stated size 10 bytes beyond the file sent.
            using var peer = ConfigPeer(structSize, (byte)status, extra);
            Host.Host host = Dial(peer);
            host.Disconnected(reason);
            host.Run("sleep");
        }

        /// <summary>Notification 0x600001 with one CAN message [0, area, cmd, scene], laid out as ProcessNotification reads it.</summary>
        private static byte[] Note(uint canId, byte area, byte cmd, byte scene, uint kind = 8, uint itemType = 2, uint offset = 16)
        {
            // Kind, offset and itemType default to 8, 16 and 2, and the CAN data ends with area,
            // command and scene.
            return Wire.Frame(0x600001, Wire.Join(Wire.Int(1), Wire.Int(kind), Wire.Int(offset), Wire.Int(0), Wire.Int(1), Wire.Int(itemType), Wire.Int(11),
                Wire.Int(32), new byte[] { 0, 11 }, Wire.Int(canId), new byte[] { 4, 0, area, cmd, scene }));
        }

        [Fact]
        public void OnlySceneChangeNotificationsMoveTheCurrentScene()
        {
            // answers the app's current-scene request (CAN 0x3E9) after download
            using var peer = ConfigPeer(24, 0, 0, p => p.ID != 0x1000001 ? null : Wire.Join(
                Note(1001, 1, 1, 2), Note(1001, 1, 1, 0, kind: 7), Note(1001, 1, 1, 0, itemType: 0), Note(1001, 1, 2, 0),
                Note(1000, 1, 1, 0), Note(995, 1, 1, 0, offset: 200), Note(995, 2, 1, 3)));
            Host.Host host = Dial(peer);
            Func<uint, int?> current = area => host.App.ConnMgr.CurrentConfig?.FindArea(area)?.CurrentScene?.Number;
            // Only the first note (CAN 1001, area 1, command 1, scene 2) and the last (CAN 995,
            // area 2, scene 3) should count. The five notes between them aim at area 1 with scene
            // 0 and differ in kind, item type, command, CAN ID or offset. Area 2 reaching 3 is
            // taken as the sign that the earlier notes were handled, and area 1 must still be at
            // 2.
            Assert.True(host.WaitFor(() => current(2) == 3));
            Assert.Equal(2, host.Invoke(() => current(1)));
            host.Run("sleep");
        }
    }
}
