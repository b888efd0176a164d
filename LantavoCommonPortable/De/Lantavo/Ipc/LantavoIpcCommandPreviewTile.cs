/*
 * Carries a tile preview request over the pipe: the area fields come from the shared base, and the
 * preview size, tile list, output resolution, color mode and scaling are copied from the parameter
 * object. Each tile names its own pixel rectangle and output file.
 */
namespace De.Lantavo.Ipc
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.Serialization;
  using De.Lantavo.Common;
  using De.Lantavo.Common.Model;
  using De.Lantavo.GraphicsEngine;

  /// <summary>
  /// Tile preview request: the page is scaled to PreviewWidth x PreviewHeight, and every tile
  /// (a pixel rectangle of that preview) is written to its own output file.
  /// </summary>
  [DataContract]
  public class LantavoIpcCommandPreviewTile : LantavoIpcCommandArea
  {
    [DataMember]
    public long PreviewWidth { get; private set; }

    [DataMember]
    public long PreviewHeight { get; private set; }

    [DataMember]
    public List<LantavoGffPreviewTile> Tiles { get; private set; }

    [DataMember]
    public LantavoResolution OutputResolution { get; private set; }

    [DataMember]
    public LantavoColorMode ColorMode { get; private set; }

    [DataMember]
    public double Scaling { get; private set; }

    public LantavoIpcCommandPreviewTile(LantavoGffCommandParameterPreviewTiles command, Guid info)
      : base(command, info)
    {
      PreviewWidth = command.PreviewWidth;
      PreviewHeight = command.PreviewHeight;
      // ToList builds a new list, so later changes to the parameter's collection do not alter this
      // message; the tile objects themselves are still shared. A null Tiles makes ToList throw
      // ArgumentNullException.
      Tiles = command.Tiles.ToList();
      OutputResolution = command.OutputResolution;
      ColorMode = command.ColorMode;
      Scaling = command.Scaling;
    }

    public override string ToString()
    {
      // Only the number of tiles is shown, not their rectangles or file names, which keeps the
      // text short for large tile sets.
      return base.ToString() + LantavoNewToolsPortable.InvariantGuardedFormat(", InputFile={0}, PageIndex={1}, Size={2}x{3}, Tiles={4}", InputFile, PageIndex, PreviewWidth, PreviewHeight, Tiles.Count);
    }
  }
}
