// Stand-in for Xamarin.Android's Android.Content: contexts, intents, and shared preferences kept
// as one file a name in the stand-in device's data folder (see Phone.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using AndroidStandIn;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public abstract class Context
    {
        public const string VibratorService = "vibrator";

        /// <summary>
        /// Any name other than VibratorService gives null in this stub, while Android returns its
        /// system service for each name it knows.
        /// </summary>
        public object GetSystemService(string name)
        {
            return name == VibratorService ? Phone.Vibrator : null;
        }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return new SharedPreferences(Path.Combine(Phone.DataDir, "shared_prefs", name + ".json"));
        }
    }

    public class Intent
    {
        private readonly Dictionary<string, object> m_extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        /// <summary>
        /// The packageContext is ignored in this stub, which keeps only the activity type; Android
        /// also takes the package from the context.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Type Component { get; }

        public Intent PutExtra(string name, string value)
        {
            m_extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            m_extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            object value;
            return m_extras.TryGetValue(name, out value) ? value as string : null;
        }
    }

    public interface ISharedPreferences
    {
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    internal sealed class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        private static readonly object s_lock = new object();
        private readonly string m_file;
        private readonly Dictionary<string, string> m_changes = new Dictionary<string, string>();

        public SharedPreferences(string file)
        {
            m_file = file;
        }

        private Dictionary<string, string> Read()
        {
            lock (s_lock)
            {
                return File.Exists(m_file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(m_file)) : new Dictionary<string, string>();
            }
        }

        private string Get(string key)
        {
            string value;
            return Read().TryGetValue(key, out value) ? value : null;
        }

        public bool GetBoolean(string key, bool defValue)
        {
            var value = Get(key);
            return value == null ? defValue : bool.Parse(value);
        }

        public int GetInt(string key, int defValue)
        {
            var value = Get(key);
            return value == null ? defValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public string GetString(string key, string defValue)
        {
            return Get(key) ?? defValue;
        }

        public ISharedPreferencesEditor Edit()
        {
            return new SharedPreferences(m_file);
        }

        public ISharedPreferencesEditor PutBoolean(string key, bool value)
        {
            m_changes[key] = value.ToString();
            return this;
        }

        public ISharedPreferencesEditor PutInt(string key, int value)
        {
            m_changes[key] = value.ToString(CultureInfo.InvariantCulture);
            return this;
        }

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            m_changes[key] = value;
            return this;
        }

        /// <summary>
        /// In this stub Commit always returns true, and a failed write throws from
        /// File.WriteAllText; Android's commit returns false when the write fails.
        /// </summary>
        public bool Commit()
        {
            lock (s_lock)
            {
                var values = Read();
                foreach (var change in m_changes)
                {
                    values[change.Key] = change.Value;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(m_file));
                File.WriteAllText(m_file, JsonSerializer.Serialize(values));
            }
            return true;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }
}
