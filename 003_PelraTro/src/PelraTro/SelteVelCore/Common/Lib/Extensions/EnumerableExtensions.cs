using System;
using System.Collections.Generic;
using System.Linq;

namespace PelraTro.SelteVelCore.Common.Lib.Extensions
{
    public static class EnumerableExtensions
    {
        public static bool Empty<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }

        public static HashSet<TKey> ToHashSet<T, TKey>(this IEnumerable<T> source, Func<T, TKey> selector)
        {
            return new HashSet<TKey>(source.Select(selector));
        }
    }
}
