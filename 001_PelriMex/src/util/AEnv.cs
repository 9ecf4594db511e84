/*
 * Stores typed settings in Xamarin.Forms Application.Current.Properties, which the platform
 * persists between launches. Each getter returns its default only when the key is absent, and each
 * setter writes the value and then starts an asynchronous save.
 */
using System;
using Xamarin.Forms;

namespace PelriMex.util
{
    public class AEnv
    {
        private static AEnv c_self = null;

        public AEnv()
        {
            // Every construction replaces the stored instance, but all instances read and write
            // the same Properties dictionary.
            c_self = this;
        }
        public static AEnv Self => c_self ?? new AEnv();

        /// <summary>
        /// Because this is async void, callers such as the setters return before the save
        /// completes.
        /// </summary>
        public async void Save()
        {
            await Application.Current.SavePropertiesAsync();
        }

        public async void Clear()
        {
            // Removes every stored key, including the base URL and device UUID that AApi reads.
            Application.Current.Properties.Clear();
            await Application.Current.SavePropertiesAsync();
        }

        public bool hasKey(string key)
        {
            return Application.Current.Properties.ContainsKey(key);
        }

        public string getString(string key, string def = "")
        {
            if (this.hasKey(key))
                return Application.Current.Properties[key] as string;
            return def;
        }

        public void setString(string key, string value)
        {
            Application.Current.Properties[key] = value;
            this.Save();
        }

        public bool getBoolean(string key, bool def = false)
        {
            if (this.hasKey(key))
                return (bool)Application.Current.Properties[key];
            return def;
        }

        public void setBoolean(string key, bool value)
        {
            Application.Current.Properties[key] = value;
            this.Save();
        }

        public int getInteger(string key, int def = 0)
        {
            if (this.hasKey(key))
                return (int)Application.Current.Properties[key];
            return def;
        }

        public void setInteger(string key, int value)
        {
            Application.Current.Properties[key] = value;
            this.Save();
        }

        public long getDate(string key, long def = 0)
        {
            if (this.hasKey(key))
                return (long)Application.Current.Properties[key];
            return def;
        }

        public void setDate(string key, long value)
        {
            Application.Current.Properties[key] = value;
            this.Save();
        }

    }
}
