/*
 * Opens the built-in demo site offline and checks the phone and tablet pages against the demo's
 * areas, scenes and channels. Page transitions are off, and each test sets the tablet and
 * scene-editor preferences. OpenDemo starts the phone and taps the demo row. Area reads a
 * VirtualArea of the open configuration through Invoke, so a test can compare the screen with the
 * model's current scene and levels.
 */
using System.Linq;
using evbeRo.Items;
using Xamarin.Forms;
using Xunit;

namespace evbeRo.Tests
{
    /// <summary>
    /// The demo configuration, offline, on the phone and tablet pages.
    /// </summary>
    public class DemoSiteTests
    {
        private static Host.Host OpenDemo(bool tablet, bool sceneEditor = false)
        {
            string dir = Phone.NewDataDir().Preference("PageTransitions", false).Preference("ForceTableModeOnPhone", tablet).Preference("SceneEditorEnabled", sceneEditor);
            var host = Phone.Start(dir);
            host.Do("tap 1", "Ground Floor");
            return host;
        }

        private static VirtualArea Area(Host.Host host, uint number)
        {
            return host.Invoke(() => host.App.ConnMgr.CurrentConfig.FindArea(number));
        }

        [Fact]
        public void DemoOpensTheTabletPageOrThePhonePage()
        {
            // The ForceTableModeOnPhone preference decides which page type the demo opens on.
            Assert.IsType<Page_Area_TabletVersion>(OpenDemo(true).TopPage);
            Assert.IsType<Page_Areas>(OpenDemo(false).TopPage);
        }

        [Fact]
        public void AnAreaAccessPasswordIsCheckedAndRemembered()
        {
            var host = OpenDemo(false);
            // Row 3 on the Areas page asks for a password. The wrong 9999 is refused with a
            // warning, and the app stays on Page_Areas.
            host.Do("tap 3", "Password");
            host.Do("type 1 9999");
            host.Do("press OK");
            Assert.True(host.WaitFor(() => host.Alerts.Contains("Warning: Incorrect Password Entered")));
            Assert.IsType<Page_Areas>(host.TopPage);

            host.Gone("entry 1");
            host.Do("tap 3", "Password");
            host.Do("type 1 1111");
            // The switch on the password page is turned on before OK. After going back to the main
            // page and opening the demo again, the same area shows the unlock image.
            host.Do("switch 1");
            host.Do("press OK", "== Boardroom ==");
            host.Do("back", "== Areas ==");
            host.Gone("entry 1");
            host.Do("back", "1. Demo");
            host.Do("tap 1", "Boardroom  (image unlock.png)");
        }

        [Fact]
        public void AChosenSceneBecomesCurrentAndOnlyItRaisesAndLowers()
        {
            var host = OpenDemo(false);
            host.Do("tap 2", "== Lobby ==");
            Assert.Contains("* Bright  [Lower]  [Raise]", host.Screen());
            // Tapping Evening, scene 2, moves the Lobby's current mark to it. Lower and Raise
            // follow the current scene, and Evening shows neither.
            host.Do("tap 3", "* Evening");
            Assert.Equal(2, host.Invoke(() => Area(host, 1).CurrentScene.Number));
            Assert.DoesNotContain("[Raise]", host.Screen());
            Assert.DoesNotContain("* Bright", host.Screen());
        }

        [Fact]
        public void ChannelLevelsNeedTheEditPasswordAndSaveStoresThem()
        {
            var host = OpenDemo(false);
            host.Do("tap 2", "== Lobby ==");
            host.Do("tool Channels", "Downlights  level 255 (locked)");
            Assert.Equal("that row is locked", host.Run("level 1 100"));
            host.Do("tool Unlock Edit Feature", "Password");
            host.Do("type 1 2222");
            host.Do("press OK", "Downlights  level 255");
            host.Gone("entry 1");
            // The slider moves only the live channel level, so the scene level stays 255. Save
            // with password 3333 later brings the scene level to 100.
            host.Do("level 1 100", "Downlights  level 100");
            // downlights is fetched once and read again after Save, so the same channel object
            // carries both levels.
            VirtualChannel downlights = host.Invoke(() => Area(host, 1).FindChannel(1));
            Assert.Equal(100, host.Invoke(() => downlights.CurrentChannelLevel));
            Assert.Equal(255, host.Invoke(() => downlights.CurrentSceneLevel));

            host.Do("tool Save", "Password");
            host.Do("type 1 3333");
            host.Do("press OK");
            Assert.True(host.WaitFor(() => downlights.CurrentSceneLevel == 100));
        }

        [Fact]
        public void TheTabletPageShowsAreasScenesAndChannelsTogether()
        {
            var host = OpenDemo(true);
            host.Do("tap 2", "Downlights  level 255 (locked)");
            Assert.Contains("* Bright  [Lower]  [Raise]", host.Screen());
            Assert.Contains("[save_locked.png]", host.Screen());
            host.Do("press lock.png", "Password");
            host.Do("type 1 2222");
            host.Do("press OK", "Downlights  level 255");
            host.Gone("entry 1");
            // On the tablet page, areas, scenes and channels share one list, which puts Downlights
            // at row 12.
            host.Do("level 12 40", "Downlights  level 40");
            host.Do("tool save_locked.png", "Password");
            host.Do("type 1 3333");
            host.Do("press OK");
            Assert.True(host.WaitFor(() => Area(host, 1).FindChannel(1).CurrentSceneLevel == 40));
        }

        [Fact]
        public void TheStatusItemShowsTheConnectionState()
        {
            var host = OpenDemo(true);
            host.Do("tool Connection Status");
            // The demo runs with no controller, so the status alert reports the disconnected
            // status and socket.
            Assert.True(host.WaitFor(() => host.Alerts.Any(a => a.StartsWith("Status: iRSiteDataManager_Status_Disconnected\nSocket: Disconnected!"))));
            host.Do("tool Diagnostics", "Socket: Disconnected!");
        }

        [Fact]
        public void TheSceneEditorSetsAndSavesTheChosenScenesLevels()
        {
            var host = OpenDemo(false, true);
            host.Do("tool Scene Editor", "== Power User - Scene Editor ==");
            host.Do("tap 2", "Table");
            // Presentation is scene 3 of area 2, whose Table channel is at 30. In the scene
            // editor, Save stores 90 without any password typed.
            host.Do("tap 5", "* Presentation");
            Assert.Equal(3, host.Invoke(() => Area(host, 2).CurrentScene.Number));
            Assert.Contains("Table  level 30", host.Screen());
            host.Do("level 6 90", "Table  level 90");
            host.Do("press Save");
            Assert.True(host.WaitFor(() => Area(host, 2).FindChannel(1).CurrentSceneLevel == 90));
        }
    }
}
