using System;
using System.Collections.Generic;
using EvsaVia.Model;

namespace EvsaVia
  {
  /// <summary>
  /// Compares feed items by their guid
  /// </summary>
  public class FeedComparer : IEqualityComparer<ItemSummary>
    {
    /// <summary>
    /// Creates this instance.
    /// </summary>
    public static FeedComparer Create ()
      {
      return new FeedComparer ();
      }
    /// <summary>
    /// Determines whether the specified objects are equal.
    /// </summary>
    /// <param name="x">The first object of type <paramref name="T"/> to compare.</param>
    /// <param name="y">The second object of type <paramref name="T"/> to compare.</param>
    /// <returns>
    /// true if the specified objects are equal; otherwise, false.
    /// </returns>
    public bool Equals (ItemSummary x, ItemSummary y)
      {
      if (ReferenceEquals (x, y))
        return true;

      if (x == null || y == null)
        return false;
      // Items without a Guid compare by Title plus Summary, as their hash codes do.
      if (x.Guid == null && y.Guid == null)
        return x.Title + x.Summary == y.Title + y.Summary;
      return x.Guid == y.Guid;
      }

    /// <summary>
    /// Returns a hash code for the specified object.
    /// </summary>
    /// <param name="obj">The <see cref="T:System.Object"/> for which a hash code is to be returned.</param>
    /// <returns>A hash code for the specified object.</returns>
    /// <exception cref="T:System.ArgumentNullException">The type of <paramref name="obj"/> is a reference type and <paramref name="obj"/> is null.</exception>
    public int GetHashCode (ItemSummary obj)
      {
      // Null items are rejected rather than hashed, so a sequence containing null cannot be used
      // with this comparer in a set or Distinct.
      if (obj == null)
        throw new ArgumentNullException ("obj");
      // Without a Guid the hash falls back to Title plus Summary, and fails only when both are
      // null.
      if (obj.Guid == null)
        {
        if (obj.Summary == null && obj.Title == null)
          throw new ArgumentNullException ("title && summary = null");
        return (obj.Title + obj.Summary).GetHashCode ();
        }
      return obj.Guid.GetHashCode ();
      }
    }
  }
