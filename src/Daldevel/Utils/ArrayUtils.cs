/*
 * Emptiness checks that count null as empty, plus a shared empty string array.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.Utils
{
    public static class ArrayUtils
    {
        public static readonly string[] Empty = new string[0];

        public static bool IsNullOrEmpty<T>(IEnumerable<T> values)
        {
            // Any stops at the first element, so a lazy sequence is not walked to its end.
            return values == null || !values.Any();
        }
    }

    public static class ExtensionUtils
    {
        public static bool IsEmpty(this IEnumerable values)
        {
            // Only the first MoveNext runs, so at most one element is produced.
            return values == null || !values.GetEnumerator().MoveNext();
        }
    }
}
