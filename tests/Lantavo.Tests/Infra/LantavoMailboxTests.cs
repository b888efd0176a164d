/*
 * Checks mailbox models: a password kept only in encrypted form that survives the copy
 * constructor, a sort order that puts the removable-storage mailbox ahead of the named mailboxes,
 * and mailbox objects that are equal when mailbox id and path match.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Xunit;

namespace Lantavo.Tests.Infra
{
    public class LantavoMailboxTests
    {
        [Fact]
        public void MailboxPasswordIsStoredEncryptedAndSurvivesACopy()
        {
            var mailbox = new LantavoMailboxInfo(1, "Scans", true, default(LantavoMailboxGroup), "scan####") { Password = "s3cret" };
            Assert.False(string.IsNullOrEmpty(mailbox.EncryptedPassword));
            // The plain password must not appear inside its encrypted form.
            Assert.DoesNotContain("s3cret", mailbox.EncryptedPassword);

            var copy = new LantavoMailboxInfo(mailbox);
            Assert.Equal("s3cret", copy.Password);
            Assert.Equal("scan####", copy.NamingSchema);
            // The display path is built from the mailbox name "Scans".
            Assert.Equal("\\Mailbox\\Scans", copy.DisplayFullPath);
        }

        [Fact]
        public void MailboxesSortRemovableStorageFirstThenByName()
        {
            var list = new ObservableCollection<LantavoMailboxInfo>
            {
                new LantavoMailboxInfo(3, "b-share", false, default(LantavoMailboxGroup), "x#"),
                new LantavoMailboxInfo(LantavoMailboxInfo.RemovableStorageDeviceMailboxTypeId, "z-stick", true, default(LantavoMailboxGroup), "x#"),
                new LantavoMailboxInfo(2, "a-share", false, default(LantavoMailboxGroup), "x#"),
            };

            list.ReorderCollection(LantavoMailboxInfo.CreateSortKey, false, false);

            // The removable-storage type id sorts first despite its "z" name; the others follow by
            // name, a before b.
            Assert.Equal(new[] { "z-stick", "a-share", "b-share" }, list.Select(m => m.DisplayName));
        }

        [Fact]
        public void MailboxObjectsAreEqualByMailboxAndPath()
        {
            var a = new LantavoMailboxObject(4, "/in/a.pdf", 10, "in/a.pdf", true, false, null, "a.pdf");
            // Same mailbox id 4 and path as a but different size, date and names: still equal,
            // with the same hash code.
            var sameKey = new LantavoMailboxObject(4, "/in/a.pdf", 99, "other", true, false, DateTime.Now, "other");
            var otherBox = new LantavoMailboxObject(5, "/in/a.pdf", 10, "in/a.pdf", true, false, null, "a.pdf");

            Assert.Equal(a, sameKey);
            Assert.Equal(a.GetHashCode(), sameKey.GetHashCode());
            Assert.NotEqual(a, otherBox);

            // Afterwards otherBox equals sameKey although its mailbox id was 5, so the mailbox id
            // and path are copied along with size and names.
            otherBox.CopyContentFrom(sameKey);
            Assert.Equal(sameKey, otherBox);
            Assert.Equal(99, otherBox.Size);
            Assert.Equal("other", otherBox.DisplayName);
        }
    }
}
