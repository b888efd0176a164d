/*
 * Holds one installed printer for binding and raises PropertyChanged only when a different
 * instance is assigned.
 */
using De.Lantavo.Common;
using De.Lantavo.Printer;
using System.ComponentModel;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
  public sealed class LantavoSetupPrinterWizardInstalledPrinterHolder : INotifyPropertyChanged
  {
    private LantavoInstalledPrinter _installedPrinter;

    /// <summary>
    /// Matches the property name, so listeners filtering on it receive "InstalledPrinter".
    /// </summary>
    public const string InstalledPrinterPropertyName = "InstalledPrinter";

    /// <summary>
    /// Ruft den installierten Drucker ab oder legt ihn fest.
    /// </summary>
    public LantavoInstalledPrinter InstalledPrinter {
      get {
        return _installedPrinter;
      }

      set {
        // Assigning the value already held raises no event.
        if (_installedPrinter != value) {
          _installedPrinter = value;
          OnPropertyChanged(InstalledPrinterPropertyName);
        }
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string propertyName) => LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
  }
}
