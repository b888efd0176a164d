/*
 * Builds a list of scanner descriptions from XML files in the subfolders of a given directory,
 * resolves their resource and ICC paths, and marks each by whether the Windows registry holds a
 * driver whose DriverDesc matches its device name. Initialize must run once: it checks the
 * directory, makes it absolute, reads the scanners, and only then sets Initialized. The static
 * CheckAllScanner re-checks a supplied list against the registry later and reports whether any
 * Installed value changed. Both paths share CheckDriverInstallationReg. On platforms other than
 * Windows, the list stays empty and CheckAllScanner returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Microsoft.Win32;

using De.Lantavo.Common.Model;

namespace De.Lantavo.Common.Components
{
    public sealed class LantavoScannerListManager : ILantavoScannerListManager
    {
        /// <summary>
        /// The key under HKEY_LOCAL_MACHINE whose numbered subkeys carry the DriverDesc values that
        /// are compared with scanner device names.
        /// </summary>
        private const string IMAGING_DEVICE_REGISTRY_KEY = @"SYSTEM\CurrentControlSet\Control\Class\{6bdd1fc6-810f-11d0-bec7-08002be2092f}";
        /// <summary>
        /// Set by Initialize before ReadAvailableScanners runs, because the read walks this
        /// directory.
        /// </summary>
        private string _staticScannerDirectory;
        /// <summary>
        /// AvailableScanners hands out this list itself, so readers see the entries that
        /// ReadAvailableScanners cleared and refilled.
        /// </summary>
        private readonly List<LantavoScannerInfo> _availableScannerInfos = new List<LantavoScannerInfo>();

        /// <summary>
        /// Becomes true only after the scanner read finishes without throwing, so a failed
        /// Initialize leaves it false and the call may be repeated.
        /// </summary>
        public bool Initialized { get; private set; }

        public IEnumerable<LantavoScannerInfo> AvailableScanners
        {
            get { return _availableScannerInfos; }
        }

        public void Initialize(string sourceDirectory)
        {
            // A second call throws even with a different directory, so the list is read at most
            // once per instance.
            if(Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonAlreadyInitialized, GetType().FullName));
            }

            _staticScannerDirectory = sourceDirectory ?? throw new ArgumentNullException(nameof(sourceDirectory));

            if(!Directory.Exists(_staticScannerDirectory))
            {
                // A path that exists only as a file, or not at all, fails here before any reading
                // starts.
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("\"{0}\" not a valid path", _staticScannerDirectory));
            }

            // Turns a relative path into an absolute one, e.g. "scanners" with working directory
            // C:\app becomes C:\app\scanners, so the combined resource paths are absolute.
            _staticScannerDirectory = new FileInfo(_staticScannerDirectory).FullName;

            // May throw LantavoSingletonCannotBeInitializedException on a bad scanner file, which
            // skips the next line.
            ReadAvailableScanners();

            Initialized = true;
        }

        /// <summary>
        /// Returns true when at least one entry's Installed value was changed. A null or empty
        /// list, a platform other than Windows, or a registry key that cannot be opened all give
        /// false. Exceptions are traced and swallowed, so entries updated before the failure keep
        /// their new value and the flag gathered so far is returned.
        /// </summary>
        public static bool CheckAllScanner(IList<LantavoScannerInfo> availableScannerInfos)
        {
            bool anyChanged = false;

            try
            {
                if(RuntimeInformation.IsOSPlatform(OSPlatform.Windows) &&
                   availableScannerInfos != null &&
                   availableScannerInfos.Count > 0)
                {
                    RegistryKey imagingDeviceRegistryKey = LantavoSystemToolPortable.LantavoRegistry.GetLocalMachineRegistryKey(IMAGING_DEVICE_REGISTRY_KEY);

                    if(imagingDeviceRegistryKey != null)
                    {
                        foreach(LantavoScannerInfo scannerInfo in availableScannerInfos)
                        {
                            // Entries without a device name are skipped and keep their current
                            // Installed value, while ReadAvailableScanners marks such entries
                            // HasDriver.
                            if(string.IsNullOrWhiteSpace(scannerInfo.ScannerDescription.DeviceName))
                            {
                                continue;
                            }

                            LantavoInstalled installed = CheckDriverInstallationReg(scannerInfo.ScannerDescription.DeviceName, imagingDeviceRegistryKey)
                                ? LantavoInstalled.HasDriver
                                : LantavoInstalled.NoDriverFound;

                            // Only a real change counts: HasDriver found again leaves the flag
                            // untouched.
                            if(scannerInfo.Installed != installed)
                            {
                                scannerInfo.Installed = installed;
                                anyChanged = true;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return anyChanged;
        }

        /// <summary>
        /// Walks each immediate subfolder, reads every XML file's header, and deserializes only the
        /// files whose header names no reader module. Each result gets its paths resolved and its
        /// driver state set before it is added. The registry key is opened once, and if it is null
        /// every named device ends up NoDriverFound.
        /// </summary>
        private void ReadAvailableScanners()
        {
            if(RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                RegistryKey imagingDeviceRegistryKey = LantavoSystemToolPortable.LantavoRegistry.GetLocalMachineRegistryKey(IMAGING_DEVICE_REGISTRY_KEY);

                // Emptied first so the list holds only the results of this read.
                _availableScannerInfos.Clear();

                // Only top-level subfolders are searched, so XML files lying directly in the
                // source directory are not read.
                foreach(string directoryName in Directory.GetDirectories(_staticScannerDirectory, "*.*", SearchOption.TopDirectoryOnly))
                {
                    foreach(string nestedFile in LantavoNewTools.EnumerateFiles(directoryName, ".xml").ToArray())
                    {
                        try
                        {
                            LantavoHeader header = LantavoXmlManager.GetXmlHeader(nestedFile);

                            LantavoScannerInfo scannerInfo = null;

                            // Backward compatiblity
                            if(string.IsNullOrEmpty(header?.ReaderModule?.Name))
                            {
                                // The null-conditional chain treats a missing header like one
                                // without a reader module name, so such files are still
                                // deserialized; files whose header names a module leave
                                // scannerInfo null and are skipped.
                                scannerInfo = LantavoXmlManager.XmlToEntity<LantavoScannerInfo>(nestedFile,
                                                                                        new XmlSerializer(typeof(LantavoScannerInfo)));
                            }

                            if(scannerInfo != null)
                            {
                                if(!string.IsNullOrWhiteSpace(scannerInfo.ResourceDirectory))
                                {
                                    // A relative value is resolved against the scanner's own
                                    // folder, e.g. folder C:\s\A with "res" gives C:\s\A\res;
                                    // Path.Combine keeps an absolute value as it is.
                                    scannerInfo.ResourceDirectory = Path.Combine(directoryName, scannerInfo.ResourceDirectory);
                                }
                                else
                                {
                                    // With no resource directory given, the scanner's folder
                                    // serves as one.
                                    scannerInfo.ResourceDirectory = directoryName;
                                }

                                if(!string.IsNullOrWhiteSpace(scannerInfo.IccFile))
                                {
                                    // Resolved against the resource directory already made
                                    // absolute above, so this step must come after it: "x.icc"
                                    // becomes C:\s\A\res\x.icc.
                                    scannerInfo.IccFile = Path.Combine(scannerInfo.ResourceDirectory, scannerInfo.IccFile);
                                }

                                if(!string.IsNullOrWhiteSpace(scannerInfo.ScannerDescription.DeviceName))
                                {
                                    scannerInfo.Installed = CheckDriverInstallationReg(scannerInfo.ScannerDescription.DeviceName,
                                                                                       imagingDeviceRegistryKey)
                                        ? LantavoInstalled.HasDriver
                                        : LantavoInstalled.NoDriverFound;
                                }
                                else
                                {
                                    // A scanner that names no device is treated as needing no
                                    // driver check and counts as installed.
                                    scannerInfo.Installed = LantavoInstalled.HasDriver;
                                }

                                _availableScannerInfos.Add(scannerInfo);
                            }
                        }
                        catch(System.Runtime.Serialization.SerializationException ex)
                        {
                            // Ends the whole read; entries added before this file stay in the
                            // list, but Initialized stays false. Exception types not caught here
                            // pass up unwrapped.
                            throw new LantavoSingletonCannotBeInitializedException(ex);
                        }
                        catch(ArgumentNullException ex)
                        {
                            // The file path is traced before wrapping, because the wrapped
                            // exception alone does not name the failing file.
                            LantavoTracer.TraceInfo(LantavoCommonResource.ScannerInfoXmlNotValid, nestedFile);
                            throw new LantavoSingletonCannotBeInitializedException(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks through the parent key's subkeys for one whose DriverDesc equals the device name,
        /// ignoring case, and stops at the first match. A null parent key or any exception gives
        /// false, after tracing.
        /// </summary>
        private static bool CheckDriverInstallationReg(string deviceName, RegistryKey parentKey)
        {
            bool foundDriver = false;

            try
            {
                if(parentKey != null)
                {
                    foreach(string subKeyName in parentKey.GetSubKeyNames())
                    {
                        // Only subkeys with numeric names are examined: "0000" parses and is
                        // opened, while a name such as "Properties" is skipped.
                        if(int.TryParse(subKeyName, out _))
                        {
                            string deviceDesc = (string)parentKey.OpenSubKey(subKeyName).GetValue("DriverDesc");

                            // An ordinal, case-insensitive compare, so "Scanner X" matches
                            // "SCANNER x".
                            if(deviceDesc != null && string.Equals(deviceDesc, deviceName, StringComparison.OrdinalIgnoreCase))
                            {
                                foundDriver = true;
                                break;
                            }
                        }
                    }

                    if(foundDriver)
                    {
                        LantavoTracer.TraceInfo(@"Found driver for ""{0}"".", deviceName);
                    }
                    else
                    {
                        LantavoTracer.TraceInfo(@"No driver found for ""{0}"".", deviceName);
                    }
                }
                else
                {
                    LantavoTracer.TraceInfo("No image devices found.");
                }
            }
            catch(Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return foundDriver;
        }
    }
}
