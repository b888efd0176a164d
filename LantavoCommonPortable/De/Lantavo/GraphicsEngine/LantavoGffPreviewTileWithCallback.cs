using System;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// A tile preview request with the callback that gets the tile's image path and whether the
    /// image is ready.
    /// </summary>
    public sealed class LantavoGffPreviewTileWithCallback
    {
        public LantavoGffPreviewTileWithCallback(LantavoGffPreviewTile gffPreviewTile, Action<string, bool> callback)
        {
            GffPreviewTile = gffPreviewTile ?? throw new ArgumentNullException(nameof(gffPreviewTile));
            Callback = callback;
        }

        public LantavoGffPreviewTile GffPreviewTile { get; }

        public Action<string, bool> Callback { get; }
    }
}
