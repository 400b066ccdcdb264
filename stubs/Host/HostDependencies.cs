/*
 * Stand-ins for the phone's Android-only dependency classes (SharedPreferences, the click sound
 * and vibrator, the photo album), which cannot run here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using evbeRo.Interface;

namespace evbeRo.Host
{
    /// <summary>
    /// Stands in for SharedPreferences: the values are kept in a JSON file, so they survive a
    /// restart.
    /// </summary>
    public class FileUserPreferences : IUserPreferences
    {
        private class Store
        {
            public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();
            public Dictionary<string, List<string>> Sets { get; set; } = new Dictionary<string, List<string>>();
        }

        private readonly string mPath;

        public FileUserPreferences(string path)
        {
            mPath = path;
        }

        private Store Load()
        {
            return File.Exists(mPath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(mPath)) : new Store();
        }

        private void Change(Action<Store> change)
        {
            Store store = Load();
            change(store);
            File.WriteAllText(mPath, JsonSerializer.Serialize(store));
        }

        private string Get(string key)
        {
            string value;
            return Load().Values.TryGetValue(key, out value) ? value : null;
        }

        public void RegisterDefaultsForIOS()
        {
        }

        public void SetString(string key, string value)
        {
            Change(s => s.Values[key] = value);
        }

        public string GetString(string key, string defaultValue)
        {
            return Load().Values.ContainsKey(key) ? Get(key) : defaultValue;
        }

        public void SetStringSet(string key, ICollection<string> values)
        {
            Change(s => s.Sets[key] = values.Distinct().ToList());
        }

        public ICollection<string> GetStringSet(string key, ICollection<string> defaultValues)
        {
            List<string> values;
            return Load().Sets.TryGetValue(key, out values) ? values : defaultValues;
        }

        public void SetBool(string key, bool value)
        {
            SetString(key, value.ToString());
        }

        public bool GetBool(string key, bool defaultValue)
        {
            string value = Get(key);
            return value == null ? defaultValue : bool.Parse(value);
        }

        public void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }

        public int GetInt(string key, int defaultValue)
        {
            string value = Get(key);
            return value == null ? defaultValue : int.Parse(value);
        }
    }

    /// <summary>
    /// Stands in for the click sound and the vibrator: each click is printed.
    /// </summary>
    public class PrintedSound : ISound
    {
        public void PlaySound(int sound, bool vibrate, long vib_time)
        {
            Console.WriteLine("(click: sound " + sound + ", vibrate " + vibrate + ", intensity " + vib_time + ")");
        }

        public bool HapticsSupported()
        {
            return true;
        }
    }

    /// <summary>
    /// Stands in for the photo album: the picker hands back the image path given when the host
    /// starts, and a path is opened as a file.
    /// </summary>
    public class FileAccessAlbum : IAccessAlbum
    {
        private readonly string mImagePath;

        public FileAccessAlbum(string imagePath)
        {
            mImagePath = imagePath;
        }

        public Task<Stream> GetImageStreamAsync()
        {
            return Task.FromResult(ImageStreamFromURIString(mImagePath));
        }

        public Task<string> GetImageURIAsync()
        {
            return Task.FromResult(mImagePath);
        }

        public Stream ImageStreamFromURIString(string uriString)
        {
            return File.Exists(uriString) ? File.OpenRead(uriString) : null;
        }
    }
}
