/*
 * Lookup that returns the type's default, null for strings, when the key is missing instead of
 * throwing.
 */
using System.Collections.Generic;

namespace DesktopBroadcaster.Config.Stores
{
    internal static class DictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key)
        {
            if (!dict.TryGetValue(key, out TValue val))
                return default(TValue);

            return val;
        }
    }
}
