/*
 * Tests how LantavoUserAccountingManagerData takes in settings. MergeSetting2 applies a partial
 * LantavoUserAccountingSetting, changing only the values it carries, and returns (true, true) when
 * something changed or (false, false) when nothing did. MakeSetting produces such a setting from
 * the data, with the domain password only on request. Merge copies stored data and replaces the
 * field restrictions. Data read without its domain element still gets a domain setting.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Model;
using Xunit;

namespace Lantavo.Tests.Components
{
    public class LantavoUserAccountingManagerDataTests
    {
        [Fact]
        public void APartialSettingChangesOnlyWhatItCarries()
        {
            var data = new LantavoUserAccountingManagerData();
            data.FieldRestrictions[1] = LantavoAccountingFieldRestriction.Free;
            var domainChanges = 0;
            // Counts ObjectChanged events on the domain setting to see how often a merge changes
            // it.
            data.DomainSetting.ObjectChanged += (s, e) => domainChanges++;
            var setting = new LantavoUserAccountingSetting { EnforceSecuredPrint = true, DomainServerName = "dc1.example.org" };
            setting.FieldRestriction[2] = LantavoAccountingFieldRestriction.Required;

            // The setting carries EnforceSecuredPrint, a domain server name and restriction 2;
            // ClearAccountingAfterSubmitScan and restriction 1 keep their values, and the polling
            // interval reads 60.
            Assert.Equal((true, true), data.MergeSetting2(setting));
            Assert.True(data.EnforceSecuredPrint);
            Assert.False(data.ClearAccountingAfterSubmitScan);
            Assert.Equal(("dc1.example.org", 60), (data.DomainSetting.ServerName, data.DomainSetting.ServerPollingInterval));
            Assert.Equal(new Dictionary<int, LantavoAccountingFieldRestriction> { [1] = LantavoAccountingFieldRestriction.Free, [2] = LantavoAccountingFieldRestriction.Required }, data.FieldRestrictions);
            // The domain change raises exactly one event.
            Assert.Equal(1, domainChanges);

            // The same values again change nothing.
            Assert.Equal((false, false), data.MergeSetting2(setting));
            // The repeated merge raises no further event.
            Assert.Equal(1, domainChanges);
        }

        [Fact]
        public void ASnapshotMergedIntoFreshDataGivesTheSameSettingsButThePasswordOnlyWhenAskedFor()
        {
            var data = new LantavoUserAccountingManagerData { ClearAccountingAfterSubmitCopy = true };
            data.DomainSetting.PasswordEncrypted = "cipher";
            data.DomainSetting.GroupToRoleDictionary["Plotter users"] = "User";
            data.FieldRestrictions[1] = LantavoAccountingFieldRestriction.List;

            var copy = new LantavoUserAccountingManagerData();
            // MakeSetting(false) leaves the password out, so the fresh data ends up with none.
            Assert.Equal((true, true), copy.MergeSetting2(data.MakeSetting(false)));

            Assert.True(copy.ClearAccountingAfterSubmitCopy);
            Assert.Equal("User", copy.DomainSetting.GroupToRoleDictionary["Plotter users"]);
            Assert.Equal(LantavoAccountingFieldRestriction.List, copy.FieldRestrictions[1]);
            Assert.Null(copy.DomainSetting.PasswordEncrypted);
            // With MakeSetting(true) the encrypted password is carried over.
            copy.MergeSetting2(data.MakeSetting(true));
            Assert.Equal("cipher", copy.DomainSetting.PasswordEncrypted);
        }

        [Fact]
        public void MergingStoredDataReplacesTheFieldRestrictions()
        {
            var data = new LantavoUserAccountingManagerData();
            data.FieldRestrictions[1] = LantavoAccountingFieldRestriction.Free;
            var stored = new LantavoUserAccountingManagerData { EnforceSecuredPrint = true };
            stored.FieldRestrictions[3] = LantavoAccountingFieldRestriction.PredefinedOnly;

            // Unlike MergeSetting2, which added restriction 2 next to 1, Merge leaves only the
            // stored key 3.
            data.Merge(stored);

            Assert.True(data.EnforceSecuredPrint);
            Assert.Equal(new[] { 3 }, data.FieldRestrictions.Keys);
        }

        [Fact]
        public void StoredDataWithoutTheOptionalDomainSettingGetsADefaultOne()
        {
            var serializer = new DataContractSerializer(typeof(LantavoUserAccountingManagerData));
            var document = new XDocument();
            // Closing the writer at the end of the block completes the XML in the document before
            // it is edited.
            using (var writer = document.CreateWriter())
            {
                serializer.WriteObject(writer, new LantavoUserAccountingManagerData { EnforceSecuredPrint = true });
            }
            // Removing the DomainSetting element leaves serialized data without a domain setting.
            document.Root.Elements().Single(x => x.Name.LocalName == "DomainSetting").Remove();

            var stored = (LantavoUserAccountingManagerData)serializer.ReadObject(document.CreateReader());

            Assert.True(stored.EnforceSecuredPrint);
            // The (true, true) result shows that a domain setting exists after reading and takes
            // the server name.
            Assert.Equal((true, true), stored.MergeSetting2(new LantavoUserAccountingSetting { DomainServerName = "dc1.example.org" }));
        }
    }
}
