/*
 * Checks the setup of LantavoScannerListManager. Initialize on an existing folder marks the
 * manager initialized and may be called only once. Here it leaves the scanner list empty even with
 * a scanner definition present. A folder that does not exist is rejected with ArgumentException,
 * and the manager stays uninitialized.
 */
using System;
using System.IO;
using De.Lantavo.Common.Components;
using Xunit;

namespace Lantavo.Tests.Components
{
    public class LantavoScannerListManagerTests
    {
        [Fact]
        public void OffWindowsTheScannerListIsEmpty()
        {
            var dir = Directory.CreateTempSubdirectory("lantavo-scanners-").FullName;
            try
            {
                // A scanner folder with a definition: only read where the imaging-device registry exists.
                Directory.CreateDirectory(Path.Combine(dir, "Scanner A"));
                File.WriteAllText(Path.Combine(dir, "Scanner A", "scanner.xml"), "<LantavoScannerInfo />");
                var manager = new LantavoScannerListManager();

                manager.Initialize(dir);

                Assert.True(manager.Initialized);
                Assert.Empty(manager.AvailableScanners);
                // A second Initialize throws InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => manager.Initialize(dir));
            }
            finally
            {
                // The temporary folder is removed even when an assertion fails.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void AFolderThatDoesNotExistIsRejected()
        {
            var manager = new LantavoScannerListManager();

            // The folder name is a new GUID under the temp path, so it does not exist.
            Assert.Throws<ArgumentException>(() => manager.Initialize(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())));
            Assert.False(manager.Initialized);
        }
    }
}
