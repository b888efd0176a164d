/*
 * Checks that the enabled flag of a job validation check survives a DataContractSerializer round
 * trip of LantavoWpfClientSettingBase.
 */
using System.Runtime.Serialization;
using System.IO;
using De.Lantavo.Client.Common;
using De.Lantavo.Common.Model;
using Xunit;

namespace Lantavo.Tests.Wpf.Client
{
    /// <summary>The job validation checks the user switches on and off in the client setting (008; joins with the client part).</summary>
    public class LantavoWpfClientSettingJobValidationTests
    {
        [Fact]
        public void ASwitchedOffCheckStaysOffAfterSavingAndLoading()
        {
            var setting = new LantavoWpfClientSettingBase();
            Assert.True(setting.JobValidationSettings.GetValue(typeof(LantavoSimpleCheckMissingFonts)).Enabled);

            setting.JobValidationSettings.GetValue(typeof(LantavoSimpleCheckMissingFonts)).Enabled = false;

            var serializer = new DataContractSerializer(typeof(LantavoWpfClientSettingBase));
            using var stream = new MemoryStream();
            serializer.WriteObject(stream, setting);
            // Rewinds the stream so ReadObject starts at the written data.
            stream.Position = 0;
            var loaded = (LantavoWpfClientSettingBase)serializer.ReadObject(stream);

            Assert.False(loaded.JobValidationSettings.GetValue(typeof(LantavoSimpleCheckMissingFonts)).Enabled);
            // The media-fixed check was not touched and stays on, showing that only the switched
            // check changed.
            Assert.True(loaded.JobValidationSettings.GetValue(typeof(LantavoSimpleCheckMediaFixed)).Enabled);
        }
    }
}
