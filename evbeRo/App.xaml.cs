/*
 * Keeps one shared ObservableCollection of EG2 entries ordered as discovered entries (inserted at
 * index 0), then an optional separator entry, then manual entries, with the demo entry appended
 * last. UDP discovery callbacks add new discovered entries or refresh existing ones. A 10-second
 * timer drops discovered entries not refreshed for 60000 ticks and sends "DiscoveredEG2Changed". A
 * 1-second timer pumps the ConnectionManager. OnStart and OnResume reattach the UDP handler and
 * wake the connection manager; OnSleep commits settings, detaches UDP and saves the manual entries
 * and the last site and EG2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using evbeRo.Comms;
using evbeRo.Items;
using evbeRo.Interface;
using evbeRo.Util;

namespace evbeRo
{
    public partial class App : Application
    {
        private ConnectionManager mConnMgr = new ConnectionManager();
        /// <summary>
        /// Stays null until the constructor resolves it; ReapplyUDPSocketEventHandlers returns
        /// early while it is null.
        /// </summary>
        private IUDP mUDP;
        private ObservableCollection<EG2> mEG2Collection = new ObservableCollection<EG2>();
        private ISound mHapticsAndSound = DependencyService.Get<ISound>();
        private ISaveAndLoadManualEG2s mSaveEG2s = DependencyService.Get<ISaveAndLoadManualEG2s>();

        public ConnectionManager ConnMgr
        {
            get {return mConnMgr;}
        }
        public AppSettings Config { get; private set; }
        public IUDP UDP
        {
            get{ return mUDP; }
        }
        public ObservableCollection<EG2> EG2Collection
        {
            get { return mEG2Collection; }
        }
        public SiteConfigFile LastSiteConfig { get; set; }
        public EG2 LastEG2 { get; set; }
        public ISound HapticsAndSound { get { return mHapticsAndSound; } }

        public bool IsZenraTo
        {
            // True for any culture name other than exactly "en-US".
            get { return System.Globalization.CultureInfo.CurrentCulture.Name != "en-US"; }
        }

        /// <summary>
        /// Sets every entry's InfoTextVisible from DisplayConfigData, then adds or removes the
        /// single separator entry, which is created as new EG2().
        /// </summary>
        public void UpdateEG2ListsConfigVisible()
        {
            foreach(EG2 eg2 in EG2Collection)
            {
                eg2.InfoTextVisible = Config.DisplayConfigData.ItemIsActive;
            }
            // Deferred query, so each Count() or First() call below re-scans the collection as it
            // is at that moment.
            IEnumerable<EG2> separatorKeys= EG2Collection.Where(d => d.IsManualAddSeperator);
            if(Config.DisplayConfigData.ItemIsActive)
            {
                if(separatorKeys.Count()==0)
                {
                    // Add the separator after the discovered entries
                    int i = 0;
                    // Counts the leading run of discovered entries: with two discovered entries
                    // followed by manual ones, i ends at 2 and the separator goes at index 2; if
                    // every entry is discovered it is appended at the end.
                    foreach(EG2 eg2 in EG2Collection)
                    {
                        if (!eg2.Discovered)
                        {
                            break;
                        }
                        i++;
                    }
                    EG2Collection.Insert(i, new EG2());
                }
            }
            else
            {
                if (separatorKeys.Count() > 0)
                {
                    // At most one separator exists, because one is inserted only when none is
                    // found.
                    EG2Collection.Remove(separatorKeys.First());
                }
            }
        }
        public void ShowDemoConfig()
        {
            IEnumerable<EG2> demoSiteKeys = EG2Collection.Where(d => d.IP == "Demo");
            if (Config.ShowDemoSite.ItemIsActive)
            {
                if (demoSiteKeys.Count() == 0)
                {
                    // The "Demo" IP marks this entry for the lookup above, and port -1 keeps it
                    // out of the manual list saved in OnSleep.
                    EG2Collection.Insert(EG2Collection.Count, new EG2("Demo", "Demo", "", -1, false));
                }
            }
            else
            {
                if (demoSiteKeys.Count() > 0)
                {
                    EG2Collection.Remove(demoSiteKeys.First());
                }
            }
        }
        /// <summary>
        /// Does nothing until Config is set. Spin index 0..3 maps to intensity 30, 60, 90 or 120,
        /// and any other index maps to 30, so the initial 50 is always overwritten. The first
        /// argument is 0 when audio is on and -1 when it is off.
        /// </summary>
        public void PlayClickSound()
        {
            if(Config != null)
            {
                if(Config.AudioFeedback.ItemIsActive || Config.HapticFeedback.ItemIsActive)
                {
                    int hapticIntensity = 50;
                    switch (Config.HapticInstensity.CurrentSpinItem)
                    {
                        case 0: hapticIntensity = 30; break;
                        case 1: hapticIntensity = 60; break;
                        case 2: hapticIntensity = 90; break;
                        case 3: hapticIntensity = 120; break;
                        default: hapticIntensity = 30; break;
                    }
                    mHapticsAndSound.PlaySound(Config.AudioFeedback.ItemIsActive ? 0 : -1, Config.HapticFeedback.ItemIsActive, hapticIntensity);

                }
            }
        }

        public App()
        {
            InitializeComponent();

            // Config must exist before the separator check, so an active DisplayConfigData puts
            // the separator first in the still-empty list.
            Config = new AppSettings();
            if(Config.DisplayConfigData.ItemIsActive)
            {
                EG2Collection.Insert(EG2Collection.Count, new EG2());
            }

            NavigationPage p = new NavigationPage(new MainPage());
            p.BackgroundColor = Color.FromRgb(120, 120, 120);
            p.BackgroundImage = "background.png";
            p.BarBackgroundColor = Color.FromRgb(120, 120, 120);
            p.BarTextColor = Color.White;
            MainPage = p;

            // Only resolved here; the socket is connected later by
            // ReapplyUDPSocketEventHandlers(false) from OnStart.
            mUDP = DependencyService.Get<IUDP>();

            // Start by setting the timer to check for expirys every 10 seconds
            Device.StartTimer(new TimeSpan(0, 0, 0, 10), () =>
            {
                // Check for discovered expirys after 60 seconds
                while (true)
                {
                    // Removes one expired entry per pass and re-runs the query, so the collection
                    // is never changed while it is being enumerated. Example: an entry last seen
                    // at tick 1000000 expires once TickCount passes 1060000, and it is removed by
                    // the next 10-second tick after that.
                    IEnumerable<EG2> expiredKeys = EG2Collection.Where(eg2 => eg2.Discovered && !eg2.IsManualAddSeperator && Environment.TickCount - eg2.LastTickCount > 60000);
                    if (expiredKeys.Count() > 0)
                    {
                        EG2Collection.Remove(expiredKeys.ElementAt(0));
                        MessagingCenter.Send(this, "DiscoveredEG2Changed");
                    }
                    else
                    {
                        break;
                    }
                }
                // Returning true keeps the timer repeating.
                return true;
            });

            Device.StartTimer(new TimeSpan(0, 0, 0, 1), () =>
            {
                ConnMgr.PumpTick();
                return true;
            });

            // Either value may be null, since OnSleep stores null when there is no non-demo
            // connection to keep.
            LastSiteConfig = mSaveEG2s.LoadLastConfig();
            LastEG2 = mSaveEG2s.LoadLastEG2();
        }

        /// <summary>
        /// Waits the given milliseconds, then runs the action in the continuation.
        /// </summary>
        async private Task WaitAndExecute( int milisec, Action actionToExecute)
        {
            await Task.Delay(milisec);
            actionToExecute.Invoke();
        }
        /// <summary>
        /// Because this is async void, callers return before the delayed Connect runs, 500 ms
        /// later. Sleep removes the handler before disconnecting; wake adds it before connecting,
        /// so no packet that arrives after connecting is missed.
        /// </summary>
        async public void ReapplyUDPSocketEventHandlers(bool sleep)
        {
            // Check if this was called before the port was opened. In this case we need to set it up once the list is loaded in AppMain.
            if(mUDP == null)
            {
                return;
            }

            // Sleep should Disconnect the socket and remove the event handler
            if (sleep)
            {
                mUDP.OnReceiveNewEG2 -= new ConnectionDelegates.ReceiveNewEG2(MUDP_OnReceiveNewEG2);
                mUDP.Disconnect();
            }
            else
            {
                mUDP.OnReceiveNewEG2 += new ConnectionDelegates.ReceiveNewEG2(MUDP_OnReceiveNewEG2);
                // Wait.
                await WaitAndExecute(500, () => mUDP.Connect());
            }

        }

        /// <summary>
        /// Searches only discovered entries, so a manual entry with the same IP does not stop a
        /// discovered one from being added. New entries go to index 0, which keeps discovered
        /// entries ahead of the separator. A blank name becomes "EG2".
        /// </summary>
        private void MUDP_OnReceiveNewEG2(string ip, string name, string password, int port)
        {
            EG2 eg2 = FindEG2MatchingIPInDiscovered(ip);

            // Not in the list
            if(eg2 == null)
            {
                if(name == "")
                {
                    name = "EG2";
                }
                EG2Collection.Insert(0, new EG2(ip, name, password, port, true));
                MessagingCenter.Send(this, "DiscoveredEG2Changed");
            }
            else
            {
                // It is already in the list. Refresh the timeout
                eg2.LastTickCount = Environment.TickCount;
            }
        }
        public int NumDiscovered()
        {
            return EG2Collection.Where(d => d.Discovered).Count();
        }
        public EG2 FindEG2MatchingIPInDiscovered(string ip)
        {
            return EG2Collection.Where(d => d.IP == ip && d.Discovered == true).FirstOrDefault();
        }
        public EG2 FindEG2MatchingIPInManual(string ip)
        {
            // The separator is also not discovered, so it is excluded explicitly.
            return EG2Collection.Where(d => d.IP == ip && d.Discovered == false && d.IsManualAddSeperator== false).FirstOrDefault();
        }

        protected override void OnStart()
        {
            // Handle when your app starts
            ReapplyUDPSocketEventHandlers(false);

            // Load the saved list
            Device.BeginInvokeOnMainThread (() =>
            {
                // Queued on the main thread and run later, so the HandleSleep and reconnection
                // calls below may run before these entries are added.
                ObservableCollection<EG2> saveEG2Collection = mSaveEG2s.Load();
                if (saveEG2Collection != null) {
                    foreach (object o in saveEG2Collection) {
                        // Only items whose runtime type is exactly EG2 are copied. Each copy is
                        // rebuilt with Discovered false and appended after the separator.
                        if (o.GetType () == typeof (EG2)) {
                            EG2 eg2 = (EG2)o;
                            // Convert back to a base EG2 to prevent it getting mixed with the discovered switches
                            EG2 b = new EG2 (eg2.IP, eg2.DisplayName, eg2.Password, eg2.Port, false);

                            // Add to the master list
                            EG2Collection.Add (b);
                        }
                    }
                }
            });

            // Connect to the new collection
            mConnMgr.HandleSleep(false);
            // Called once the connection manager has been woken by the line above.
            mConnMgr.AttemptReconnectionIfUnexpectedShutdown();
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            Config.Commit();

            // Must run before the socket is released so that the discovery handler is detached
            // first.
            ReapplyUDPSocketEventHandlers(true);
            mConnMgr.HandleSleep(true);

            ObservableCollection<EG2> manualList = new ObservableCollection<EG2>();
            foreach (EG2 eg2 in EG2Collection)
            {
                // Find all the manually added switches
                if (!eg2.Discovered && !eg2.IsManualAddSeperator && eg2.Port != -1)
                {
                    manualList.Add(eg2);
                }
            }
            mSaveEG2s.Save(manualList);

            // Save connected site and EG2
            if (LastEG2 != null && LastSiteConfig != null && !LastSiteConfig.Demo && LastEG2.IP!="Demo")
            {
                // Saved only when both values are set and neither is the demo; otherwise null is
                // stored so that stale values are not restored on the next start.
                mSaveEG2s.SaveLastConfig(LastSiteConfig);
                mSaveEG2s.SaveLastEG2(LastEG2);
            }
            else
            {
                mSaveEG2s.SaveLastConfig(null);
                mSaveEG2s.SaveLastEG2(null);
            }
        }

        /// <summary>
        /// Same wake sequence as OnStart without reloading the saved list, because the collection
        /// is still in memory.
        /// </summary>
        protected override void OnResume()
        {
            // Handle when your app resumes
            ReapplyUDPSocketEventHandlers(false);
            mConnMgr.HandleSleep(false);
            mConnMgr.AttemptReconnectionIfUnexpectedShutdown();
        }
    }
}
