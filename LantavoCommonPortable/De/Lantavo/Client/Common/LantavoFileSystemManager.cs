/*
 * Tracks removable, ready drives and creates local file-system modules for mailboxes. Initialize
 * starts two WMI watchers that poll every two seconds for disk-partition links appearing or
 * disappearing, then fills RemovableStorageDevices from the drives present. Each watcher event
 * calls UpdateRootDirectories, which reconciles that collection with the current drive list and
 * raises DevicesChanged when it changed. The collection instance is created once and edited in
 * place, so consumers see changes through its own collection events or DevicesChanged. Dispose
 * stops and releases both watchers.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Provides the basic functions for accessing and browsing the filesystem on the device.
    /// </summary>
    public sealed class LantavoFileSystemManager : ILantavoFileSystemManager, INotifyPropertyChanged, IDisposable
    {
        private WqlEventQuery _queryCreation;
        private WqlEventQuery _queryDeletion;
        /// <summary>
        /// The watchers are created in Initialize and set back to null in Dispose, which checks
        /// them for null, so a manager that was never initialized disposes without error.
        /// </summary>
        private ManagementEventWatcher _managementEventWatcherCreation;
        private ManagementEventWatcher _managementEventWatcherDeletion;

        #region properties

        private bool _initialized;
        /// <summary>
        /// Flag that indicates if the <see cref="LantavoFileSystemManager"/> is initialized.
        /// </summary>
        public bool Initialized
        {
            get { return _initialized; }
            private set
            {
                if (_initialized == value)
                {
                    return;
                }
                _initialized = value;
                OnPropertyChanged(InitializedPropertyName);    
            }
        }
        public const string InitializedPropertyName = "Initialized";

        private ObservableCollection<ILantavoDirectoryInfo> _removableStorageDevices;
        /// <summary>
        /// List of the connected drives on the device that are removable and ready.
        /// </summary>
        public ObservableCollection<ILantavoDirectoryInfo> RemovableStorageDevices
        {
            get { return _removableStorageDevices; }
            private set
            {
                // Compares references, so assigning the same collection instance raises nothing;
                // only the constructor uses this setter.
                if (ReferenceEquals(_removableStorageDevices, value))
                {
                    return;
                }
                _removableStorageDevices = value;
                OnPropertyChanged(RemovableStorageDevicesPropertyName);
            }
        }
        public const string RemovableStorageDevicesPropertyName = "RemovableStorageDevices";

        #endregion
        #region constructor(s) and destructor(es)

        public LantavoFileSystemManager()
        {
            Initialized = false;
            RemovableStorageDevices=new ObservableCollection<ILantavoDirectoryInfo>();
        }

        #endregion
        #region methods

        /// <summary>
        /// Creates a new instance of a <see cref="ILantavoMailboxModule"/> of type <see cref="LantavoFileSystemModule"/> related to the given mailbox information.
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown if the given mailbox information is null.</exception>
        /// <param name="mailboxInfo">Mailbox information to relate the module instance to.</param>
        /// <returns>Instance of a module of type <see cref="LantavoFileSystemModule"/>.</returns>
        public ILantavoMailboxModule CreateMailboxModule(LantavoMailboxInfo mailboxInfo)
        {
            if (mailboxInfo == null)
            {
                throw new ArgumentNullException("mailboxInfo");
            }
            // Only local mailboxes are accepted; the manager itself does not need to be
            // initialized to create a module.
            if(!mailboxInfo.IsLocal)
            {
                throw new ArgumentException("Mailbox type isn't local.");
            }

            // Each call builds and initializes a new module, so the module's own
            // already-initialized check never trips here.
            var LantavoFileSystemModule = new LantavoFileSystemModule(mailboxInfo);
            LantavoFileSystemModule.Initialize();

            return LantavoFileSystemModule;     
        }

        /// <summary>
        /// Initializes the <see cref="LantavoFileSystemManager"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the module is already initialized.</exception>
        public void Initialize()
        {
            // A second call throws; Initialized is set true only after both watchers start and the
            // list is filled, so an exception on the way leaves it false.
            if (Initialized)
            {
                throw new InvalidOperationException("Module is already initialized.");
            }
           //USB Creation Event-------------------------------------------------------------------------------------------------------------
           _queryCreation = new WqlEventQuery { EventClassName = "__InstanceCreationEvent", WithinInterval = TimeSpan.FromSeconds(2), Condition = @"TargetInstance ISA 'Win32_DiskDriveToDiskPartition'" };
           // The query matches creation of Win32_DiskDriveToDiskPartition instances, which WMI
           // polls for at the two-second WithinInterval, so notifications can lag a plugged-in
           // drive by about that long.
           _managementEventWatcherCreation = new ManagementEventWatcher(_queryCreation);
           _managementEventWatcherCreation.EventArrived += USBEventArrived_Creation;
           // EventArrived handlers run on a thread of the watcher, not on the thread that called
           // Initialize.
           _managementEventWatcherCreation.Start();
            //USB Deletion Event-------------------------------------------------------------------------------------------------------------
            _queryDeletion = new WqlEventQuery { EventClassName = "__InstanceDeletionEvent", WithinInterval = TimeSpan.FromSeconds(2), Condition = @"TargetInstance ISA 'Win32_DiskDriveToDiskPartition'  " };
            _managementEventWatcherDeletion = new ManagementEventWatcher(_queryDeletion);
            _managementEventWatcherDeletion.EventArrived += USBEventArrived_Deletion;
            _managementEventWatcherDeletion.Start();

            // The initial list follows the order of DriveInfo.GetDrives and is keyed by
            // drive.Name, which is the drive's root path.
            foreach (var drive in GetAllRemovableDevices())
            {
                RemovableStorageDevices.Add(new LantavoDirectoryInfo(drive.Name));
            }
            Initialized = true;              
        }

        #region usb-creation

        internal void USBEventArrived_Creation(object sender, EventArrivedEventArgs e)
        {
            UpdateRootDirectories();
        }

        #endregion

        #region usb-deletion

        internal void USBEventArrived_Deletion(object sender, EventArrivedEventArgs e)
        {
            UpdateRootDirectories();
        }

        #endregion

        /// <summary>
        /// Reconciles RemovableStorageDevices with the drives present now in two passes: it drops
        /// entries whose drive vanished, then inserts new drives. Entries are matched by comparing
        /// each entry's Name to the drive's root path, ignoring case.
        /// </summary>
        private void UpdateRootDirectories()
        {
            // This is a lazy query, so every lookup below re-reads the drive list rather than
            // using one snapshot.
            var allRemovableDevices = GetAllRemovableDevices();
            var modified = false;

            // Iterates a copy because Remove changes the collection, which would break enumeration
            // of the live one.
            foreach (var oldDrive in RemovableStorageDevices.ToList())
            {
                var result = allRemovableDevices.FirstOrDefault(x => x.RootDirectory.FullName.Equals(oldDrive.Name, StringComparison.OrdinalIgnoreCase));
                if (result == null)
                {
                    RemovableStorageDevices.Remove(oldDrive);
                    modified = true;
                }
            }

            // counter is the drive's position in the current drive list, so a new drive is
            // inserted where GetDrives lists it. Example: entries [E:\] and drives [D:\, E:\]
            // insert D:\ at 0, then E:\ matches at 1, giving [D:\, E:\].
            var counter = 0;
            foreach (var drive in allRemovableDevices)
            {
                var result = RemovableStorageDevices.FirstOrDefault(x => x.Name.Equals(drive.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase));
                if (result == null)
                {
                    RemovableStorageDevices.Insert(counter, new LantavoDirectoryInfo(drive.RootDirectory.FullName));
                    modified = true;
                }

                // Advances for every drive, found or inserted, so later insert positions stay
                // aligned with the drive list.
                counter += 1;
            }

            // DevicesChanged fires at most once per update, and only when an entry was removed or
            // added.
            if (modified)
            {
                OnDevicesChanged();
            }
        }

        /// <summary>
        /// Get all attached devices on the computer that are removable and ready.
        /// </summary>
        /// <returns>List of <see cref="System.IO.DriveInfo"/>.</returns>
        private static IEnumerable<DriveInfo> GetAllRemovableDevices()
        {
            // Drives without ready media, such as an empty card reader slot, are left out until
            // IsReady turns true.
            return DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Removable && x.IsReady);
        }

        /// <summary>
        /// Event if the device list has been changed.
        /// </summary>
        public event EventHandler DevicesChanged;

        private void OnDevicesChanged()
        {
            DevicesChanged?.Invoke(this, new EventArgs());
        }

        #region INotifyPropertyChanged Implementation

        /// <summary>
        /// Event if a property has been changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
        #endregion
        #region shutdown-method

        private bool _disposed = false;

        private void Dispose(bool disposing)
        {
            // _disposed makes repeated Dispose calls do nothing.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Free any other managed objects here.
                    if (_managementEventWatcherCreation != null)
                    {
                        // Each watcher is stopped before its handler is detached and it is
                        // disposed, then the field is nulled so it is never released twice.
                        _managementEventWatcherCreation.Stop();
                        _managementEventWatcherCreation.EventArrived -= USBEventArrived_Creation;
                        _managementEventWatcherCreation.Dispose();
                        _managementEventWatcherCreation = null;
                    }

                    if (_managementEventWatcherDeletion != null)
                    {
                        _managementEventWatcherDeletion.Stop();
                        _managementEventWatcherDeletion.EventArrived -= USBEventArrived_Deletion;
                        _managementEventWatcherDeletion.Dispose();
                        _managementEventWatcherDeletion = null;
                    }
                }

                _disposed = true;
            }
        }


        public void Dispose()
        {
            // Initialized stays true after disposal, so calling Initialize again throws rather
            // than restarting the watchers.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
