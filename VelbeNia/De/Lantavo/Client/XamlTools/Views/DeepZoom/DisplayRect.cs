using System;
using System.Windows;

namespace De.Lantavo.Client.XamlTools.Views.DeepZoom
{
	/// <summary>
	/// Definition of an (embedded) image.
	/// </summary>
	public readonly struct DisplayRect : IEquatable<DisplayRect>
	{
		/// <summary>
		/// Gets the rect.
		/// </summary>
		/// <value>The rect.</value>
		public Rect Rect { get; }
		
		/// <summary>
		/// Gets the display level minimum.
		/// </summary>
		public Int32 MinLevel { get; }

		/// <summary>
		/// Gets the maximum display level.
		/// </summary>
		public Int32 MaxLevel { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DisplayRect"/> class.
		/// </summary>
		/// <param name="x">The x value of the rectangle.</param>
		/// <param name="y">The y value of the rectangle.</param>
		/// <param name="width">The width of the rectangle.</param>
		/// <param name="height">The height of the rectangle.</param>
		/// <param name="minLevel">The display level minimum.</param>
		/// <param name="maxLevel">The maximum display level.</param>
		public DisplayRect(Double x, Double y, Double width, Double height, Int32 minLevel, Int32 maxLevel)
			: this()
		{
			// MinLevel <= MaxLevel is not checked. Rect throws for a negative width or height.
			Rect = new Rect(x, y, width, height);
			MinLevel = minLevel;
			MaxLevel = maxLevel;
		}

		/// <summary>
		/// Tests whether the specified object is a <see cref="DisplayRect"/> structure and is equivalent to this <see cref="DisplayRect"/> structure.
		/// </summary>
		/// <returns>true if the specified object is a <see cref="DisplayRect"/> structure equivalent to this <see cref="DisplayRect"/> structure; otherwise, false.</returns>
		/// <param name="obj">The <see cref="T:System.Object"/> to test.</param>
		public override Boolean Equals(Object obj)
		{
			return obj is DisplayRect other && Equals(other);
		}

		/// <summary>
		/// Returns the HashCode for this Rect.
		/// </summary>
		/// <returns>
		/// The HashCode for this Rect.
		/// </returns>
		public override Int32 GetHashCode()
		{
			// Equal values give equal hashes. With XOR, equal levels cancel and their order is
			// ignored: for the same rect, levels (3, 3) and (5, 5) hash alike, and so do (2, 4)
			// and (4, 2).
			return Rect.GetHashCode() ^ MinLevel.GetHashCode() ^ MaxLevel.GetHashCode();
		}

		/// <summary>
		/// Implements the operator ==
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>Result of operation</returns>
		public static Boolean operator ==(DisplayRect left, DisplayRect right)
		{
			// Both operators follow Equals, so they always agree with it.
			return left.Equals(right);
		}

		/// <summary>
		/// Implements the operator !=
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>Result of operation</returns>
		public static Boolean operator !=(DisplayRect left, DisplayRect right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Test if specified structure is equal to current instance.
		/// </summary>
		/// <param name="other">The other item to compare.</param>
		/// <returns>If structures are equal <c>true</c> is returned, otherwise <c>false</c>.</returns>
		public Boolean Equals(DisplayRect other)
		{
			// The Rect components are compared exactly, with no tolerance for rounding.
			return GetType() == other.GetType() && 
					Rect.Equals(other.Rect) &&
			        MinLevel.Equals(other.MinLevel) &&
			        MaxLevel.Equals(other.MaxLevel);
		}
	}
}
