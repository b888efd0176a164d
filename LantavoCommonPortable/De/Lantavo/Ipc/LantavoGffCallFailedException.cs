namespace De.Lantavo.Ipc
{
  using System;

  /// <summary>
  /// Result of a graphics engine command that failed without an error of its own: the worker
  /// answered "not successful" or the worker went away while the command was running.
  /// </summary>
  [Serializable]
  public class LantavoGffCallFailedException : Exception
  {
    public LantavoGffCallFailedException()
      : base("The graphics engine call failed.")
    {
    }

    public LantavoGffCallFailedException(string message)
      : base(message)
    {
    }

    public LantavoGffCallFailedException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }
}
