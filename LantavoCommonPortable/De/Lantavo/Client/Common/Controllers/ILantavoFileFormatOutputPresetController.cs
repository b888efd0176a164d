/*
 * Output preset contract built on the generic list-entry controller for
 * LantavoFileFormatOutputPreset. It creates default settings and answers which setup fields and
 * compression methods apply to an image output format and color depth.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoFileFormatOutputPresetController : ILantavoListEntryController<LantavoFileFormatOutputPreset>
    {
        LantavoFileFormatOutputSetting CreateDefaultSetting();

        LantavoFileFormatOutputPresetSetupFields FileFormatOutputPresetSetupFields(LantavoImageDataOutputFormat imageDataFormat);

        /// <summary>
        /// For each compression method it returns one bool and three ints, packed into a single
        /// tuple.
        /// </summary>
        System.Tuple<bool, int, int, int> FileCompressionValueInformation(LantavoFileCompressionMethod fileCompressionMethod);

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1006:Do not nest generic types in member signatures", Justification = "Dedicated structures need to be introduced at a later point")]
        System.Collections.Generic.IEnumerable<LantavoFileCompressionMethod> FileCompressionMethods(LantavoImageDataOutputFormat imageDataFormat, LantavoColorDepths fileImageColor);
    }
}
