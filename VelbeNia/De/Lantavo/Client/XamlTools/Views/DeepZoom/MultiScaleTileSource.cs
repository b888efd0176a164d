using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace De.Lantavo.Client.XamlTools.Views.DeepZoom
{
    /// <summary>
    /// Tile pyramid of an image: level n is the image halved (max level - n) times, down to one
    /// pixel at level 0; each level is cut into tiles of TileWidth x TileHeight (plus overlap).
    /// </summary>
    public abstract class MultiScaleTileSource
    {
        public int TileWidth { get; protected set; }
        public int TileHeight { get; protected set; }
        public int TileOverlap { get; protected set; }
        public Size ImageSize { get; protected set; }

        /// <summary>The most detailed level (the image at full size).</summary>
        public int MaxLevel { get; private set; }

        /// <summary>Computes the levels from the image size; call after the tile settings and the size are set.</summary>
        protected void InitializeTileSource()
        {
            var longest = Math.Max(1d, Math.Max(ImageSize.Width, ImageSize.Height));
            MaxLevel = (int)Math.Ceiling(Math.Log(longest, 2));
        }

        /// <summary>What a tile shows (bound to the tile's image).</summary>
        protected internal abstract object GetTileLayers(int tileLevel, int tilePositionX, int tilePositionY);

        /// <summary>The full image size.</summary>
        public Size GetImageSize() => ImageSize;

        /// <summary>Size of the image at a level relative to full size (1 at the max level).</summary>
        public double ScaleAtLevel(int level) => Math.Pow(0.5, MaxLevel - level);

        /// <summary>Pixel size of the image at a level.</summary>
        public Size GetLevelSize(int level)
        {
            var scale = ScaleAtLevel(level);
            return new Size(Math.Max(1d, Math.Ceiling(ImageSize.Width * scale)), Math.Max(1d, Math.Ceiling(ImageSize.Height * scale)));
        }

        /// <summary>Position of a tile within its level.</summary>
        public Point GetTilePosition(int column, int row)
        {
            return new Point(column == 0 ? 0 : column * TileWidth - TileOverlap, row == 0 ? 0 : row * TileHeight - TileOverlap);
        }

        /// <summary>The tiles of a level.</summary>
        public IEnumerable<Tile> GetTiles(int level)
        {
            var size = GetLevelSize(level);
            var columns = (int)Math.Ceiling(size.Width / Math.Max(1, TileWidth));
            var rows = (int)Math.Ceiling(size.Height / Math.Max(1, TileHeight));
            for (var row = 0; row < rows; row++)
                for (var column = 0; column < columns; column++)
                    yield return new Tile(level, column, row);
        }

        /// <summary>The least detailed level that still fills a view of that size.</summary>
        public int GetLevel(double width, double height)
        {
            for (var level = 0; level < MaxLevel; level++)
            {
                var size = GetLevelSize(level);
                if (size.Width >= width || size.Height >= height)
                    return level;
            }
            return MaxLevel;
        }

        /// <summary>The level that shows the image at that scale (of the full size) without enlarging it.</summary>
        public int GetLevel(double scale)
        {
            if (scale <= 0)
                return 0;
            var level = MaxLevel + (int)Math.Ceiling(Math.Log(scale, 2));
            return Math.Max(0, Math.Min(MaxLevel, level));
        }

        /// <summary>The scale of each level, least detailed first.</summary>
        public IEnumerable<double> ReceiveZoomLevels()
        {
            return Enumerable.Range(0, MaxLevel + 1).Select(ScaleAtLevel).ToList();
        }
    }

    /// <summary>
    /// The tiles of the current level of a tile source as items of the zoomable view; each new
    /// tile is handed to the preview request (which loads its image).
    /// </summary>
    public class MultiScaleImageSpatialItemsSource : IEnumerable<VisualTile>, INotifyCollectionChanged
    {
        private readonly MultiScaleTileSource _tileSource;
        private readonly Action<object> _requestTilePreview;
        private List<VisualTile> _tiles = new List<VisualTile>();
        private int _currentLevel = -1;

        public MultiScaleImageSpatialItemsSource(MultiScaleTileSource tileSource, Action<object> requestTilePreview)
        {
            _tileSource = tileSource ?? throw new ArgumentNullException(nameof(tileSource));
            _requestTilePreview = requestTilePreview;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>The area of the full image.</summary>
        public Rect Extent => new Rect(new Point(), _tileSource.GetImageSize());

        /// <summary>The level whose tiles are shown.</summary>
        public int CurrentLevel
        {
            get { return _currentLevel; }
            set
            {
                if (_currentLevel == value)
                    return;
                _currentLevel = value;
                _tiles = _tileSource.GetTiles(value).Select(t => new VisualTile(t, _tileSource)).ToList();
                InvalidateSource();
                foreach (var tile in _tiles)
                    _requestTilePreview?.Invoke(tile);
            }
        }

        /// <summary>Tells the view to show the items again.</summary>
        public void InvalidateSource()
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IEnumerator<VisualTile> GetEnumerator() => _tiles.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
