namespace De.Lantavo.Ipc
{
  using System;

  /// <summary>
  /// One message received on the IPC pipe.
  /// </summary>
  public class LantavoDataReceivedEventArgs : EventArgs
  {
    public LantavoIpcCommandBase Command { get; private set; }

    public LantavoDataReceivedEventArgs(LantavoIpcCommandBase command)
    {
      Command = command;
    }
  }
}
