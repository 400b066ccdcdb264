/*
 * Checks the configuration parser, fade text and site passwords against a running app started by
 * Phone.Start, which gives each test a fresh data folder with page transitions off. Parsing goes
 * through host.Invoke, and a failed parse comes back as null so bad XML can be asserted directly.
 * The password test stores values in one app, starts a second app on the same folder, and reads
 * them back.
 */
using System.IO;
using System.Linq;
using evbeRo.Items;
using Xunit;

namespace evbeRo.Tests
{
    /// <summary>
    /// The rules the jobs rest on: the configuration parser, fade text and passwords.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Wraps the XML in a UTF-8 stream, runs ProcessConfigData inside host.Invoke and returns
        /// the config only when the parser reports success, otherwise null.
        /// </summary>
        private static EG2Config Parse(Host.Host host, string xml)
        {
            return host.Invoke(() =>
            {
                EG2Config config;
                bool ok = new XMLParser().ProcessConfigData(new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml))), out config);
                return ok ? config : null;
            });
        }

        [Fact]
        public void TheParserReadsTheDemoSite()
        {
            var host = Phone.Start();
            // Reads the demo site from the embedded resource "evbeRo.demo_site.xml", the same text
            // Site.Demo serves.
            string demo = new StreamReader(typeof(App).Assembly.GetManifestResourceStream("evbeRo.demo_site.xml")).ReadToEnd();
            EG2Config config = Parse(host, demo);

            Assert.Equal(5, config.RaiseLowerOffset);
            Assert.Equal(new[] { DisplayItemType.Section, DisplayItemType.Area, DisplayItemType.Area, DisplayItemType.Area, DisplayItemType.Button }, config.Items.Select(i => i.DisplayType));
            VirtualArea lobby = config.FindArea(1);
            // The null is cast so the expected tuple has the same string element types as the
            // actual one.
            Assert.Equal(("Installer", "Manager", (string)null), (lobby.EditPassword, lobby.SavePassword, lobby.AccessPassword));
            Assert.True(config.PasswordManager.MatchPassword("Manager", "3333"));
            Assert.Equal(1, lobby.CurrentScene.Number);
            Assert.Equal(200, lobby.FindScene(1).GetLevel(2));
            Assert.Equal(new[] { true, true, false }, lobby.Channels.Cast<VirtualChannel>().Select(c => c.Dimmable));

            DisplayButton[] buttons = lobby.DisplayItems.OfType<DisplayButton>().ToArray();
            Assert.True(buttons[0].CanSave && buttons[0].CanRaiseLower);
            Sequence sequence = buttons[3].Action1.Sequence;
            Assert.Equal((4, 1, 0, 1), (sequence.Number, sequence.Step, sequence.Segment, sequence.Node));
            CANMessage message = buttons[4].Action1.Message;
            Assert.Equal((0x3E7, 3, "Manager"), (message.ID, message.DLC, buttons[4].ActivatePassword));
            Assert.Equal(new byte[] { 0, 1, 5 }, message.Data.Take(3));
            // Assert.Same checks by reference that the top-level button's scene resolves to the
            // very VirtualArea returned by FindArea(1).
            Assert.Same(lobby, ((DisplayButton)config.Items[4]).Scene.Area);
        }

        [Fact]
        public void ActionsOutsideAButtonMakeTheirOwnButtonsAndBadXmlFails()
        {
            var host = Phone.Start();
            // The top-level Scene refers to Area 7 by number, and the Scene, Sequence and Message
            // inside the area each become a display item; the message's item has an empty name.
            EG2Config config = Parse(host, "<Config><Scene Area=\"7\" Num=\"1\" /><Area Num=\"7\" Name=\"Hall\"><Scene Num=\"2\" Name=\"Low\" /><Sequence Name=\"Run\" Num=\"3\" /><Message ID=\"10\" Byte1=\"FF\" /></Area></Config>");
            VirtualArea hall = config.FindArea(7);
            Assert.Equal(new[] { "Low", "Run", "" }, hall.DisplayItems.Select(i => i.Name));
            Assert.Same(hall, hall.FindScene(2).Area);
            Assert.Same(hall, ((DisplayButton)config.Items[0]).Scene.Area);
            // Byte1="FF" lands in Data[0] as 255, so byte attributes are read as hex and Byte1
            // maps to index 0.
            Assert.Equal(0xFF, ((DisplayButton)hall.DisplayItems[2]).Action1.Message.Data[0]);

            // A non-numeric Num makes ProcessConfigData fail, which Parse turns into null.
            Assert.Null(Parse(host, "<Config><Area Num=\"x\"></Area></Config>"));
        }

        [Fact]
        public void FadeTextFollowsTheFadeScale()
        {
            // The values sit on both sides of each unit change: 49 gives "980 Ms" and 50 gives
            // "1.0 s", 139 gives "9.9 s" and 140 gives "10 s".
            var texts = new[] { 0, 49, 50, 139, 140, 189, 190, 200 }.Select(fade => new DisplayButton { Fade = fade }.FadeString);
            Assert.Equal(new[] { "0 Ms", "980 Ms", "1.0 s", "9.9 s", "10 s", "59 s", "1 mn", "11 mn" }, texts);
        }

        [Fact]
        public void SavedPasswordsUnlockTheirDefinitionsAndSurviveARestart()
        {
            var passwords = new SitePasswords();
            passwords.CreatePassword("Guest").AddPassword("1111");
            // Creating a definition that already exists returns null rather than a second one.
            Assert.Null(passwords.CreatePassword("Guest"));
            Assert.False(passwords.MatchPassword("Guest", "2222"));
            Assert.False(passwords.SavedPasswordInDefinitions("Guest"));
            passwords.SavedPasswordForSite.Add("1111");
            Assert.True(passwords.SavedPasswordInDefinitions("Guest"));

            string dir = Phone.NewDataDir();
            var host = Phone.Start(dir);
            // The lambda returns true only because Invoke needs a value.
            host.Invoke(() =>
            {
                host.App.Config.AddPasswordForSite("3site.xml", "s3cret");
                host.App.Config.AddPasswordForConfig("3site.xml", "1111");
                host.App.Config.AddPasswordForConfig("3site.xml", "2222");
                return true;
            });
            host.Run("sleep");
            // The second Start reuses dir, so the assertions read what the first app stored.
            host = Phone.Start(dir);
            Assert.Equal("s3cret", host.Invoke(() => host.App.Config.GetStoredPasswordForSite("3site.xml")));
            // Contains rather than Equal, since "1111" was also added to the same site.
            Assert.Contains("2222", host.Invoke(() => host.App.Config.PasswordsForSite("3site.xml")));
        }
    }
}
