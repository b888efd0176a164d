using System;
using System.Globalization;

namespace De.Lantavo.Client.XamlTools.Views.DeepZoom
{
    /// <summary>
    /// A tile: An image that is part of larger spatial image.
    /// </summary>
    public readonly struct Tile : IEquatable<Tile>
    {
        /// <summary>
        /// Gets the zoom level of the tile, where level 0 is the smallest.
        /// </summary>
        public int Level { get; }
        /// <summary>
        /// Gets the row number of the tile at the given <see cref="Level"/>.
        /// </summary>
        public int Row { get; }
        /// <summary>
        /// Gets the column number of the tile at the given <see cref="Level"/>.
        /// </summary>
        public int Column { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tile"/> class.
        /// </summary>
        /// <param name="level">The tile's zoom level, where level 0 is the smallest.</param>
        /// <param name="column">The tile's column - counted from left - within the given zoom level.</param>
        /// <param name="row">The tile's row - counted from bottom up - within the given zoom level.</param>
        public Tile(int level, int column, int row)
        {
            Level = level;
            Row = row;
            Column = column;
        }

        public override String ToString()
        {
            // Row precedes column here, the reverse of the constructor's argument order. Example:
            // level 3, column 2, row 5 gives "3_5_2".
            return Level.ToString(CultureInfo.InvariantCulture) + "_" + Row.ToString(CultureInfo.InvariantCulture) + "_" +
                   Column.ToString(CultureInfo.InvariantCulture);
        }

        public override bool Equals(Object obj)
        {
            return obj is Tile other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Consistent with Equals: tiles with equal level, row and column always give equal
            // hash codes.
            return Level.GetHashCode() ^ Row.GetHashCode() ^ Column.GetHashCode();
        }

        public static bool operator ==(Tile left, Tile right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Tile left, Tile right)
        {
            return !(left == right);
        }

        public bool Equals(Tile other)
        {
            // All three coordinates must match. Tiles at the same row and column but different
            // levels are distinct.
            return Column == other.Column
                   && Row == other.Row
                   && Level == other.Level;
        }
    }
}
