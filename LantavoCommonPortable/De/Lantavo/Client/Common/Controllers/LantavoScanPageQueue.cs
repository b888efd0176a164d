using System.Collections.Concurrent;

namespace De.Lantavo.Client.Common.Controllers
{
  /// <summary>
  /// The image files of scanned pages in page order. Complete marks that all pages of a scan are
  /// in; the next page registered belongs to the next scan.
  /// </summary>
  public sealed class LantavoScanPageQueue
  {
    private readonly ConcurrentQueue<string> _imagePaths = new ConcurrentQueue<string>();
    private volatile bool _isCompleted;

    /// <summary>
    /// Whether the pages of the last scan are all registered.
    /// </summary>
    public bool IsCompleted => _isCompleted;

    public void Enqueue(string imagePath)
    {
      _isCompleted = false;
      _imagePaths.Enqueue(imagePath);
    }

    public void Complete()
    {
      _isCompleted = true;
    }

    public bool TryDequeue(out string imagePath)
    {
      return _imagePaths.TryDequeue(out imagePath);
    }
  }
}
