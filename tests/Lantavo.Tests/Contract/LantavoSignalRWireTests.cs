using System;
using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Client.Common;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using Xunit;

namespace Lantavo.Tests.Contract
{
    /// <summary>
    /// Tile previews over SignalR: the tiles of a tile preview request go over the wire as
    /// the SignalR channel writes and reads the arguments of a service call.
    /// </summary>
    public sealed class LantavoSignalRWireTests
    {
        [Fact]
        public void TileKeepsItsNameAcrossTheWire()
        {
            var operation = typeof(ILantavoService).GetMethod(nameof(ILantavoService.ServiceRequestTilePreviewTransfer));
            var tiles = new[] { new LantavoGffPreviewTile(new LantavoPixelRectangle(0, 0, 4, 4), 1, "tile_2_0", "bmp") };

            var wire = LantavoSignalRChannelBuilder.SerializeMethodArguments(operation, new object[] { Guid.NewGuid(), "F1", 0, tiles, null, null });
            var received = (IEnumerable<LantavoGffPreviewTile>)LantavoSignalRChannelBuilder.DeserializeMethodArguments(operation, wire)[3];

            Assert.Equal("tile_2_0.bmp", received.Single().OutputFileName);
        }
    }
}
