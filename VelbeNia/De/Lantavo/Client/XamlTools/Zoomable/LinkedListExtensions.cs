/*
 * Extends LinkedList with searches that continue from a given node: FindNext walks forward and
 * FindPrevious walks backward. Both skip the start node itself and return the first match or null.
 * A null start node falls back to the whole-list Find or FindLast.
 */
using System;
using System.Collections.Generic;

namespace De.Lantavo.Client.XamlTools.Zoomable
{
    public static class LinkedListExtensions
    {
        public static LinkedListNode<T>? FindNext<T>(this LinkedList<T> list, LinkedListNode<T>? node, T value)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }
            // Without a start node the search covers the whole list, returning the first match
            // from the head.
            if (node == null)
            {
                return list.Find(value);
            }
            // A node from another list, or one already removed whose List is null, throws.
            if (!ReferenceEquals(list, node.List))
            {
                throw new ArgumentException("The list does not contain the given node.", nameof(list));
            }
            EqualityComparer<T> tEqcomp = EqualityComparer<T>.Default;
            // Starting at the successor excludes the start node. For a, b, a, c, searching for a
            // from the first node returns the third, and searching from the third returns null.
            node = node.Next;
            while (node != null)
            {
                // A null search value matches only null elements directly, without going through
                // the comparer.
                if (value != null)
                {
                    if (tEqcomp.Equals(node.Value, value))
                    {
                        return node;
                    }
                }
                else
                {
                    if (node.Value == null)
                    {
                        return node;
                    }
                }
                node = node.Next;
            }
            return null;
        }

        public static LinkedListNode<T>? FindPrevious<T>(this LinkedList<T> list, LinkedListNode<T>? node, T value)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }
            if (node == null)
            {
                // Without a start node the last match in the list is returned.
                return list.FindLast(value);
            }
            if (!ReferenceEquals(list, node.List))
            {
                throw new ArgumentException("The list does not contain the given node.", nameof(list));
            }
            EqualityComparer<T> tEqcomp = EqualityComparer<T>.Default;
            // Mirrors FindNext: for a, b, a, c, searching for a from the third node returns the
            // first node.
            node = node.Previous;
            while (node != null)
            {
                if (value != null)
                {
                    if (tEqcomp.Equals(node.Value, value))
                    {
                        return node;
                    }
                }
                else
                {
                    if (node.Value == null)
                    {
                        return node;
                    }
                }
                node = node.Previous;
            }
            return null;
        }
    }
}
