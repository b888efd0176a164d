namespace De.Lantavo.Ipc
{
  using System;

  /// <summary>
  /// Tells that an IPC connection failed or ended; Error is null when no exception caused it (for
  /// example when the worker process exited).
  /// </summary>
  public class LantavoIpcErrorEventArgs : EventArgs
  {
    public Exception Error { get; private set; }

    public LantavoIpcErrorEventArgs(Exception error)
    {
      Error = error;
    }
  }
}
