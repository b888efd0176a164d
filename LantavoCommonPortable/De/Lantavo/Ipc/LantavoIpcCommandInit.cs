/*
 * Carries the settings a worker needs at startup: a number, the client path, the engine's data and
 * debug paths, a verbose flag, a text render size and a gamut check flag. The constructor sets
 * every value once, and the private setters leave later changes only to the serializer. The Info
 * identifier passed to the base comes back in the worker's reply, which pairs the reply with this
 * command.
 */
namespace De.Lantavo.Ipc
{
  using System;
  using System.Runtime.Serialization;
  using De.Lantavo.Common;

  /// <summary>
  /// First command sent to a worker once it has connected; the worker answers with a
  /// <see cref="LantavoIpcReplyCommandFinished"/> that tells whether it could start.
  /// </summary>
  [DataContract]
  public class LantavoIpcCommandInit : LantavoIpcCommandBase
  {
    [DataMember]
    public int Id { get; private set; }

    [DataMember]
    public string ClientPath { get; private set; }

    [DataMember]
    public string GraphicsEngineDataPath { get; private set; }

    [DataMember]
    public string GraphicsEngineDebugPath { get; private set; }

    [DataMember]
    public bool Verbose { get; private set; }

    [DataMember]
    public int MaximumTextRenderSize { get; private set; }

    [DataMember]
    public bool UseCheckGamutEx { get; private set; }

    public LantavoIpcCommandInit(int id, string clientPath, string graphicsEngineDataPath, string graphicsEngineDebugPath, bool verbose, int maximumTextRenderSize, bool useCheckGamutEx, Guid info)
      : base(info)
    {
      Id = id;
      ClientPath = clientPath;
      GraphicsEngineDataPath = graphicsEngineDataPath;
      GraphicsEngineDebugPath = graphicsEngineDebugPath;
      Verbose = verbose;
      MaximumTextRenderSize = maximumTextRenderSize;
      UseCheckGamutEx = useCheckGamutEx;
    }

    public override string ToString()
    {
      // Only the number and the three paths are shown; the two flags and the render size are left
      // out of the text.
      return base.ToString() + LantavoNewToolsPortable.InvariantGuardedFormat(", Id={0}, ClientPath={1}, DataPath={2}, DebugPath={3}", Id, ClientPath, GraphicsEngineDataPath, GraphicsEngineDebugPath);
    }
  }
}
