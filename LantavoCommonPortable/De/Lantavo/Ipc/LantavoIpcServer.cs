namespace De.Lantavo.Ipc
{
  using System;
  using System.Diagnostics;
  using System.IO.Pipes;
  using Lantavo.Common;

  /// <summary>
  /// IPC server class.
  /// </summary>
  public sealed class LantavoIpcServer : LantavoIpcChannelBase
  {
    #region Private Members

    /// <summary>
    /// The process object of the client. We need this to close the client process - which we do as the VERY last step.
    /// </summary>
    private Process _childProcess;

    /// <summary>
    /// Has the Dispose method been called
    /// </summary>
    private bool _disposed;

    #endregion

    /// <summary>
    /// Fires when a pipeclient connected the named pipe of the server
    /// </summary>
    public event EventHandler<EventArgs> ClientConnected;

    /// <summary>
    /// Fires when a pipeclient connected the named pipe of the server
    /// </summary>
    /// <param name="e"> <see cref="EventArgs"/></param>
    private void OnClientConnected(EventArgs e)
    {
      // Raised on the listening thread once a client has connected.
      LantavoNewToolsPortable.Raise(ClientConnected, this, e);
    }

    /// <summary>
    /// Start the IPC client.
    /// </summary>
    /// <param name="clientProcessName">File name or complete path of the executable of the client process that should be started.</param>
    /// <param name="pipeId">Unique identifier for the named pipe.</param>
    /// <param name="arguments">Arguments, that are given to the process, that is started.</param>
    public void Start(string clientProcessName, string pipeId, string arguments)
    {
      // The pipe id must be set and the listening thread started before the child runs, so the
      // pipe already exists when the worker tries to connect.
      PipeId = pipeId;
      StartListeningThread();

      // The pipe id goes first on the command line, followed by the caller's arguments, for
      // example "pipe42 -x".
      string parameter = pipeId + " " + arguments;
      LantavoTracer.TraceInfo("ProcessStart: {0} with arguments: {1}", clientProcessName, parameter);

      ProcessStartInfo processStartInfo = new ProcessStartInfo(clientProcessName, parameter)
                                          {
                                            UseShellExecute = false,
                                            // It seems that environment variable "_NT_SYMBOL_PATH" do not work with UseShellExecute = true
                                          };
      // Process.Start may return null; the following lines then fail with a
      // NullReferenceException.
      _childProcess = Process.Start(processStartInfo);

      // set slightly lower priority than self
      _childProcess.PriorityClass = ProcessPriorityClass.BelowNormal;

      // Exited only fires when raising events is enabled. A worker that has already exited by this
      // point may still end up reported as a connection failure.
      _childProcess.EnableRaisingEvents = true;
      _childProcess.Exited += this.ChildProcess_Exited;
    }

    /// <summary>
    /// Called after the process exits.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event.</param>
    private void ChildProcess_Exited(object sender, EventArgs e)
    {
      // A worker that exits is reported as a connection failure with no exception attached.
      LantavoTracer.TraceInfo("Child process exited");
      OnConnectionFailed(new LantavoIpcErrorEventArgs(null));
    }

    /// <summary>
    /// Create a new named pipe and wait for a client to connect to it.
    /// </summary>
    protected override void CreateAndConnectPipe()
    {
      // Stays set only while the stream is not yet handed over, so the finally block disposes it
      // only on failure.
      NamedPipeServerStream pipeStream = null;

      try
      {
        // Close existing pipe
        if (Pipe != null)
        {
          // An error while closing the old pipe is only traced, so a new pipe can still be
          // created.
          try
          {
            Pipe.Dispose();
          }
          catch (Exception exception)
          {
            LantavoTracer.TraceException(exception);
          }
          Pipe = null;
        }

        // Create the nampedpipe with out impersonating the client, because we arn't trying to access any protected resources. 
        pipeStream = new NamedPipeServerStream(PipeId, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, BufferSize, BufferSize);

        // Wait for a connection.
        pipeStream.WaitForConnection();
        // Pipe is assigned before ClientConnected fires, so handlers can already use it.
        Pipe = pipeStream;
        OnClientConnected(new EventArgs());

        // Pipe was succesfully registered - do not accidentally close it later.
        pipeStream = null;
        return;
      }
      catch (NotSupportedException exception)
      {
        // Each failure is traced and reported through OnConnectionFailed instead of being thrown
        // on the listening thread.
        LantavoTracer.TraceException(exception);
        OnConnectionFailed(new LantavoIpcErrorEventArgs(exception));
      }
      catch (ArgumentException exception)
      {
        LantavoTracer.TraceException(exception);
        OnConnectionFailed(new LantavoIpcErrorEventArgs(exception));
      }
      catch (InvalidOperationException exception)
      {
        LantavoTracer.TraceException(exception);
        OnConnectionFailed(new LantavoIpcErrorEventArgs(exception));
      }
      catch (System.IO.IOException exception)
      {
        LantavoTracer.TraceException(exception);
        OnConnectionFailed(new LantavoIpcErrorEventArgs(exception));
      }
      finally
      {
        if (pipeStream != null)
        {
          pipeStream.Dispose();
        }
      }
    }

    /// <summary>
    /// Close the handle to the client process.
    /// </summary>
    private void CloseClientProcess()
    {
      // Set global flag to disable message parsing
      ClientProcessIsClosing = true;

      // The Exited handler is removed first, so closing the process does not report a connection
      // failure.
      if (_childProcess != null)
      {
        // remove exit eventhandler to avoid possible later exceptions in "ChildProcess_Exited"
        _childProcess.Exited -= this.ChildProcess_Exited;

        // notify that the handle was closed - this is normal behavior
        string processName = "Unknown";

        // The name and id are read only for the trace; both throw once the process has ended, so
        // the defaults "Unknown" and -1 are kept then.
        try
        {
          processName = _childProcess.ProcessName;
        }
        catch (InvalidOperationException)
        {
        }
        catch (NotSupportedException)
        {
        }
        catch (Exception)
        {
        }

        int id = -1;
        try
        {
          id = _childProcess.Id;
        }
        catch (InvalidOperationException)
        {
        }
        catch (Exception)
        {
        }

        LantavoTracer.TraceInfo("Successfully closed our handle to the process {0}({1})", processName, id);

        try
        {
          // Close releases only our handle; the worker process itself keeps running.
          _childProcess.Close();
        }
        catch (Exception exception)
        {
          LantavoTracer.TraceException(exception);
        }
      }
    }

    /// <summary>
    /// Protected implementation of Dispose pattern.
    /// </summary>
    /// <param name="disposing">Has dispose been called manually.</param>
    protected override void Dispose(bool disposing)
    {
      // The client process is closed before the pipe is disposed, so ClientProcessIsClosing is
      // already set while the pipe goes down.
      if (!_disposed)
      {
        if (disposing)
        {
          // Get rid of managed resources.
          CloseClientProcess();

          if (Pipe != null)
          {
            Pipe.Dispose();
          }
        }

        // Note disposing has been done.
        _disposed = true;
      }

      // Call the base class implementation.
      base.Dispose(disposing);
    }
  }
}
