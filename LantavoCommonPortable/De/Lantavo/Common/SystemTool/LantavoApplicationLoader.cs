using System;
using System.Diagnostics;

namespace De.Lantavo.Common.SystemTool
{
    /// <summary>
    /// Starts the programs of an update package. The program runs as the current user, with the
    /// rights this process has; nothing is elevated.
    /// </summary>
    public static class LantavoApplicationLoader
    {
        /// <summary>
        /// Starts the command line (program path, then its arguments) and returns whether it
        /// started and its process id.
        /// </summary>
        public static Tuple<bool, uint> StartProcessAndBypassUAC(string commandLine)
        {
            if (string.IsNullOrWhiteSpace(commandLine))
            {
                throw new ArgumentException("The command line is empty.", nameof(commandLine));
            }

            var (fileName, arguments) = SplitCommandLine(commandLine);
            var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });
            return Tuple.Create(process != null, process == null ? 0u : (uint)process.Id);
        }

        /// <summary>
        /// A quoted program path ends at its closing quote; an unquoted one at the first space
        /// after which the rest is not part of an existing file's path.
        /// </summary>
        private static (string FileName, string Arguments) SplitCommandLine(string commandLine)
        {
            commandLine = commandLine.Trim();
            if (commandLine.StartsWith("\"", StringComparison.Ordinal))
            {
                var end = commandLine.IndexOf('"', 1);
                return end < 0
                    ? (commandLine.Trim('"'), string.Empty)
                    : (commandLine.Substring(1, end - 1), commandLine.Substring(end + 1).Trim());
            }

            for (var space = commandLine.IndexOf(' '); space > 0; space = commandLine.IndexOf(' ', space + 1))
            {
                if (System.IO.File.Exists(commandLine.Substring(0, space)))
                {
                    return (commandLine.Substring(0, space), commandLine.Substring(space + 1).Trim());
                }
            }
            return (commandLine, string.Empty);
        }
    }
}
