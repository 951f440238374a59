using System;
using Xamarin.Essentials;

namespace belvaLio
{
    /*
     * This class is responsible saving data indefinetely in the device persistent memory
     * This is the place to see what values can be retrieved using certain keys
     */
    public static class PersistentStorage
    {
        public static bool Save(string key, string value)
        {
            try
            {
                // Any failure while storing is reported as false instead of being thrown.
                Preferences.Set(key, value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string Load(string key)
        {
            // A missing key yields an empty string, the same as a saved empty value.
            return Preferences.Get(key, string.Empty);
        }

        public static void Clear()
        {
            // Removes every stored preference, not just one key.
            Preferences.Clear();
        }

        public static void Remove(string key)
        {
            Preferences.Remove(key);
        }

    }
}
