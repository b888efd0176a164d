/*
 * Packs a print call for the IPC channel. The constructor copies printer, print task, print mode
 * setup and the debug borderline flag from a print command parameter. ToString extends the base
 * trace text.
 */
using System;
using System.Runtime.Serialization;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Ipc
{
  /// <summary>
  /// Description of LantavoIpcCommandGffCallPrint.
  /// </summary>
  [DataContract]
  public class LantavoIpcCommandGffCallPrint : LantavoIpcCommandBase
  {
    #region Properties

    [DataMember]
    public LantavoPrintTask PrintTask { get; private set; }

    [DataMember]
    public LantavoPrinterInfo Printer { get; private set; }

    [DataMember]
    public string PrintModeSetup { get; private set; }

    [DataMember]
    public bool AddDebugBorderline { get; private set; }

    #endregion

    public LantavoIpcCommandGffCallPrint(LantavoGffCommandParameterPrint command, Guid info)
      : base(info)
    {
      // The separator sheet command passes its parameter through this constructor, so for that
      // type this check fires before its own.
      if (command == null)
      {
        throw new ArgumentNullException("command");
      }

      Printer = command.Printer;
      PrintTask = command.PrintTask;
      PrintModeSetup = command.PrintModeSetup;
      AddDebugBorderline = command.AddDebugBorderline;
    }

    public override string ToString()
    {
      // Only Printer and PrintTask are added, so PrintModeSetup and AddDebugBorderline do not show
      // up in trace output.
      return base.ToString() + LantavoNewToolsPortable.InvariantGuardedFormat(", Printer={0}, PrintTask={1}", Printer, PrintTask);
    }
  }
}
