/*
 * Runs caller-supplied stream actions against either an in-memory byte buffer or a file, and
 * reports success as a bool instead of throwing. Every public operation goes through TryExecute,
 * which opens the stream, runs the action, disposes the stream and traces any exception. A memory
 * load depends on an earlier memory save: the save snapshots what was written into _memory, and
 * the load wraps that snapshot in a new MemoryStream.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using De.Lantavo.Common;

namespace De.Lantavo.Client.XamlTools
{
    public class LantavoFileAndMemoryPersistor : ILantavoFileAndMemoryPersistor
    {
        #region Fields

        private const string FILE_PATH_STANDARD = "LayoutPersistor_Standard2.xml";
        private const string FILE_PATH_ADVANCED = "LayoutPersistor_Advanced2.xml";

        /// <summary>
        /// Snapshot of the last memory save that completed without an exception; null before then.
        /// </summary>
        private byte[] _memory;

        #endregion Fields

        #region Constructors

        public LantavoFileAndMemoryPersistor(string filePath)
        {
            _memory = null;
            FilePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
        }

        #endregion Constructors

        #region Properties

        public string FilePath { get; }

        #endregion Properties

        #region Methods

        public bool TrySaveToMemory(Action<MemoryStream> action)
            => TryExecute(() => new MemoryStream(), AssignToMemory(action));

        /// <summary>
        /// Before any save, _memory is null, so the MemoryStream constructor throws inside
        /// TryExecute and this returns false.
        /// </summary>
        public bool TryLoadFromMemory(Action<MemoryStream> action)
            => TryExecute(() => new MemoryStream(_memory), action);

        public bool TrySaveToFile(Action<FileStream> action)
            => TryExecute(() => new FileStream(FilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None),
                action);

        /// <summary>
        /// Standard and Advanced modes read fixed relative file names, resolved against the current
        /// directory. A null or any other mode reads FilePath. The path that was tried is returned
        /// with the flag, so callers can report which file was used.
        /// </summary>
        public Tuple<bool, string> TryLoadFromFile(Action<FileStream> action, LantavoUserInterfaceMode? userInterfaceMode)
        {
            var filePath = userInterfaceMode switch
            {
                LantavoUserInterfaceMode.Standard => FILE_PATH_STANDARD,
                LantavoUserInterfaceMode.Advanced => FILE_PATH_ADVANCED,
                _ => FilePath
            };

            return Tuple.Create(TryExecute(() => new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read),
                action), filePath);
        }

        /// <summary>
        /// CallerMemberName fills in the public method's name for the trace. A missing file is
        /// traced only at warning level; every other exception uses the default tracing overload.
        /// </summary>
        private static bool TryExecute<TStream>(Func<TStream> streamConstructor, Action<TStream> action,
            [CallerMemberName] string callerMemberName = null)
            where TStream : Stream
        {
            var result = false;

            try
            {
                using (var stream = streamConstructor.Invoke())
                    action?.Invoke(stream);

                // Reached only if opening, the action and disposal all succeeded.
                result = true;
            }
            catch (FileNotFoundException ex)
            { LantavoTracer.TraceExceptionMessageAndType(LantavoTraceLevels.Warnings, ex, "Thrown during {0} execution.", callerMemberName); }
            catch (Exception ex)
            { LantavoTracer.TraceExceptionMessageAndType(ex, "Thrown during {0} execution.", callerMemberName); }

            return result;
        }

        private Action<MemoryStream> AssignToMemory(Action<MemoryStream> action)
            => stream =>
            {
                action?.Invoke(stream);
                // ToArray copies the whole buffer regardless of Position, so the action need not
                // rewind the stream.
                _memory = stream.ToArray();
            };

        #endregion Methods
    }
}
