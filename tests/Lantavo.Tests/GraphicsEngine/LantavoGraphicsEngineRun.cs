/*
 * Provides a per-test command manager for graphics engine tests. The constructor points the engine
 * factory at a folder beside the test binaries, makes a unique prefix and temp folder, hooks the
 * manager's finished, error and canceled events and only then initializes the manager. Add stores
 * a completion in _pending before queuing a command, so that Complete, called from the events, can
 * end the matching task; Run and Wait block on such tasks under a 30 second limit. Helpers write
 * PPM and PostScript input files, WorkerProcessIds finds this run's worker processes in /proc, and
 * Dispose shuts the manager down before deleting the folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using De.Lantavo.GraphicsEngine;
using Xunit;

namespace Lantavo.Tests.GraphicsEngine
{
    /// <summary>
    /// A command manager with its own pool of stand-in workers (found in GraphicsEngine/ beside the
    /// tests) and its own folder of input files; commands are awaited through the manager's events.
    /// </summary>
    internal sealed class LantavoGraphicsEngineRun : IDisposable
    {
        /// <summary>
        /// Shared by Run and Wait: a command that never ends fails its test after 30 s instead of
        /// blocking it forever.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// An event's CommandParameter must match the object given to Add for its completion to be
        /// found; GetOrAdd gives a parameter added twice one shared completion.
        /// </summary>
        private readonly ConcurrentDictionary<LantavoGffCommandParameter, TaskCompletionSource<LantavoExecutingCommandEventArgs>> _pending = new();

        public LantavoGraphicsCoreCommandManager Manager { get; }

        /// <summary>
        /// "T" plus the first 8 hex digits of a new Guid, such as "T3f9a0c12"; it names the folder
        /// and is matched in worker command lines, which keeps runs apart.
        /// </summary>
        public string Prefix { get; }

        public string Folder { get; }

        /// <summary>Parameters in the order their commands finished or failed.</summary>
        public ConcurrentQueue<LantavoGffCommandParameter> Done { get; } = new();

        /// <summary>
        /// Canceled events are only recorded here and complete no pending task, so Run on a
        /// canceled command waits until the timeout.
        /// </summary>
        public ConcurrentQueue<LantavoExecutingCommandEventArgs> Canceled { get; } = new();

        public LantavoGraphicsEngineRun(int cores = 1)
        {
            // A static setting, so it applies to every run in the test process.
            LantavoGraphicsEngineFactoryFactory.GraphicsEngineFolder = Path.Combine(AppContext.BaseDirectory, "GraphicsEngine");
            Prefix = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Folder = Path.Combine(Path.GetTempPath(), "lantavo-gfx-" + Prefix);
            Directory.CreateDirectory(Folder);
            Manager = new LantavoGraphicsCoreCommandManager(Prefix);
            Manager.ExecutingCommandFinished += (s, e) => Complete(e);
            Manager.ExecutingCommandError += (s, e) => Complete(e);
            Manager.ExecutingCommandCanceled += (s, e) => Canceled.Enqueue(e);
            // Called after the handlers are attached so that no event raised during or right after
            // initialization is missed.
            Manager.Initialize(cores, false, Folder, Folder, false, 1024, false);
        }

        /// <summary>
        /// Every finished or error event is queued in Done, even without a pending entry, such as
        /// for a command queued straight on Manager; TrySetResult ignores a second event for the
        /// same parameter.
        /// </summary>
        private void Complete(LantavoExecutingCommandEventArgs e)
        {
            Done.Enqueue(e.CommandParameter);
            if (_pending.TryGetValue(e.CommandParameter, out var completion))
            {
                completion.TrySetResult(e);
            }
        }

        /// <summary>Queues the command; the task ends with its finished or error event.</summary>
        public Task<LantavoExecutingCommandEventArgs> Add(LantavoGffCommandParameter parameter, long referenceId = 0)
        {
            // The completion is registered before the command is queued, because its event may
            // fire on another thread before AddCommandFromParameter returns;
            // RunContinuationsAsynchronously keeps awaiting code off the thread that raised the
            // event.
            var completion = _pending.GetOrAdd(parameter, _ => new TaskCompletionSource<LantavoExecutingCommandEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously));
            Manager.AddCommandFromParameter(parameter, referenceId);
            return completion.Task;
        }

        public LantavoExecutingCommandEventArgs Run(LantavoGffCommandParameter parameter)
        {
            var task = Add(parameter);
            // Wait returns false on timeout; once it returns true, Result does not block.
            Assert.True(task.Wait(Timeout), "The graphics engine command did not end in time.");
            return task.Result;
        }

        /// <summary>
        /// For tasks from Add, such as several commands queued before any is awaited.
        /// </summary>
        public static void Wait(Task task)
        {
            Assert.True(task.Wait(Timeout), "The graphics engine command did not end in time.");
        }

        public string File(string name) => Path.Combine(Folder, name);

        /// <summary>Writes a binary PPM of the given size and resolution, each pixel from the function.</summary>
        public string WritePpm(string name, int width, int height, double dpi, Func<int, int, (byte R, byte G, byte B)> pixel) => WritePpmFile(File(name), width, height, dpi, pixel);

        /// <summary>Writes a binary PPM at the given path.</summary>
        public static string WritePpmFile(string path, int width, int height, double dpi, Func<int, int, (byte R, byte G, byte B)> pixel)
        {
            using var stream = System.IO.File.Create(path);
            // InvariantCulture keeps the decimal point in the dpi comment; 3 x 2 pixels at 25.4
            // dpi give the header "P6\n# dpi=25.4\n3 2\n255\n".
            var header = Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture, "P6\n# dpi={0}\n{1} {2}\n255\n", dpi, width, height));
            stream.Write(header);
            // Row by row, three bytes per pixel, so a 3 x 2 image has 18 bytes of pixel data after
            // the header.
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var (r, g, b) = pixel(x, y);
                    stream.Write(new[] { r, g, b });
                }
            }

            return path;
        }

        /// <summary>Writes a PostScript document of A4 pages (595 x 842 pt) with page comments.</summary>
        public string WritePostScript(string name, int pages) => WritePostScriptFile(File(name), pages);

        /// <summary>Writes the PostScript document at the given path.</summary>
        public static string WritePostScriptFile(string path, int pages)
        {
            // The page count in the header comments matches the number of pages appended below.
            var text = new StringBuilder("%!PS-Adobe-3.0\n%%BoundingBox: 0 0 595 842\n%%Pages: " + pages + "\n%%EndComments\n");
            for (var i = 1; i <= pages; i++)
            {
                // Each page comment repeats i as both its label and its ordinal.
                text.Append("%%Page: ").Append(i).Append(' ').Append(i).Append('\n');
                text.Append("newpath 100 100 moveto (Page ").Append(i).Append(") show\nshowpage\n");
            }

            text.Append("%%Trailer\n%%EOF\n");
            System.IO.File.WriteAllText(path, text.ToString());
            return path;
        }

        /// <summary>Ids of the stand-in worker processes this test process started for this run.</summary>
        public List<int> WorkerProcessIds()
        {
            var result = new List<int>();
            // Reads the Linux /proc file system, where each running process has a directory named
            // by its numeric id.
            foreach (var directory in Directory.GetDirectories("/proc"))
            {
                if (!int.TryParse(Path.GetFileName(directory), out var pid))
                {
                    continue;
                }

                try
                {
                    var stat = System.IO.File.ReadAllText(Path.Combine(directory, "stat"));
                    // The stat line reads "pid (name) state parent ..."; the name may hold spaces
                    // or brackets, so parsing starts two characters after the last ')', and for
                    // "42 (dotnet) S 17 ..." field 1 of "S 17 ..." yields the parent id 17.
                    var parent = int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1], CultureInfo.InvariantCulture);
                    var commandLine = System.IO.File.ReadAllText(Path.Combine(directory, "cmdline"));
                    // Only direct children of this test process whose command line holds this
                    // run's pipe name are counted.
                    if (parent == Environment.ProcessId && commandLine.Contains("LantavoGraphicsEngineClient") && commandLine.Contains(Prefix + "GffPipe"))
                    {
                        result.Add(pid);
                    }
                }
                catch (IOException)
                {
                    // The process ended meanwhile.
                }
            }

            return result;
        }

        /// <summary>
        /// The manager is disposed before its folder is deleted; an IOException while deleting is
        /// swallowed so cleanup cannot fail a test.
        /// </summary>
        public void Dispose()
        {
            Manager.Dispose();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
