/*
 * Adds two IDictionary helpers: a lookup that returns the type's default when the key is missing,
 * and a bulk add that derives each key from its value and skips keys already present.
 */
using System;
using System.Collections.Generic;

namespace FileExtension.sdk.Tools
{
    public static class DictExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> sources, TKey key)
        {
            sources.TryGetValue(key, out var value);
            return value;
        }

        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dict, ICollection<TValue> values, Func<TValue, TKey> OnAdd)
        {
            // A null dictionary or null values is a no-op.
            if (values == null || dict == null) return;

            foreach (var value in values)
            {
                var key = OnAdd(value);

                // The first value wins: if two values both yield key "a", only the earlier one is
                // kept.
                if (!dict.ContainsKey(key))
                {
                    dict.Add(key, value);
                }
            }
        }
    }
}
