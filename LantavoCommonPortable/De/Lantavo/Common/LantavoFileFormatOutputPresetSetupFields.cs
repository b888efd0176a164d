/*
 * Bit flags naming the fields the output preset editor shows, one bit per field, with named unions
 * for common format setups.
 */
using System;

namespace De.Lantavo.Common
{
    /// <summary>
    /// The fields the file format output preset editor shows for an output format; combined as
    /// flags.
    /// </summary>
    [Flags]
    public enum LantavoFileFormatOutputPresetSetupFields
    {
        /// <summary>
        /// None is 0, so HasFlag(None) is true for every value; test for "no fields" with equality
        /// instead.
        /// </summary>
        None = 0,
        FormatName = 1 << 0,
        BinaryLineInterleaved = 1 << 1,
        ColorSequence = 1 << 2,
        ZigZag = 1 << 3,
        FileCompressionMonoMethod = 1 << 4,
        FileCompressionGrayMethod = 1 << 5,
        FileCompressionColorMethod = 1 << 6,
        TitleValue = 1 << 7,
        AuthorValue = 1 << 8,
        SubjectValue = 1 << 9,
        KeywordsValue = 1 << 10,
        CommentValue = 1 << 11,
        CopyrightValue = 1 << 12,
        UserPasswordValue = 1 << 13,
        OwnerPasswordValue = 1 << 14,
        AllowPrintingValue = 1 << 15,
        AllowModificationValue = 1 << 16,
        AllowAnnotationsSignaturesValue = 1 << 17,
        AllowGraphicExtractionValue = 1 << 18,

        /// <summary>
        /// Composites are plain bitwise ORs of the single fields. For example, CinFormatFields is 1
        /// | 64 = 65, and GZipFormatFields is 1 | 16 | 32 | 64 = 113.
        /// </summary>
        FormatNameAndBinaryLineInterleaved = FormatName | BinaryLineInterleaved,
        FormatNameAndColorSequenceAndZigZag = FormatName | ColorSequence | ZigZag,
        CinFormatFields = FormatName | FileCompressionColorMethod,
        GZipFormatFields = FormatName | FileCompressionMonoMethod | FileCompressionGrayMethod | FileCompressionColorMethod,
        JpgFormatFields = FormatName | FileCompressionGrayMethod | FileCompressionColorMethod,
    }
}
