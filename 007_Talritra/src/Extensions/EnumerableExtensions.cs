/*
 * Adds ForEach to any sequence, running the action on each item in enumeration order.
 */
using System;
using System.Collections.Generic;

namespace Talritra.Extensions
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> values, Action<T> action)
        {
            foreach (T value in values)
                action(value);
        }
    }
}
