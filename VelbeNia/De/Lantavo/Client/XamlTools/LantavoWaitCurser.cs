using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>
    /// Shows the wait cursor from construction until disposal (nested ones keep it until the last
    /// ends); optionally runs an action at the start and one at the end.
    /// </summary>
    public sealed class LantavoWaitCurser : IDisposable
    {
        private static int _count;
        private readonly Action _onEnd;
        private bool _disposed;

        public LantavoWaitCurser()
            : this(null, null)
        {
        }

        public LantavoWaitCurser(Action onStart, Action onEnd)
        {
            _onEnd = onEnd;
            onStart?.Invoke();
            if (Interlocked.Increment(ref _count) == 1)
                SetOverrideCursor(Cursors.Wait);
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            if (Interlocked.Decrement(ref _count) == 0)
                SetOverrideCursor(null);
            _onEnd?.Invoke();
        }

        private static void SetOverrideCursor(Cursor cursor)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
                return;
            if (dispatcher.CheckAccess())
                Mouse.OverrideCursor = cursor;
            else
                dispatcher.BeginInvoke(new Action(() => Mouse.OverrideCursor = cursor));
        }
    }

    /// <summary>A culture of the localization as item of culture lists; shows its native name.</summary>
    public class LantavoXamlCultureWrapper : De.Lantavo.Common.Localization.LantavoCultureWrapper
    {
        public LantavoXamlCultureWrapper(De.Lantavo.Common.Localization.LantavoCultureWrapper cultureWrapper)
            : base(cultureWrapper)
        {
        }

        public override string ToString() => Culture.NativeName;
    }

    /// <summary>Saves and loads a state to a file and to memory (window layouts).</summary>
    public interface ILantavoFileAndMemoryPersistor
    {
        string FilePath { get; }
        bool TrySaveToMemory(Action<System.IO.MemoryStream> action);
        bool TryLoadFromMemory(Action<System.IO.MemoryStream> action);
        bool TrySaveToFile(Action<System.IO.FileStream> action);
        Tuple<bool, string> TryLoadFromFile(Action<System.IO.FileStream> action, LantavoUserInterfaceMode? userInterfaceMode);
    }
}
