// Stands in for Xamarin.Essentials' Preferences: the app's key/value settings, kept in memory for the
// life of the process. Only the members the app calls, so Get(key, null) means string.
using System.Collections.Concurrent;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly ConcurrentDictionary<string, object> values = new ConcurrentDictionary<string, object>();

        public static bool ContainsKey(string key) => values.ContainsKey(key);

        public static string Get(string key, string defaultValue) => values.TryGetValue(key, out var value) ? (string)value : defaultValue;

        public static bool Get(string key, bool defaultValue) => values.TryGetValue(key, out var value) ? (bool)value : defaultValue;

        public static void Set(string key, string value) => values[key] = value;

        public static void Set(string key, bool value) => values[key] = value;

        public static void Remove(string key) => values.TryRemove(key, out _);
    }
}
