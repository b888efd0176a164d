/*
 * Searches a LinkedList for a value starting beside a given node, forward with FindNext or
 * backward with FindPrevious, and returns the first matching node or null. A null start node falls
 * back to the list's own whole-list Find or FindLast.
 */
using System;
using System.Collections.Generic;

namespace De.Lantavo.Client.XamlTools.ZoomableCancas
{
  public static class LinkedListExtensions
  {
    public static LinkedListNode<T> FindNext<T>( this LinkedList<T> list, LinkedListNode<T> node, T value )
    {
      if( list == null )
      {
        throw new ArgumentNullException( nameof( list ) );
      }

      if( node == null )
      {
        return list.Find( value );
      }

      // The start node must belong to this exact list instance, not just an equal one.
      if( !ReferenceEquals( list, node.List ) )
      {
        throw new ArgumentException( "The list does not contain the given node.", nameof( list ) );
      }

      var defaultEqualityComparer = EqualityComparer<T>.Default;

      // The search starts after the given node, so that node itself is never returned.
      node = node.Next;

      while( node != null )
      {
        // A null value is matched by a null check instead of the comparer.
        if( value != null )
        {
          if( defaultEqualityComparer.Equals( node.Value, value ) )
          {
            return node;
          }
        }
        else if( node.Value == null )
        {
          return node;
        }

        node = node.Next;
      }

      // There is no wrap-around, so a match before the start node is not found.
      return null;
    }

    public static LinkedListNode<T> FindPrevious<T>( this LinkedList<T> list, LinkedListNode<T> node, T value )
    {
      if( list == null )
      {
        throw new ArgumentNullException( nameof( list ) );
      }

      if( node == null )
      {
        return list.FindLast( value );
      }

      if( !ReferenceEquals( list, node.List ) )
      {
        throw new ArgumentException( "The list does not contain the given node.", nameof( list ) );
      }

      var defaultEqualityComparer = EqualityComparer<T>.Default;

      // The search runs toward the head, starting before the given node.
      node = node.Previous;

      while( node != null )
      {
        if( value != null )
        {
          if( defaultEqualityComparer.Equals( node.Value, value ) )
          {
            return node;
          }
        }
        else if( node.Value == null )
        {
          return node;
        }

        node = node.Previous;
      }

      return null;
    }
  }
}
