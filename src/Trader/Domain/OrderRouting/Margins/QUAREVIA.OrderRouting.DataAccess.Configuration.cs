/*
 * Adds queue-style helpers to LinkedList: Enqueue appends at the tail, and Dequeue removes and
 * returns the head, throwing when the list is empty.
 */
using System.Collections.Generic;

namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
    internal static class LinkedListExtension
    {
        internal static void Enqueue<T>(this LinkedList<T> linkedList, T element)
        {
            linkedList.AddLast(element);
        }

        internal static T Dequeue<T>(this LinkedList<T> linkedList)
        {
            var value = linkedList.First;
            linkedList.RemoveFirst();
            return value.Value;
        }
    }
}
