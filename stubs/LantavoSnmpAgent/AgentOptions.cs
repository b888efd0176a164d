// Stand-in for the SNMP agent of a print/scan server (a device): builds the agent from
// command-line options, one option for each value the discovery reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;

namespace LantavoSnmpAgent
{
    public static class AgentOptions
    {
        public const string Usage =
            "LantavoSnmpAgent [--bind ADDRESS] [--port N] [--community TEXT] [--sysdescr TEXT] [--engine-id HEX]\n" +
            "  [--device-id IEEE1284] [--printer-name TEXT] [--colorants N] [--mac HEX] [--salt HEX] [--info NAME=VALUE]...";

        private const string InformationEntry = "1.3.6.1.4.1.21687.1.1.1.13.1";

        /// <summary>
        /// Builds the agent from the options; HEX values may separate octets with ':' or '-'.
        /// Each --info becomes a row of the information table (index, name, value).
        /// </summary>
        public static SnmpAgent CreateAgent(IReadOnlyList<string> args)
        {
            var bind = IPAddress.Any;
            var port = 161;
            var community = "public";
            var values = new List<Action<SnmpAgent>>();
            var row = 0;

            for (var i = 0; i < args.Count; i++)
            {
                var option = args[i];
                if (i + 1 >= args.Count)
                {
                    throw new ArgumentException("Option without value: " + option);
                }
                var value = args[++i];
                switch (option)
                {
                    case "--bind": bind = IPAddress.Parse(value); break;
                    case "--port": port = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--community": community = value; break;
                    case "--sysdescr": values.Add(a => a.Set("1.3.6.1.2.1.1.1.0", value)); break;
                    case "--engine-id": values.Add(a => a.Set("1.3.6.1.6.3.10.2.1.1.0", Hex(value))); break;
                    case "--device-id": values.Add(a => a.Set("1.3.6.1.4.1.2699.1.2.1.2.1.1.3.1", value)); break;
                    case "--printer-name": values.Add(a => a.Set("1.3.6.1.4.1.2699.1.2.1.2.1.1.2.1", value)); break;
                    case "--colorants": values.Add(a => a.Set("1.3.6.1.2.1.43.10.2.1.6.1.1", long.Parse(value, CultureInfo.InvariantCulture))); break;
                    case "--mac": values.Add(a => a.Set("1.3.6.1.2.1.2.2.1.6.1", Hex(value))); break;
                    case "--salt": values.Add(a => a.Set("1.3.6.1.4.1.21687.1.1.1.3.1", Hex(value))); break;
                    case "--info":
                        var separator = value.IndexOf('=');
                        if (separator < 1)
                        {
                            throw new ArgumentException("--info needs NAME=VALUE: " + value);
                        }
                        var index = ++row;
                        values.Add(a =>
                        {
                            a.Set(InformationEntry + ".1." + index, index);
                            a.Set(InformationEntry + ".2." + index, value.Substring(0, separator));
                            a.Set(InformationEntry + ".3." + index, value.Substring(separator + 1));
                        });
                        break;
                    default:
                        throw new ArgumentException("Unknown option: " + option);
                }
            }

            var agent = new SnmpAgent(new IPEndPoint(bind, port), community);
            foreach (var set in values)
            {
                set(agent);
            }
            return agent;
        }

        private static byte[] Hex(string text) => Convert.FromHexString(text.Replace(":", "").Replace("-", ""));
    }
}
