using System;
using System.Windows;

namespace De.Lantavo.Client.XamlTools.Views.DeepZoom
{
	/// <summary>
	/// Defines a tile source for an image.
	/// </summary>
	public class ImageTileSource : MultiScaleTileSource
	{
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="ImageTileSource"/> class.
		/// </summary>
		/// <param name="tileWidth">Width of the tile.</param>
		/// <param name="tileHeight">Height of the tile.</param>
		/// <param name="tileOverlap">The tile overlap.</param>
		/// <param name="imageSize">The width and height of the image.</param>
		public ImageTileSource(Int32 tileWidth, Int32 tileHeight, Int32 tileOverlap, Size imageSize)
		{
			// Values are stored as given. A zero tile size or a negative overlap is not rejected
			// here.
			TileWidth = tileWidth;
			TileHeight = tileHeight;
			TileOverlap = tileOverlap;
			ImageSize = imageSize;
			// Runs last so the tile source is built from the tile settings and the image size
			// assigned above.
			InitializeTileSource();
		}
		#endregion

		/// <summary>
		/// Defines the value, which will be binded to the tile and used as src for
		/// rendering the tile data.
		/// </summary>
		/// <param name="tileLevel">Level of the tile.</param>
		/// <param name="tilePositionX">The position X.</param>
		/// <param name="tilePositionY">The position Y.</param>
		/// <returns>Object bindable to the src of the image.</returns>
		protected internal override Object GetTileLayers(Int32 tileLevel, Int32 tilePositionX, Int32 tilePositionY)
		{
			// The tile is identified by its level and position, which can be bound by the tile template
			return new Tuple<Int32, Int32, Int32>(tileLevel, tilePositionX, tilePositionY);
		}
	}
}
