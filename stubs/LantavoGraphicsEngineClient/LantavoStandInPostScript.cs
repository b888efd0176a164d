// Stand-in worker: reads the DSC structure of a PostScript file (bounding box and %%Page
// sections) for page detection and multipage splitting (replaces the engine's PostScript
// interpreter; nothing is drawn).
namespace De.Lantavo.GraphicsEngine.StandIn
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Text;

  internal sealed class LantavoStandInPostScript
  {
    private const double MillimetersPerPoint = 25.4 / 72;

    public sealed class Page
    {
      public string Label { get; set; }

      public string Body { get; set; }
    }

    public string Prolog { get; private set; } = string.Empty;

    public string Trailer { get; private set; } = string.Empty;

    public List<Page> Pages { get; } = new List<Page>();

    public double WidthMm { get; private set; } = 210;

    public double HeightMm { get; private set; } = 297;

    public static bool IsPostScript(string path)
    {
      using (FileStream stream = File.OpenRead(path))
      {
        byte[] start = new byte[2];
        return stream.Read(start, 0, 2) == 2 && start[0] == '%' && start[1] == '!';
      }
    }

    public static LantavoStandInPostScript Load(string path)
    {
      LantavoStandInPostScript result = new LantavoStandInPostScript();
      StringBuilder prolog = new StringBuilder();
      StringBuilder trailer = new StringBuilder();
      Page page = null;
      bool inTrailer = false;
      foreach (string line in File.ReadAllLines(path))
      {
        if (line.StartsWith("%%BoundingBox:", StringComparison.Ordinal))
        {
          double[] box = line.Substring(14).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
          if (box.Length == 4)
          {
            result.WidthMm = (box[2] - box[0]) * MillimetersPerPoint;
            result.HeightMm = (box[3] - box[1]) * MillimetersPerPoint;
          }
        }

        if (line.StartsWith("%%Page:", StringComparison.Ordinal))
        {
          page = new Page { Label = line.Substring(7).Trim(), Body = string.Empty };
          result.Pages.Add(page);
        }
        else if (line.StartsWith("%%Trailer", StringComparison.Ordinal) || line.StartsWith("%%EOF", StringComparison.Ordinal))
        {
          inTrailer = true;
        }

        if (inTrailer)
        {
          trailer.AppendLine(line);
        }
        else if (page != null)
        {
          page.Body += line + "\n";
        }
        else
        {
          // Every split page is a document of one page.
          prolog.AppendLine(line.StartsWith("%%Pages:", StringComparison.Ordinal) ? "%%Pages: 1" : line);
        }
      }

      // A file without page comments is one page.
      if (result.Pages.Count == 0)
      {
        result.Pages.Add(new Page { Label = "1 1", Body = string.Empty });
      }

      result.Prolog = prolog.ToString();
      result.Trailer = trailer.ToString();
      return result;
    }

    /// <summary>A document of its own for one page: the prolog, the page and the trailer.</summary>
    public string PageDocument(int index)
    {
      return Prolog + Pages[index].Body + Trailer;
    }
  }
}
