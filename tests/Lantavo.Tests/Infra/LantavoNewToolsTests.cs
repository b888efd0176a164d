/*
 * These tests cover LantavoNewTools: saving an object to an XML file and loading it back, recovery
 * from a backup when the file is damaged, SHA-512 and MD5 file checksums, and deep cloning. They
 * also check the counter expansion of LantavoMailboxInfo.ExpandNamingSchema. Each test gets its
 * own temp folder, created in the constructor and deleted in Dispose.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Xunit;

namespace Lantavo.Tests.Infra
{
    public class LantavoNewToolsTests : IDisposable
    {
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "lantavo-newtools-" + Guid.NewGuid().ToString("N"));

        public LantavoNewToolsTests()
        {
            Directory.CreateDirectory(_directory);
        }

        public void Dispose()
        {
            // An IOException during cleanup is ignored, so a file still held open does not fail
            // the test.
            try { Directory.Delete(_directory, true); } catch (IOException) { }
        }

        [Fact]
        public void SavedFileIsRecoveredFromBackupWhenCorrupted()
        {
            string path = Path.Combine(_directory, "reader.xml");
            LantavoNewTools.ToFile(path, new LantavoReaderModule { Name = "first" });
            // After the second save, the content of the first one is still available as a backup,
            // which is what the recovery below returns.
            LantavoNewTools.ToFile(path, new LantavoReaderModule { Name = "second" });
            Assert.Equal("second", LantavoNewTools.FromFile<LantavoReaderModule>(path).Name);

            File.WriteAllText(path, "<broken");

            // Once the file holds unreadable XML, FromFile returns the backup's content. The
            // second read gets the same result, so the recovery still works after it has been used
            // once.
            Assert.Equal("first", LantavoNewTools.FromFile<LantavoReaderModule>(path).Name);
            Assert.Equal("first", LantavoNewTools.FromFile<LantavoReaderModule>(path).Name);
        }

        [Fact]
        public void MissingFileWithoutBackupThrows()
        {
            // When there is neither a file nor a backup, FromFile throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => LantavoNewTools.FromFile<LantavoReaderModule>(Path.Combine(_directory, "none.xml")));
        }

        [Fact]
        public void FileChecksumIsTheBase64Sha512OfTheContent()
        {
            string path = Path.Combine(_directory, "data.bin");
            File.WriteAllText(path, "abc");
            // File.WriteAllText writes UTF-8 without a byte order mark, so the file holds exactly
            // the bytes being hashed here.
            Assert.Equal(Convert.ToBase64String(SHA512.HashData(Encoding.UTF8.GetBytes("abc"))), LantavoNewTools.CalculateFileChecksumSHA512(path));
        }

        [Fact]
        public void Md5FileChecksumIsTheBase64Md5OfTheContent()
        {
            string path = Path.Combine(_directory, "data.bin");
            File.WriteAllText(path, "abc");
            Assert.Equal(Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes("abc"))), LantavoNewTools.CalculateFileChecksumMD5(path));
        }

        [Fact]
        public void DeepCloneCopiesTheDataContract()
        {
            var source = new LantavoReaderModule { Name = "reader" };
            LantavoReaderModule clone = source.DeepClone();
            Assert.NotSame(source, clone);
            Assert.Equal("reader", clone.Name);
        }

        /// <summary>
        /// For "scan####" and 7, the counter is padded to four digits, giving "scan0007". For
        /// "scan##" and 123, three digits do not fit into two marks, so the name is "scan123" and
        /// the schema widens to "scan###". A schema without marks is returned unchanged, and an
        /// empty schema is returned when no widening is needed.
        /// </summary>
        [Theory]
        [InlineData("scan####", 7, "scan0007", "")]
        [InlineData("scan##", 123, "scan123", "scan###")]
        [InlineData("plain", 5, "plain", "")]
        public void NamingSchemaExpandsTheCounter(string schema, int counter, string expectedName, string expectedSchema)
        {
            var (name, widenedSchema) = LantavoMailboxInfo.ExpandNamingSchema(schema, counter);
            Assert.Equal(expectedName, name);
            Assert.Equal(expectedSchema, widenedSchema);
        }
    }
}
