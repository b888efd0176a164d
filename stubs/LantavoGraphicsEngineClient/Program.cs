// Stand-in for the graphics engine worker process LantavoGraphicsEngineClient.exe (replaces the
// real renderer). Started by LantavoIpcServer as: <pipe id> [<prefix>] "<temp path>".
namespace De.Lantavo.GraphicsEngine.StandIn
{
  using System;

  internal static class Program
  {
    private static int Main(string[] args)
    {
      if (args.Length < 2)
      {
        Console.Error.WriteLine("usage: LantavoGraphicsEngineClient <pipe id> [<prefix>] <temp path>");
        return 2;
      }

      string pipeId = args[0];
      string tempPath = args[args.Length - 1].Trim('"');
      using (LantavoStandInWorker worker = new LantavoStandInWorker(pipeId, tempPath))
      {
        return worker.Run();
      }
    }
  }
}
