// Stand-in worker: the client end of the IPC channel (the worker side of LantavoIpcServer).
namespace De.Lantavo.GraphicsEngine.StandIn
{
  using System.IO.Pipes;
  using De.Lantavo.Ipc;

  /// <summary>
  /// Connects to the named pipe the server has created and reads it on the listening thread.
  /// </summary>
  internal sealed class LantavoIpcClient : LantavoIpcChannelBase
  {
    private const int ConnectTimeoutMilliseconds = 30000;

    public void Start(string pipeId)
    {
      PipeId = pipeId;
      StartListeningThread();
    }

    protected override void CreateAndConnectPipe()
    {
      NamedPipeClientStream pipe = new NamedPipeClientStream(".", PipeId, PipeDirection.InOut, PipeOptions.None);
      try
      {
        pipe.Connect(ConnectTimeoutMilliseconds);
        Pipe = pipe;
      }
      catch (System.Exception exception)
      {
        pipe.Dispose();
        OnConnectionFailed(new LantavoIpcErrorEventArgs(exception));
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        ClientProcessIsClosing = true;
        Pipe?.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
