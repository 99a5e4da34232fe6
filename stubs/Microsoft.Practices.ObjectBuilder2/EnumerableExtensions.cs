// Stand-in for the ForEach and JoinStrings extensions of Microsoft.Practices.ObjectBuilder2 (Unity 2's builder library, not served
// by any registry); Unity 5 no longer has it. Compiled into the library.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.ObjectBuilder2
{
    public static class EnumerableExtensions
    {
        public static void ForEach<TItem>(this IEnumerable<TItem> sequence, Action<TItem> action)
        {
            foreach (TItem item in sequence)
            {
                action(item);
            }
        }

        public static string JoinStrings<TItem>(this IEnumerable<TItem> sequence, string separator)
        {
            return string.Join(separator, sequence);
        }
    }
}
