// Stand-in worker: the pages of a file the stand-in reads (the page structure of a PostScript
// file, a PPM/PGM/BMP image), with size, inked area and colour, for the size detection. The
// stand-in server compiles this file, with the readers it uses, for its file inspection.
namespace De.Lantavo.GraphicsEngine.StandIn
{
  using System;
  using System.Collections.Generic;
  using De.Lantavo.Common.Model;

  internal static class LantavoStandInPageDetection
  {
    /// <summary>The pages of the file and its file type; a file that is no such image throws.</summary>
    public static List<LantavoPageDetail> DetectPages(string path, bool detectColor, out LantavoFileType fileType)
    {
      List<LantavoPageDetail> pages = new List<LantavoPageDetail>();
      if (LantavoStandInPostScript.IsPostScript(path))
      {
        fileType = LantavoFileType.Ps;
        LantavoStandInPostScript postScript = LantavoStandInPostScript.Load(path);
        for (int i = 0; i < postScript.Pages.Count; i++)
        {
          pages.Add(new LantavoVectorPageDetail { PageIndex = i, Size = new LantavoMillimeterSize(postScript.WidthMm, postScript.HeightMm), InkedArea = new LantavoMillimeterRectangle(0, 0, postScript.WidthMm, postScript.HeightMm), ColorMode = LantavoColorMode.Black, Title = postScript.Pages[i].Label });
        }
      }
      else
      {
        LantavoStandInImage image = LantavoStandInImage.Load(path);
        fileType = LantavoFileType.Raster;
        pages.Add(new LantavoRasterPageDetail
                  {
                    PageIndex = 0,
                    Size = new LantavoMillimeterSize(image.WidthMm, image.HeightMm),
                    InkedArea = InkedArea(image),
                    Resolution = new LantavoResolution(image.Dpi),
                    ColorMode = detectColor ? (image.IsColor ? LantavoColorMode.Color : LantavoColorMode.Grayscale) : LantavoColorMode.Auto
                  });
      }

      return pages;
    }

    /// <summary>The rectangle around all pixels that are not white, in millimeters.</summary>
    private static LantavoMillimeterRectangle InkedArea(LantavoStandInImage image)
    {
      int left = image.Width, top = image.Height, right = -1, bottom = -1;
      for (int y = 0; y < image.Height; y++)
      {
        for (int x = 0; x < image.Width; x++)
        {
          if (image.Gray(x, y) < 255)
          {
            left = Math.Min(left, x);
            right = Math.Max(right, x);
            top = Math.Min(top, y);
            bottom = Math.Max(bottom, y);
          }
        }
      }

      if (right < 0)
      {
        return new LantavoMillimeterRectangle(0, 0, 0, 0);
      }

      double mm = 25.4 / image.Dpi;
      return new LantavoMillimeterRectangle(left * mm, top * mm, (right - left + 1) * mm, (bottom - top + 1) * mm);
    }
  }
}
