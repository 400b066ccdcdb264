/*
 * Drives the app through typed commands on the host phone to check the jobs that need no
 * controller: the main page list, controllers added by hand, settings, stored passwords and the
 * About page. Tests build a data directory with chosen preferences and start a phone on it. To
 * check what was kept, they put that phone to sleep and start a second phone on the same
 * directory.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace evbeRo.Tests
{
    /// <summary>
    /// Jobs that need no controller: the main page, manual controllers, settings, About.
    /// </summary>
    public class AppJobTests
    {
        [Fact]
        public void MainPageListsDemoAndTheManualAddRowWhenConfigDataIsShown()
        {
            var host = Phone.Start();
            // With no data directory given, the demo site is listed and no Add row is shown. The
            // second start turns on config data and hides the demo, which puts the manual row with
            // its Add button first.
            Assert.True(host.WaitFor(() => host.Screen().Contains("1. Demo")), host.Screen());
            Assert.DoesNotContain("[Add]", host.Screen());

            string dir = Phone.NewDataDir().Preference("DisplayConfigData", true).Preference("ShowDemoSite", false);
            host = Phone.Start(dir);
            Assert.True(host.WaitFor(() => host.Screen().Contains("1. Manual  [Add]")), host.Screen());
            Assert.DoesNotContain("Demo", host.Screen());
        }

        /// <summary>
        /// Fills the three entries of the Manual Entry page. OK is checked to stay disabled until
        /// the port, the third entry, is typed, and the helper then waits for the page to be gone.
        /// </summary>
        private static void AddByHand(Host.Host host, string name, string ip, string port)
        {
            host.Do("press Add", "Manual Entry");
            host.Do("type 1 " + name);
            host.Do("type 2 " + ip);
            Assert.Contains("[OK](disabled)", host.Screen());
            host.Do("type 3 " + port);
            host.Do("press OK");
            host.Gone("Manual Entry");
        }

        [Fact]
        public void ManualControllersAreAddedEditedDeletedAndKeptAcrossRuns()
        {
            string dir = Phone.NewDataDir().Preference("PageTransitions", false).Preference("DisplayConfigData", true);
            var host = Phone.Start(dir);
            AddByHand(host, "Kitchen", "10.1.2.3", "4000");
            Assert.Contains("Kitchen  IP: 10.1.2.3 Port: 4000", host.Screen());
            // Twin uses Kitchen's IP on another port: the app warns and adds no row.
            AddByHand(host, "Twin", "10.1.2.3", "4001");
            Assert.Contains("Warning: This IP address already exists!", host.Alerts);
            Assert.DoesNotContain("Twin", host.Screen());
            AddByHand(host, "Garage", "10.1.2.4", "4002");
            host.Do("action 4 Edit", "Modify Garage");
            // 12345678901 lies above 4294967295, the largest 32-bit unsigned value. After OK,
            // Garage still shows port 4002, so the edit is not taken.
            host.Do("type 3 12345678901");
            host.Do("press OK", "Garage  IP: 10.1.2.4 Port: 4002");
            host.Gone("Modify");
            host.Do("action 3 Edit", "Modify Kitchen");
            host.Do("type 1 Hall");
            host.Do("press OK", "Hall  IP: 10.1.2.3 Port: 4000");
            host.Gone("Modify");
            // Kitchen, now Hall, is row 3 and Garage row 4, while row 2 has no Delete action.
            host.Do("action 4 Delete");
            host.Gone("Garage");
            Assert.Equal("that row has no Delete", host.Run("action 2 Delete"));

            // The first run is put to sleep before a new phone starts on the same directory. Hall
            // must come back as row 3, and the deleted Garage must not come back at all.
            host.Run("sleep");
            host = Phone.Start(dir);
            Assert.True(host.WaitFor(() => host.Screen().Contains("3. Hall  IP: 10.1.2.3 Port: 4000")), host.Screen());
            Assert.DoesNotContain("Garage", host.Screen());
        }

        [Fact]
        public void SettingsAreKeptAcrossRuns()
        {
            string image = Path.Combine(Phone.NewDataDir(), "backdrop.png");
            // A one-byte file stands as the backdrop image passed to the phone.
            File.WriteAllBytes(image, new byte[] { 1 });
            string dir = Phone.NewDataDir().Preference("PageTransitions", false);
            var host = Phone.Start(dir, image);
            host.Do("tool Settings", "Backdrop Aspect");
            // Row 12 is the tablet-mode switch, turned off here and read back from the config
            // after the restart.
            host.Do("toggle 12", "Tablet mode - Suitable for tablets and large phones  [off]");
            host.Do("pick 1 Aspect Fit", "<Aspect Fit>");
            host.Do("pick 2 Semi Transparent", "<Semi Transparent>");
            // Semi Transparent shows up as opacity 0.5 on the backdrop.
            host.Do("press Select...", "(image picked image, opacity 0.5)");
            host.Do("back", "CLS Remote");

            host.Run("sleep");
            host = Phone.Start(dir, image);
            Assert.True(host.WaitFor(() => host.Screen().Contains("(image picked image, opacity 0.5)")), host.Screen());
            Assert.False(host.Invoke(() => host.App.Config.ForceTableModeOnPhone.ItemIsActive));
            host.Do("tool Settings", "Tablet mode - Suitable for tablets and large phones  [off]");
        }

        [Fact]
        public void ClearingSavedPasswordsForgetsThem()
        {
            var host = Phone.Start();
            host.Do("tool Settings", "Password Management");
            // The password is stored straight into the config through Invoke, then button 4 of
            // Password Management clears it.
            host.Invoke(() => { host.App.Config.AddPasswordForSite("1site.xml", "secret"); return true; });
            host.Do("press 4");
            Assert.Null(host.Invoke(() => host.App.Config.GetStoredPasswordForSite("1site.xml")));
        }

        [Fact]
        public void AboutShowsTheLicence()
        {
            var host = Phone.Start();
            host.Do("tool About", "END-USER LICENSE AGREEMENT");
            Assert.Contains("Build 1.2.11.41", host.Screen());
        }
    }
}
