/*
 * Stores simple key-value settings in a private SharedPreferences file called "MySharedPrefs".
 * Each getter reads the preferences fresh. Each setter takes a new editor, puts one value and
 * commits it synchronously.
 */
using System.Collections.Generic;
using System.Text;
using Android.Content;
using evbeRo.Droid.Dependencies;
using evbeRo.Interface;



namespace evbeRo.Droid.Dependencies
{
    /// <summary>
    /// User preferences.
    /// </summary>
    public class UserPreferences : IUserPreferences
    {
        /// <summary>
        /// Looked up from the application context on every access rather than cached.
        /// </summary>
        private ISharedPreferences SharedPrefs
        {
            get { return global::Android.App.Application.Context.GetSharedPreferences("MySharedPrefs", FileCreationMode.Private); }
        }

        /// <summary>
        /// Each access returns a new editor, so the setters keep it in a local: a value put on one
        /// editor has to be committed on that same editor.
        /// </summary>
        private ISharedPreferencesEditor SharedPrefsEditor
        {
            get { return SharedPrefs.Edit(); }
        }

        /// <summary>
        /// Nothing is needed on Android; the defaults are passed to each getter instead.
        /// </summary>
        public void RegisterDefaultsForIOS()
        {
            // do nothing
        }

        public void SetString(string key, string value)
        {
            ISharedPreferencesEditor editor = SharedPrefsEditor;
            editor.PutString(key, value);
            // The result of Commit is not checked, so a failed write goes unreported.
            editor.Commit();
        }

        /// <summary>
        /// Returns defaultValue when the key has never been set.
        /// </summary>
        public string GetString(string key, string defaultValue)
        {
            ISharedPreferences sharedPrefs = SharedPrefs;
            return sharedPrefs.GetString(key, defaultValue);
        }

        public void SetStringSet(string key, ICollection<string> values)
        {
            ISharedPreferencesEditor editor = SharedPrefsEditor;
            editor.PutStringSet(key, values);
            editor.Commit();
        }

        public ICollection<string> GetStringSet(string key, ICollection<string> defaultValues)
        {
            return SharedPrefs.GetStringSet(key, defaultValues);
        }

        public void SetBool(string key, bool value)
        {
            ISharedPreferencesEditor editor = SharedPrefsEditor;
            editor.PutBoolean(key, value);
            editor.Commit();
        }

        public bool GetBool(string key, bool defaultValue)
        {
            return SharedPrefs.GetBoolean(key, defaultValue);
        }

        public void SetInt(string key, int value)
        {
            ISharedPreferencesEditor editor = SharedPrefsEditor;
            editor.PutInt(key, value);
            editor.Commit();
        }

        public int GetInt(string key, int defaultValue)
        {
            return SharedPrefs.GetInt(key, defaultValue);
        }
    }
}
