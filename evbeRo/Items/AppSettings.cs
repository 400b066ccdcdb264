/*
 * Loads the app's user settings from the platform preference store when it is constructed, and
 * holds them in memory as settings view models, a backdrop image URI and two password
 * dictionaries. Nothing is written back until Commit is called. Commit saves every setting under
 * the same preference key the constructor reads, and flattens each dictionary into a string set.
 * Add, remove and clear calls on the passwords only change memory until then. Two derived helpers
 * turn the backdrop settings into an ImageSource and an opacity value for the UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using evbeRo.Views;
using Xamarin.Forms;
using evbeRo.Interface;

namespace evbeRo.Items
{
    public class AppSettings
    {
        /// <summary>
        /// Preference key for the site-password string set. The constructor and Commit both use it,
        /// so renaming it loses previously saved entries.
        /// </summary>
        public static string PasswordStoreLocation = "PasswordStore";
        /// <summary>
        /// Preference key for the per-config password list set, read and written the same way as
        /// PasswordStoreLocation.
        /// </summary>
        public static string PasswordKeyLocation = "PasswordKeys";

        public SettingsViewModel DisplayConfigData = new SettingsViewModel("Display Config Data", "Eg: area numbers");
        public SettingsViewModel BackdropImageAspect = new SettingsViewModel("Backdrop Aspect", "Fit image to screen");
        public SettingsViewModel BackdropImageOpacity = new SettingsViewModel("Backdrop Opacity", "Image transparency");
        public SettingsViewModel RotateImage = new SettingsViewModel("Rotate Image", "Rotate image by 90 degrees");
        public SettingsViewModel ShowDemoSite = new SettingsViewModel("Show Demo Config", "Offline demo file");
        public SettingsViewModel AudioFeedback = new SettingsViewModel("Audio Feedback", "Sound on item click");
        public SettingsViewModel HapticFeedback = new SettingsViewModel("Haptic Feedback", "Vibration on item click");
        public SettingsViewModel HapticInstensity = new SettingsViewModel("Haptic Intensity", "Vibration strength");
        public SettingsViewModel PageTransitions = new SettingsViewModel("Page Transitions", "Animated page change");
        public SettingsViewModel SceneEditorEnabled = new SettingsViewModel("Scene Editor Enabled", "Advanced Scene Editor");
        public SettingsViewModel AutoReconnect = new SettingsViewModel("Automatic Reconnection", "Attempt connection on startup to previous config");
        public SettingsViewModel ForceTableModeOnPhone = new SettingsViewModel("Tablet mode", "Suitable for tablets and large phones");

        /// <summary>
        /// Maps a config key to all passwords added for it, joined by tab characters. It is
        /// persisted as "key\npasswords" strings.
        /// </summary>
        private SortedDictionary<string, string> mSavedPasswords = new SortedDictionary<string, string>();
        /// <summary>
        /// Maps a config key to one stored password. It is persisted as "key\tpassword" strings.
        /// </summary>
        private SortedDictionary<string, string> mSavedSitePasswords = new SortedDictionary<string, string>();

        public string BackdropImageURI { get; set; }


        public AppSettings()
        {
            IUserPreferences prefs = DependencyService.Get<IUserPreferences>();
            // Called before any value is read, so every Get call below runs after this
            // registration step.
            prefs.RegisterDefaultsForIOS();

            DisplayConfigData.ItemIsActive = prefs.GetBool("DisplayConfigData", false);
            ShowDemoSite.ItemIsActive = prefs.GetBool("ShowDemoSite", true);
            AudioFeedback.ItemIsActive = prefs.GetBool("AudioFeedback", false);
            RotateImage.ItemIsActive = prefs.GetBool("RotateImage", false);
            HapticFeedback.ItemIsActive = prefs.GetBool("HapticFeedback", false);
            // Spin settings persist the selected index, not the label. The index points into the
            // SpinItems array assigned just below.
            HapticInstensity.CurrentSpinItem = prefs.GetInt("HapticInstensity", 0);
            HapticInstensity.SettingsMode = SettingsViewModel.SETTINGS_MODE.SETTINGS_MODE_SPIN;
            HapticInstensity.SpinItems = new string[]
            {
                "Weak",
                "Medium",
                "Strong",
                "Very strong"
            };
            BackdropImageAspect.CurrentSpinItem = prefs.GetInt("BackdropImageAspect", 0);
            BackdropImageAspect.SettingsMode = SettingsViewModel.SETTINGS_MODE.SETTINGS_MODE_SPIN;
            BackdropImageAspect.SpinItems = new string[]
            {
                "Aspect Fit",
                "Aspect Fill",
                "Fill All"
            };
            // The index chosen here drives BackdropOpacityValue. For example, index 2 ("Semi
            // Transparent") gives 0.5.
            BackdropImageOpacity.CurrentSpinItem = prefs.GetInt("BackdropImageOpacity", 0);
            BackdropImageOpacity.SettingsMode = SettingsViewModel.SETTINGS_MODE.SETTINGS_MODE_SPIN;
            BackdropImageOpacity.SpinItems = new string[]
            {
                "Fully Opaque",
                "Partially Opaque",
                "Semi Transparent",
                "Mostly Transparent"
            };
            // Null means no backdrop has been chosen, and GetTheBackDropImageSource then returns
            // null.
            BackdropImageURI = prefs.GetString("BackdropImageURI", null);
            PageTransitions.ItemIsActive = prefs.GetBool("PageTransitions", true);
            AutoReconnect.ItemIsActive = prefs.GetBool("AutoReconnect", false);
            ForceTableModeOnPhone.ItemIsActive = prefs.GetBool("ForceTableModeOnPhone", true);
            SceneEditorEnabled.ItemIsActive = prefs.GetBool("SceneEditorEnabled", false);

            try
            {
                // Each entry must hold a key, a tab, then the password. An entry with no tab makes
                // split_site[1] throw. A duplicate key makes Add throw. Either way the catch below
                // skips the rest of the set, and entries already added stay loaded.
                ICollection<string> sites_pass = prefs.GetStringSet(PasswordStoreLocation, new List<string>());

                if (sites_pass != null)
                {
                    foreach (String pass_site in sites_pass)
                    {
                        // Only the text up to a second tab is kept as the password. Anything after
                        // it is dropped.
                        string[] split_site = pass_site.Split('\t');
                        this.mSavedSitePasswords.Add(split_site[0], split_site[1]);
                    }
                }
            }
            catch (Exception)
            {
                //Do nothing as no keys are set - we can ignore the error at this point                
            }

            try
            {
                ICollection<string> passwords = prefs.GetStringSet(PasswordKeyLocation, new List<string>());

                if (passwords != null)
                {
                    foreach (String pass_site in passwords)
                    {
                        // The key is separated by a newline here, because the value part itself
                        // holds tab-separated passwords that PasswordsForSite splits later.
                        string[] split_site = pass_site.Split('\n');
                        this.mSavedPasswords.Add(split_site[0], split_site[1]);
                    }
                }
            }
            catch (Exception)
            {
                //Do nothing as no keys are set - we can ignore the error at this point                
            }
        }

        /// <summary>
        /// Returns null, not an empty string, when the key has no stored password.
        /// </summary>
        public String GetStoredPasswordForSite(string configKey)
        {
            String password = "";
            if (this.mSavedSitePasswords.TryGetValue(configKey, out password))
            {
                return password;
            }

            return null;
        }

        /// <summary>
        /// Removes the key first so that Add cannot throw on an existing key. The call therefore
        /// overwrites any previous value.
        /// </summary>
        public void AddPasswordForSite(string configKey, string password)
        {
            this.mSavedSitePasswords.Remove(configKey);
            this.mSavedSitePasswords.Add(configKey, password);
        }

        public void RemovePasswordForSite(string configKey)
        {
            this.mSavedSitePasswords.Remove(configKey);
        }

        /// <summary>
        /// Splits the tab-joined value back into a list. For example, a stored "a\tb" gives
        /// ["a","b"]. An unknown key gives an empty list, never null.
        /// </summary>
        public List<String> PasswordsForSite(string configKey)
        {
            String password = "";
            if (this.mSavedPasswords.TryGetValue(configKey, out password))
            {
                return password.Split('\t').ToList();
            }

            return new List<string>();
        }

        /// <summary>
        /// Appends without checking for duplicates, so adding "a" twice stores "a\ta". Adding "a"
        /// then "b" stores "a\tb". The entry is removed and re-added because SortedDictionary.Add
        /// throws on an existing key.
        /// </summary>
        public void AddPasswordForConfig(string configKey, string password)
        {
            String passString = "";
            if (this.mSavedPasswords.TryGetValue(configKey, out passString))
            {
                passString = passString + "\t" + password;
                mSavedPasswords.Remove(configKey);
                mSavedPasswords.Add(configKey, passString);
            }
            else
            {
                mSavedPasswords.Add(configKey, password);
            }
        }

        /// <summary>
        /// Clears both dictionaries in memory only. The saved sets stay until Commit writes the
        /// now-empty lists.
        /// </summary>
        public void ClearStoredPasswords()
        {
            this.mSavedPasswords.Clear();
            this.mSavedSitePasswords.Clear();
        }

        /// <summary>
        /// Writes every setting under the exact key the constructor reads it from. A key added to
        /// only one of the two places would not round-trip.
        /// </summary>
        public void Commit()
        {
            IUserPreferences prefs = DependencyService.Get<IUserPreferences>();

            prefs.SetBool("DisplayConfigData", DisplayConfigData.ItemIsActive);
            prefs.SetBool("ShowDemoSite", ShowDemoSite.ItemIsActive);
            prefs.SetBool("AudioFeedback", AudioFeedback.ItemIsActive);
            prefs.SetBool("RotateImage", RotateImage.ItemIsActive);
            prefs.SetBool("HapticFeedback", HapticFeedback.ItemIsActive);
            prefs.SetInt("HapticInstensity", HapticInstensity.CurrentSpinItem);
            prefs.SetInt("BackdropImageAspect", BackdropImageAspect.CurrentSpinItem);
            prefs.SetInt("BackdropImageOpacity", BackdropImageOpacity.CurrentSpinItem);
            prefs.SetString("BackdropImageURI", BackdropImageURI);
            prefs.SetBool("PageTransitions", PageTransitions.ItemIsActive);
            prefs.SetBool("AutoReconnect", AutoReconnect.ItemIsActive);
            prefs.SetBool("ForceTableModeOnPhone", ForceTableModeOnPhone.ItemIsActive);
            prefs.SetBool("SceneEditorEnabled", SceneEditorEnabled.ItemIsActive);

            try
            {
                List<String> sites_and_pass = new List<String>();

                // Keys come out in sorted order. The TryGetValue below always succeeds because the
                // key is taken from the same dictionary.
                foreach (string key in this.mSavedSitePasswords.Keys)
                {
                    String passString = key;

                    passString += "\t";
                    String password = "";
                    if (this.mSavedSitePasswords.TryGetValue(key, out password))
                    {
                        passString += password;
                        sites_and_pass.Add(passString);
                    }
                }
                // If an exception occurs before this call, the catch skips it and the previously
                // saved set stays unchanged.
                prefs.SetStringSet(PasswordStoreLocation, sites_and_pass);


            }
            catch (Exception)
            {
                //Do nothing if the passwords could not be encoded
            }

            try
            {
                List<String> key_and_pass = new List<String>();

                foreach (string key in this.mSavedPasswords.Keys)
                {
                    String passString = key;

                    // A newline separates the key from the tab-joined password list, matching the
                    // Split('\n') in the constructor.
                    passString += "\n";
                    String password = "";
                    if (this.mSavedPasswords.TryGetValue(key, out password))
                    {
                        passString += password;
                        key_and_pass.Add(passString);
                    }
                }
                prefs.SetStringSet(PasswordKeyLocation, key_and_pass);
            }
            catch (Exception)
            {
                //Do nothing if the passwords could not be encoded
            }
        }

        /// <summary>
        /// Returns null when no URI is set, when the stream lookup returns null, or when any
        /// exception is thrown. Callers must therefore handle null.
        /// </summary>
        public ImageSource GetTheBackDropImageSource()
        {
            try
            {
                if (BackdropImageURI != null)
                {
                    var ImageStream = DependencyService.Get<IAccessAlbum>().ImageStreamFromURIString(((App)Application.Current).Config.BackdropImageURI);
                    if (ImageStream != null)
                    {
                        return ImageSource.FromStream(() => ImageStream);
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Maps the opacity spin index to the four labels in order: 0→1.0, 1→0.75, 2→0.5, 3→0.25.
        /// Any other index falls back to fully opaque (1.0).
        /// </summary>
        public double BackdropOpacityValue
        {
            get
            {
                switch (BackdropImageOpacity.CurrentSpinItem)
                {
                    case 0:
                        return 1.0;
                    case 1:
                        return 0.75;
                    case 2:
                        return 0.5;
                    case 3:
                        return 0.25;
                    default:
                        return 1.0;
                }
            }
        }
    }
}
