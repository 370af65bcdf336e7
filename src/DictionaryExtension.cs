/*
 * Looks up a key and returns a caller-chosen fallback instead of throwing when the key is absent,
 * or the type's default if no fallback is given.
 */
using System.Collections.Generic;

namespace MelveDex.Plugin.Dalmero.iSMP.Droid
{
    static class DictionaryExtension
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> input, TKey key, TValue ifNotFound = default(TValue))
        {
            TValue value;

            if (input.TryGetValue(key, out value))
                return value;

            return ifNotFound;
        }
    }
}
