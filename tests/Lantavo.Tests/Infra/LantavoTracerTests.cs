/*
 * These tests cover LantavoTracer, a static tracer configured through ILantavoSimpleReadonlyConfig
 * keys, which DictionaryConfig serves from a dictionary. Config maps each device to a
 * "Logging:TraceDevice_" key and turns tracing on at the Warnings and Info levels. Initialize
 * opens the configured devices, the Trace methods write to all of them, and Shutdown closes them.
 * Because the tracer is process-wide state and one test changes the working directory, the tests
 * run in a collection with parallelization disabled. The cases cover file, TCP and UDP delivery,
 * the TCP device sending buffered text on close, and rotation of the file device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using De.Lantavo.Common;
using Xunit;

namespace Lantavo.Tests.Infra
{
    internal sealed class DictionaryConfig : ILantavoSimpleReadonlyConfig
    {
        private readonly Dictionary<string, string> _values;

        public DictionaryConfig(Dictionary<string, string> values)
        {
            _values = values;
        }

        /// <summary>
        /// A missing key reads as null instead of throwing.
        /// </summary>
        public string this[string key] => _values.TryGetValue(key, out var value) ? value : null;
    }

    /// <summary>
    /// DisableParallelization keeps this collection from running alongside any other test.
    /// </summary>
    [CollectionDefinition("LantavoTracer", DisableParallelization = true)]
    public class LantavoTracerCollection { }

    [Collection("LantavoTracer")]
    public class LantavoTracerTests : IDisposable
    {
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "lantavo-tracer-" + Guid.NewGuid().ToString("N"));
        private readonly string _previousDirectory = Directory.GetCurrentDirectory();

        public LantavoTracerTests()
        {
            Directory.CreateDirectory(_directory);
        }

        public void Dispose()
        {
            // Shutdown runs even when a test fails, so no tracer outlives its test, and the
            // previous working directory is restored before the folder is deleted.
            LantavoTracer.Shutdown();
            Directory.SetCurrentDirectory(_previousDirectory);
            try { Directory.Delete(_directory, true); } catch (IOException) { }
        }

        private static DictionaryConfig Config(params (string Key, string Value)[] devices)
        {
            // For example, ("File", "FILENAME=x") becomes the key "Logging:TraceDevice_File" with
            // the value "FILENAME=x".
            var values = devices.ToDictionary(d => "Logging:TraceDevice_" + d.Key, d => d.Value);
            values["Logging:TraceLevels"] = "Warnings, Info";
            values["Logging:Tracing"] = "true";
            values["DirectFlush"] = "true";
            return new DictionaryConfig(values);
        }

        [Fact]
        public async Task ConfiguredFileTcpAndUdpDevicesReceiveTheTraceLine()
        {
            // Port 0 lets the operating system choose a free port, which is read back from the
            // bound endpoint below.
            var tcpListener = new TcpListener(IPAddress.Loopback, 0);
            tcpListener.Start();
            using var udpReceiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            int tcpPort = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
            int udpPort = ((IPEndPoint)udpReceiver.Client.LocalEndPoint).Port;
            string file = Path.Combine(_directory, "trace.log");

            var core = LantavoTracer.Initialize("test", Config(
                ("File", "FILENAME=" + file),
                ("Tcp", "Host=127.0.0.1;Port=" + tcpPort),
                ("Udp", "Host=127.0.0.1;Port=" + udpPort)));
            // Each configured device appears once in OutputDevices.
            Assert.Equal(3, core.OutputDevices.Count);

            Task<TcpClient> accept = tcpListener.AcceptTcpClientAsync();
            LantavoTracer.TraceWarning("Hello {0}", 42);
            // Debug is not among the configured levels, so this line must not reach any device.
            LantavoTracer.TraceDebug("not written at these levels");

            using TcpClient tcpClient = await accept.WaitAsync(TimeSpan.FromSeconds(10));
            using var reader = new StreamReader(tcpClient.GetStream());
            string tcpLine = await reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(10));
            UdpReceiveResult datagram = await udpReceiver.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(10));
            LantavoTracer.Shutdown();
            tcpListener.Stop();

            Assert.EndsWith("Hello 42", tcpLine);
            Assert.Contains("[Warning]", tcpLine);
            Assert.EndsWith("Hello 42", Encoding.UTF8.GetString(datagram.Buffer));
            // Initializing with the name "test" turns the configured "trace.log" into
            // "trace_test.log".
            string[] fileLines = File.ReadAllLines(Path.Combine(_directory, "trace_test.log"));
            // The file receives the same formatted line as the TCP device.
            Assert.Contains(tcpLine, fileLines);
        }

        [Fact]
        public async Task TcpDeviceSendsTheUnflushedTraceOnClose()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using var device = new LantavoTracerTcpOutputDevice();
            device.SetParameter("Host", "127.0.0.1");
            // The port is passed as an int, while Host is passed as a string.
            device.SetParameter("Port", ((IPEndPoint)listener.LocalEndpoint).Port);
            device.Open();
            using TcpClient client = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(10));

            // The text is written without a flush, so only Close can deliver it.
            device.WriteTrace("last words");
            device.Close();

            using var reader = new StreamReader(client.GetStream());
            Assert.Equal("last words", await reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(10)));
            listener.Stop();
        }

        [Fact]
        public void FileDeviceRotatesAndKeepsTheNewestHistoryFiles()
        {
            // A bare name, as the program's setting gives it, lies in the working folder.
            Directory.SetCurrentDirectory(_directory);
            // A bare file name resolves against the working directory set above.
            string file = "rot.log";
            // Old history files of this trace file, oldest first.
            for (int i = 0; i < 4; i++)
            {
                string old = Path.Combine(_directory, "rot_2020-01-0" + (i + 1) + "-00-00-00.log");
                File.WriteAllText(old, "old");
                // Each old history file's last write time matches the time in its name.
                File.SetLastWriteTime(old, new DateTime(2020, 1, i + 1));
            }
            File.WriteAllText(file, "previous run");
            // On open, this file is renamed to its base name plus its last write time in
            // year-month-day-hour-minute-second form.
            File.SetLastWriteTime(file, new DateTime(2021, 5, 6, 7, 8, 9));

            // A null name leaves the file name as "rot.log". A file is rotated past 200 bytes, and
            // at most two older history files are kept.
            LantavoTracer.Initialize(null, Config(("File", "FILENAME=" + file + ";MAXFILESIZE=200;HISTORYFILEMAXCOUNT=2")));
            // A 200-character line pushes the file past MAXFILESIZE, so the next write rotates it.
            LantavoTracer.TraceInfo(new string('x', 200));
            LantavoTracer.TraceInfo("second");
            // Rotates again within the same second.
            LantavoTracer.TraceInfo(new string('y', 200));
            LantavoTracer.TraceInfo("third");
            LantavoTracer.Shutdown();

            var history = Directory.GetFiles(_directory, "rot_*.log").Select(Path.GetFileName).OrderBy(x => x).ToList();
            // Two oldest removed on open; the previous run and both rotations are kept too.
            Assert.DoesNotContain("rot_2020-01-01-00-00-00.log", history);
            Assert.DoesNotContain("rot_2020-01-02-00-00-00.log", history);
            Assert.Contains("rot_2021-05-06-07-08-09.log", history);
            Assert.Equal("previous run", File.ReadAllText(Path.Combine(_directory, "rot_2021-05-06-07-08-09.log")));
            // Two of the four old files remain, plus the previous run and two rotations, which
            // makes 5.
            Assert.Equal(5, history.Count);
            // After the second rotation, only the last line remains in the current file.
            Assert.EndsWith("third", File.ReadAllLines(file).Single());
            // No line is lost when the file rotates twice in a second.
            var lines = Directory.GetFiles(_directory, "rot_*.log").SelectMany(File.ReadAllLines).ToList();
            Assert.Contains(lines, l => l.EndsWith("second", StringComparison.Ordinal));
            Assert.Contains(lines, l => l.EndsWith(new string('y', 200), StringComparison.Ordinal));
        }
    }
}
