using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using De.Lantavo.Common;

namespace De.Lantavo.Client.XamlTools.Views.DeepZoom
{
    /// <summary>
    /// A tile plus additional data for visualization of the tile.
    /// </summary>
    public class VisualTile : INotifyPropertyChanged
    {
        /// <summary>
        /// The name of the image path property.
        /// </summary>
        public const String ImagePathPropertyName = "ImagePath";

        /// <summary>
        /// The name of the image width property.
        /// </summary>
        public const String ImageWidthPropertyName = "ImageWidth";

        /// <summary>
        /// Starts empty, so ImagePath reads as DependencyProperty.UnsetValue until SetImagePath
        /// succeeds.
        /// </summary>
        private String _imagePath = String.Empty;

        private Double _imageWidth;

        /// <summary>
        /// The name of the image height property.
        /// </summary>
        public const String ImageHeightPropertyName = "ImageHeight";

        private Double _imageHeight;

        /// <summary>
        /// Gets the size of the image.
        /// </summary>
        public Size ImageSize { get; }

        /// <summary>
        /// Gets the z-index used to order the tiles during visualization.
        /// </summary>
        /// <remarks>
        /// The z-index is the same as the tile's zoom level.
        /// </remarks>
        public Int32 ZIndex { get; }

        /// <summary>
        /// Gets the horizontal position of the tile, relative to its parent visualization canvas.
        /// </summary>
        /// <remarks>
        /// This refers to the tile's upper left corner. 
        /// Scaling is relative to the tile's zoom level.
        /// </remarks>
        public Double Left { get; }

        /// <summary>
        /// Gets the vertical position of the tile, relative to its parent visualization canvas.
        /// </summary>
        /// <remarks>
        /// This refers to the tile's upper left corner. 
        /// Scaling is relative to the tile's zoom level.
        /// </remarks>
        public Double Top { get; }

        /// <summary>
        /// Gets the tile's scale.
        /// </summary>
        /// <remarks>
        /// The scale expresses the tile's zoom level in relation to 
        /// its canvas tile's dimensions.
        /// </remarks>
        public Double Scale { get; }

        /// <summary>
        /// Gets the width of the tile as defined by its parent visualization canvas.
        /// </summary>
        public Int32 TileWidth { get; }

        /// <summary>
        /// Gets the height of the tile as defined by its parent visualization canvas.
        /// </summary>
        public Int32 TileHeight { get; }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        public Object ImagePath
        {
            get
            {
                // Empty or whitespace paths give UnsetValue, so a binding gets no value instead of
                // an attempt to load an image from a blank path.
                if (String.IsNullOrWhiteSpace(_imagePath))
                {
                    return DependencyProperty.UnsetValue;
                }

                // Each read builds the bitmap anew. This getter does not cache it.
                return VelbeNia.CreateBitmapImageFromPath(_imagePath);
            }

            private set
            {
                // Non-string values are ignored without notice. Assigning the current path raises
                // no PropertyChanged.
                var imagePath = value as String;

                if (imagePath == null
                    || _imagePath == imagePath)
                {
                    return;
                }

                _imagePath = imagePath;

                OnPropertyChanged(ImagePathPropertyName);
            }
        }

        /// <summary>
        /// Gets the string displayed for the tile.
        /// </summary>
        public String DisplayString { get; }

        /// <summary>
        /// Gets or sets the width of the image.
        /// </summary>
        public Double ImageWidth
        {
            get => _imageWidth;

            set
            {
                // Exact comparison: only a value that differs raises PropertyChanged.
                if (_imageWidth == value)
                {
                    return;
                }

                _imageWidth = value;

                OnPropertyChanged(ImageWidthPropertyName);
            }
        }

        /// <summary>
        /// Gets or sets the height of the image.
        /// </summary>
        public Double ImageHeight
        {
            get => _imageHeight;

            set
            {
                if (_imageHeight == value)
                {
                    return;
                }

                _imageHeight = value;

                OnPropertyChanged(ImageHeightPropertyName);
            }
        }

        /// <summary>
        /// Gets the overlap of the tile's width and height.
        /// </summary>
        public Int32 TileOverlap { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualTile"/> class
        /// for the given tile and the given tile source.
        /// </summary>
        /// <param name="tile">The tile for which to create the visualization tile.</param>
        /// <param name="tileSource">The tile source set up for visualizing the tile.</param>
        public VisualTile(Tile tile, MultiScaleTileSource tileSource)
        {
            if (tileSource == null)
            {
                throw new ArgumentNullException(nameof(tileSource));
            }

            // Level 0 is the smallest, so more detailed tiles get higher z-indexes and draw above
            // coarser ones.
            ZIndex = tile.Level;
            // Scale is the reciprocal of the source's scale at this level. Example: a source scale
            // of 0.25 gives Scale 4.
            Scale = 1.0 / tileSource.ScaleAtLevel(tile.Level);

            var tilePosition = tileSource.GetTilePosition(tile.Column, tile.Row);

            // The tile position is multiplied by the same factor as the image size. Example:
            // position (256, 512) at Scale 4 gives Left 1024 and Top 2048.
            Left = tilePosition.X * Scale;
            Top = tilePosition.Y * Scale;

            var imageSize = tileSource.GetImageSize();
            ImageSize = new Size(imageSize.Width, imageSize.Height);
            TileWidth = tileSource.TileWidth;
            TileHeight = tileSource.TileHeight;
            TileOverlap = tileSource.TileOverlap;
            // Fixed at construction in the "level_row_column" form of Tile.ToString.
            DisplayString = tile.ToString();
        }

        /// <summary>
        /// Sets and image path.
        /// </summary>
        /// <param name="imagePath">The <see cref="String"/> to the image.</param>
        public void SetImagePath(String imagePath)
        {
            try
            {
                // Creating and measuring the bitmap happens before any property is assigned. If it
                // throws, width, height and path all keep their previous values.
                var bitmapImage = new BitmapImage(new Uri(imagePath));

                // The pixel size is scaled like the position. Example: a 256-pixel-wide image at
                // Scale 4 gives ImageWidth 1024.
                ImageWidth = bitmapImage.PixelWidth * Scale;
                ImageHeight = bitmapImage.PixelHeight * Scale;
                // Set last, so a handler reacting to the ImagePath change already sees the new
                // width and height.
                ImagePath = imagePath;
            }
            catch (ArgumentException e)
            {
                // Failures are only traced and never rethrown. A null path ends up here as well,
                // because ArgumentNullException derives from ArgumentException.
                LantavoTracer.TraceExceptionMessageAndType(e);
            }
            catch (UriFormatException e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e);
            }
            catch (IOException e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e);
            }
            catch (FileFormatException e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e);
            }
            catch (NotSupportedException e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e);
            }
        }

        /// <summary>
        /// Occurs when a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the property chanted event.
        /// </summary>
        /// <param name="e">The property changed event.</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, e);
        }

        /// <summary>
        /// Raises the property chanted event.
        /// </summary>
        /// <param name="propertyName">The name of the changed property.</param>
        protected void OnPropertyChanged(String propertyName)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
