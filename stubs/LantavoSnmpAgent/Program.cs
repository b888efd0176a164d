// Stand-in for the SNMP agent of a print/scan server (a device): runs the agent with the values
// given on the command line until it is stopped (Ctrl+C or SIGTERM).
using System;
using System.Threading;

namespace LantavoSnmpAgent
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            SnmpAgent agent;
            try
            {
                agent = AgentOptions.CreateAgent(args);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine(AgentOptions.Usage);
                return 2;
            }

            using (agent)
            {
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
                agent.Start();
                Console.WriteLine("SNMP agent listening on " + agent.LocalEndPoint);
                stop.Wait();
            }
            return 0;
        }
    }
}
