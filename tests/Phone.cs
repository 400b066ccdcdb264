using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using evbeRo.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace evbeRo.Tests
{
    /// <summary>
    /// Starts the real App on the phone's stand-in, each test with its own data folder.
    /// </summary>
    public static class Phone
    {
        public static string NewDataDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "evbeRo-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Sets a preference as Page_Settings would have left it, before the app starts.
        /// </summary>
        public static string Preference(this string dataDir, string key, bool value)
        {
            new FileUserPreferences(Path.Combine(dataDir, "preferences.json")).SetBool(key, value);
            return dataDir;
        }

        public static Host.Host Start(string dataDir = null, string imagePath = null)
        {
            var host = new Host.Host(dataDir ?? NewDataDir().Preference("PageTransitions", false), imagePath);
            host.StartApp();
            return host;
        }

        /// <summary>
        /// Waits until the screen no longer shows the text, e.g. a popup sliding out.
        /// </summary>
        public static void Gone(this Host.Host host, string text)
        {
            Assert.True(host.WaitFor(() => !host.Screen().Contains(text)), "screen still shows '" + text + "':\n" + host.Screen());
        }

        /// <summary>
        /// Runs a command and waits until the screen shows the text.
        /// </summary>
        public static string Do(this Host.Host host, string command, string expected = null)
        {
            string said = host.Run(command);
            if (expected != null)
            {
                Assert.True(host.WaitFor(() => host.Screen().Contains(expected)), "screen lacks '" + expected + "':\n" + host.Screen());
            }
            return said;
        }

        /// <summary>
        /// Waits for a list row starting with the text (a leading "* " marks the current one) and taps it.
        /// </summary>
        public static void Tap(this Host.Host host, string text)
        {
            string row = @"(?m)^\s*(\d+)\. (\* )?" + Regex.Escape(text), screen = null;
            Assert.True(host.WaitFor(() => Regex.IsMatch(screen = host.Screen(), row)), "no row '" + text + "':\n" + screen);
            host.Run("tap " + Regex.Match(screen, row).Groups[1].Value);
        }

        /// <summary>Waits for the disconnect alert with the reason.</summary>
        public static void Disconnected(this Host.Host host, string reason, int milliseconds = 8000)
        {
            Assert.True(host.WaitFor(() => host.Alerts.Contains("Warning - Disconnected!: " + reason), milliseconds),
                "no alert '" + reason + "', alerts: " + string.Join(" | ", host.Invoke(() => host.Alerts.ToArray())));
        }
    }
}
