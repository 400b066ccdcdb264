/*
 * Key-value preference contract for strings, string sets, booleans and integers; each getter takes
 * a fallback default, and RegisterDefaultsForIOS is a separate iOS-specific call.
 */
using System.Collections.Generic;

namespace evbeRo.Interface
{
    public interface IUserPreferences
    {
        void SetString(string key, string value);

        string GetString(string key, string defaultValue);

        void SetStringSet(string key, ICollection<string> values);

        ICollection<string> GetStringSet(string key, ICollection<string> defaultValues);

        void SetBool(string key, bool value);

        bool GetBool(string key, bool defaultValue);

        void SetInt(string key, int value);

        int GetInt(string key, int defaultValue);

        void RegisterDefaultsForIOS();
    }
}
