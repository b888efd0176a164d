/*
 * These tests round-trip roles, users and accounting items through CSV files with
 * LantavoImportExportTools. A to-line converter turns each object into one line, given a column
 * separator and a list separator, and TryExportToCsv writes those lines. TryImportFromCsv reads
 * them back through a from-line converter that returns the object together with a warning flag.
 * References are resolved by display name: roles look up their features through a lookup function,
 * and users look up their roles, which is why roles are always imported first. The cases cover
 * separators inside values, absent secrets and names, malformed lines, unknown roles and a
 * canceled export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Model;
using Xunit;

namespace Lantavo.Tests.Components
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own temp folder, and
    /// Dispose removes it with its contents.
    /// </summary>
    public sealed class LantavoImportExportToolsTests : IDisposable
    {
        /// <summary>
        /// CreateTempSubdirectory creates a new, uniquely named folder whose name starts with the
        /// prefix.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("lantavo-csv-").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Secret and Salt are also assigned crosswise to the client fields, so the checks can tell
        /// whether server and client columns were kept apart.
        /// </summary>
        private static readonly byte[] Secret = { 0x01, 0xAB, 0xFF };
        private static readonly byte[] Salt = { 0x10, 0x20 };

        [Fact]
        public void UsersRolesAndAccountingItemsRoundTripThroughCsv()
        {
            // Features carry only a display name, because the role converter resolves them by that
            // name alone.
            var print = new LantavoFeature { DisplayName = "Print" };
            var scan = new LantavoFeature { DisplayName = "Scan" };
            var admin = new LantavoRole { DisplayName = "Admin", IsActive = true };
            admin.Features.Add(print);
            admin.Features.Add(scan);
            var user = new LantavoUser
            {
                DisplayName = "anna", Password = "pw", Email = "anna@example.org", FirstName = "Anna", LastName = "Berg, Dr.",
                Language = "de", CardNumber = "77", AllowAuthenticateByCard = true, IsActive = false,
                ServerAuthenticationSecret = Secret, ServerAuthenticationSalt = Salt,
                ClientAuthenticationSecret = Salt, ClientAuthenticationSalt = Secret,
            };
            user.Roles.Add(admin);

            // The feature lookup returns the original feature objects, so the imported role refers
            // to the same instances.
            var roles = RoundTrip(new[] { admin }, LantavoImportExportTools.ConvertRoleToLine,
                (l, a, b) => LantavoImportExportTools.ConvertRoleFromLine(l, a, b, n => new[] { print, scan }.FirstOrDefault(f => f.DisplayName == n)));
            // User roles are resolved against the imported roles, which lets the later Assert.Same
            // prove that a name maps to the imported object.
            var users = RoundTrip(new[] { user }, LantavoImportExportTools.ConvertUserToLine,
                (l, a, b) => LantavoImportExportTools.ConvertUserFromLine(l, a, b, n => roles.FirstOrDefault(r => r.DisplayName == n)));

            var role = Assert.Single(roles);
            Assert.Equal("Admin", role.DisplayName);
            Assert.Equal(new[] { "Print", "Scan" }, role.Features.Select(f => f.DisplayName));

            var u = Assert.Single(users);
            // LastName contains the comma column separator, and it still comes back whole.
            Assert.Equal(("anna", "pw", "anna@example.org", "Anna", "Berg, Dr.", "de", "77", true, false),
                (u.DisplayName, u.Password, u.Email, u.FirstName, u.LastName, u.Language, u.CardNumber, u.AllowAuthenticateByCard, u.IsActive));
            Assert.Equal(Secret, u.ServerAuthenticationSecret);
            // ClientAuthenticationSalt was set to Secret, so this check shows the client salt
            // column was not swapped with the client secret column.
            Assert.Equal(Secret, u.ClientAuthenticationSalt);
            Assert.Same(role, Assert.Single(u.Roles));

            var account = new LantavoAccountingItem { DisplayName = "project 7", Password = "pin", IsActive = false, ServerAuthenticationSecret = Secret, ServerAuthenticationSalt = Salt, ClientAuthenticationSecret = Salt, ClientAuthenticationSalt = Secret };
            // Accounting items take the same round trip without any lookup, because they hold no
            // references.
            var accounts = RoundTrip(new[] { account }, (a, x, y) => LantavoImportExportTools.ConvertAccountingItemToLine(a, x, y), LantavoImportExportTools.ConvertAccountingItemFromLine);
            var item = Assert.Single(accounts);
            Assert.Equal(("project 7", "pin", false), (item.DisplayName, item.Password, item.IsActive));
            Assert.Equal(Secret, item.ServerAuthenticationSecret);
            Assert.Equal(Salt, item.ServerAuthenticationSalt);
        }

        [Fact]
        public void UsersAndAccountsWithoutSecretsOrNamesAndRolesWithSeparatorsRoundTrip()
        {
            // Both role names contain the two characters the user line uses as separators: ','
            // between columns and ';' between role names, as passed in
            // AUserWithAnUnknownRoleGetsTheOthersAndAWarning.
            var north = new LantavoRole { DisplayName = "Sales, North", IsActive = true };
            var printScan = new LantavoRole { DisplayName = "Print; Scan", IsActive = true };
            // bob has no secret, salt, first or last name; carl only a server secret.
            var bob = new LantavoUser { DisplayName = "bob", Password = "pw" };
            bob.Roles.Add(north);
            bob.Roles.Add(printScan);
            var carl = new LantavoUser { DisplayName = "carl", Password = "pw", LastName = "Kern", ServerAuthenticationSecret = Secret };
            carl.Roles.Add(printScan);

            // A lookup that always returns null suits roles that have no features.
            var roles = RoundTrip(new[] { north, printScan }, LantavoImportExportTools.ConvertRoleToLine,
                (l, a, b) => LantavoImportExportTools.ConvertRoleFromLine(l, a, b, n => null));
            var users = RoundTrip(new[] { bob, carl }, LantavoImportExportTools.ConvertUserToLine,
                (l, a, b) => LantavoImportExportTools.ConvertUserFromLine(l, a, b, n => roles.FirstOrDefault(r => r.DisplayName == n)));

            Assert.Equal(new[] { "Sales, North", "Print; Scan" }, roles.Select(r => r.DisplayName));
            Assert.Equal(new[] { "bob", "carl" }, users.Select(u => u.DisplayName));
            // bob's two roles come back in their original order, as the imported objects.
            Assert.Equal(roles, users[0].Roles);
            Assert.Same(roles[1], Assert.Single(users[1].Roles));
            // Absent names and byte arrays come back as null, not as empty values.
            Assert.Equal((null, null, null, null), (users[0].FirstName, users[0].LastName, users[0].ServerAuthenticationSecret, users[0].ClientAuthenticationSalt));
            // carl has a server secret but no salt, and the salt stays null, so each column is
            // read independently.
            Assert.Equal(("Kern", null), (users[1].LastName, users[1].ServerAuthenticationSalt));
            Assert.Equal(Secret, users[1].ServerAuthenticationSecret);

            var account = new LantavoAccountingItem { DisplayName = "project 8", Password = "pin" };
            var item = Assert.Single(RoundTrip(new[] { account }, (a, x, y) => LantavoImportExportTools.ConvertAccountingItemToLine(a, x, y), LantavoImportExportTools.ConvertAccountingItemFromLine));
            Assert.Equal(("project 8", "pin", null, null), (item.DisplayName, item.Password, item.ServerAuthenticationSecret, item.ClientAuthenticationSalt));
        }

        [Fact]
        public void PasswordsEmailsAndCardNumbersWithSeparatorsRoundTrip()
        {
            var userRole = new LantavoRole { DisplayName = "User" };
            // The password ends with a comma and contains both separators, and the email contains
            // ';'.
            var user = new LantavoUser { DisplayName = "dora", Password = "a,b;c,", Email = "dora;x@example.org", CardNumber = "12,34" };
            var u = Assert.Single(RoundTrip(new[] { user }, LantavoImportExportTools.ConvertUserToLine,
                (l, a, b) => LantavoImportExportTools.ConvertUserFromLine(l, a, b, n => userRole)));
            Assert.Equal(("a,b;c,", "dora;x@example.org", "12,34"), (u.Password, u.Email, u.CardNumber));

            var account = new LantavoAccountingItem { DisplayName = "project 9", Password = "p;i,n" };
            var item = Assert.Single(RoundTrip(new[] { account }, (a, x, y) => LantavoImportExportTools.ConvertAccountingItemToLine(a, x, y), LantavoImportExportTools.ConvertAccountingItemFromLine));
            Assert.Equal("p;i,n", item.Password);
        }

        /// <summary>
        /// Writes the items to a file named after T in the test folder, then reads them back. A
        /// second call with the same T would reuse that file name.
        /// </summary>
        private List<T> RoundTrip<T>(IEnumerable<T> items, Func<T, char, char, string> toLine, Func<string, char, char, (T, bool)> fromLine)
        {
            var path = Path.Combine(_dir, typeof(T).Name + ".csv");
            // Passing null as the cancel callback means the export is never canceled. (true,
            // false) is the expected success result, the opposite of the (false, true) a canceled
            // export gives.
            Assert.Equal((true, false), LantavoImportExportTools.TryExportToCsv(path, items, null, toLine));
            var result = LantavoImportExportTools.TryImportFromCsv(path, null, fromLine);
            Assert.True(result.success);
            return result.list.ToList();
        }

        [Fact]
        public void AMalformedLineIsSkippedAndTheOthersAreImported()
        {
            var path = Path.Combine(_dir, "items.csv");
            // The second line has three columns (4, 5 or 7 expected), the third a secret that is no hex.
            File.WriteAllLines(path, new[] { "sep=,", "one,,,secret", "two,,", "three,XYZ,,secret", "four,,,secret,False" });

            var result = LantavoImportExportTools.TryImportFromCsv<LantavoAccountingItem>(path, null, LantavoImportExportTools.ConvertAccountingItemFromLine);

            // Malformed lines are dropped without failing the import and without raising the
            // warning flag.
            Assert.True(result.success);
            Assert.False(result.warning);
            Assert.Equal(new[] { "one", "four" }, result.list.Select(x => x.DisplayName));
            // A line with no fifth column comes back active, while "four" takes False from its
            // fifth column.
            Assert.Equal(new[] { true, false }, result.list.Select(x => x.IsActive));
        }

        [Fact]
        public void AUserWithAnUnknownRoleGetsTheOthersAndAWarning()
        {
            var userRole = new LantavoRole { DisplayName = "User" };
            // The line has 14 columns, and the last one holds the role names, here only "Nobody".
            var (user, warning) = LantavoImportExportTools.ConvertUserFromLine("bob,,,pw,,,,,,False,,,True,Nobody", ',', ';',
                n => n == "User" ? userRole : null);

            Assert.True(warning);
            // The line names only "Nobody", yet the user ends up with the role the lookup returns
            // for "User". The converter must therefore ask the lookup for that name itself.
            Assert.Same(userRole, Assert.Single(user.Roles));
        }

        [Fact]
        public void ACanceledExportLeavesNoFile()
        {
            var path = Path.Combine(_dir, "canceled.csv");
            // The cancel callback returns true on its first call, so the export stops.
            var result = LantavoImportExportTools.TryExportToCsv(path, new[] { new LantavoRole { DisplayName = "r" } }, () => true, LantavoImportExportTools.ConvertRoleToLine);

            // A canceled export reports failure and cancellation, and it leaves no partial file
            // behind.
            Assert.Equal((false, true), result);
            Assert.False(File.Exists(path));
        }
    }
}
