/*
 * Small sequence helpers: run an action over items, test a struct for its default value, and drop
 * null items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SignalStudio.Controls
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {
            // ToList takes a snapshot first, so the action may change the source collection
            // without breaking the loop.
            foreach (T item in collection.ToList())
            {
                action(item);
            }
        }

        public static void ForFirst<T>(this IEnumerable<T> collection, Action<T> action)
        {
            foreach (T item in collection)
            {
                action(item);
                // Stops after the first item; an empty sequence runs nothing.
                break;
            }
        }

        public static bool IsDefault<T>(this T value) where T : struct
        {
            return value.Equals(default(T));
        }

        public static IEnumerable<T> WhereNonNull<T>(this IEnumerable<T> collection)
        {
            return collection.Where(item => (object)item != null);
        }
    }
}
