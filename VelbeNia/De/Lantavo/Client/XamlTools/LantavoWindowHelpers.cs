using System;
using System.Linq;
using System.Windows;
using Microsoft.Win32;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>One window of a type at a time: created (or brought to front) and closed by type.</summary>
    public static class LantavoWindowSingleton<TWindow> where TWindow : Window, new()
    {
        private static TWindow _window;

        /// <summary>Shows the window of this type (creating it if there is none) with the owner, and activates it if asked.</summary>
        public static TWindow CreateOrActivate(bool activate, Window owner)
        {
            if (_window == null)
            {
                _window = new TWindow { Owner = owner };
                _window.Closed += (s, e) => { if (ReferenceEquals(_window, s)) _window = null; };
                _window.Show();
            }
            else if (!_window.IsVisible)
            {
                _window.Show();
            }

            if (activate)
                _window.Activate();
            return _window;
        }

        /// <summary>Closes the window of this type if there is one.</summary>
        public static void Close()
        {
            var window = _window;
            _window = null;
            window?.Close();
        }
    }

    /// <summary>Asks the user for a file name to open or to save.</summary>
    public static class LantavoFileNameDialog
    {
        /// <summary>The file chosen to open, or null if the user cancelled.</summary>
        public static string GetOpenFileName(string title, string filter, Window owner)
        {
            var dialog = new OpenFileDialog { Title = title, Filter = filter, CheckFileExists = true, Multiselect = false };
            return dialog.ShowDialog(owner) == true ? dialog.FileName : null;
        }

        /// <summary>The file chosen to save to, or null if the user cancelled.</summary>
        public static string GetSaveFileName(string title, string filter, Window owner)
        {
            var dialog = new SaveFileDialog { Title = title, Filter = filter, OverwritePrompt = true };
            return dialog.ShowDialog(owner) == true ? dialog.FileName : null;
        }
    }

    /// <summary>The colour theme of the windows: a resource dictionary each window merges when it loads.</summary>
    public static class LantavoThemeSelector
    {
        /// <summary>The dictionary of the current theme; none means the default look.</summary>
        public static ResourceDictionary CurrentThemeDictionary { get; set; }

        /// <summary>Merges the current theme into the window's resources (once) and drops another theme merged before.</summary>
        public static void ApplyCurrentThemeDictionary(FrameworkElement element)
        {
            if (element == null)
                return;
            var merged = element.Resources.MergedDictionaries;
            foreach (var old in merged.Where(d => d.Contains(ThemeMarkerKey) && !ReferenceEquals(d, CurrentThemeDictionary)).ToList())
                merged.Remove(old);
            if (CurrentThemeDictionary != null && !merged.Contains(CurrentThemeDictionary))
            {
                CurrentThemeDictionary[ThemeMarkerKey] = true;
                merged.Add(CurrentThemeDictionary);
            }
        }

        private const string ThemeMarkerKey = nameof(LantavoThemeSelector);
    }
}
