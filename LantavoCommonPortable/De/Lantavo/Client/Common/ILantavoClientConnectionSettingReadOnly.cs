/*
 * Read-only view of one server connection: host, port, MAC address, security and transfer options,
 * template settings and online state. The getters are read-only, but INotifyPropertyChanged allows
 * values to change behind the view and be reported.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    public interface ILantavoClientConnectionSettingReadOnly : INotifyPropertyChanged
    {
        string DisplayName { get; }
        LantavoClientConnectionType ClientConnectionType { get; }
        string ServerHost { get; }
        uint ServerPort { get; }
        byte[] ServerMacAddress { get; }
        bool UseSecuredConnection { get; }
        bool UseClientCredentialTypeWindows { get; }
        LantavoLocalFileTransmissionMode LocalFileTransmissionMode { get; }
        ObservableCollection<LantavoClientTemplateSetting> TemplateSettings { get; }

        bool WorkingOffline { get; }

        string SoftwareVersion { get; }

        bool IsColor { get; }

        /// <summary>
        /// Online and connectable are separate flags, so either can be set without the other.
        /// </summary>
        bool ServerIsOnline { get; }

        bool ServerIsConnectable { get; }
    }
}
