/*
 * Serves file-format output presets to the client. The base list-entry controller gets a service
 * call to fetch the presets, one to add or update them, and the FileFormatOutputPreset change
 * kind, and the constructor registers the instance on the providers object. The remaining methods
 * answer lookups from fixed tables in the code: which setup fields an image output format uses,
 * which compression methods fit a format at one color depth, and what value information a
 * compression method carries. None of these lookups read the fetched entries or any shared state,
 * so they can be called in any order once the object exists.
 */
using System;
using System.Collections.Generic;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using static De.Lantavo.Common.LantavoFileCompressionMethod;
using static De.Lantavo.Common.LantavoFileFormatOutputPresetSetupFields;
using static De.Lantavo.Common.LantavoImageDataOutputFormat;

namespace De.Lantavo.Client.Common.Controllers
{
	public class LantavoFileFormatOutputPresetController : LantavoListEntryController<LantavoFileFormatOutputPreset>, ILantavoFileFormatOutputPresetController
	{
		/// <summary>
		/// Each service call is passed as a lambda over the communication context, along with a
		/// text form of that call, and the base constructor receives them before this body runs.
		/// </summary>
		public LantavoFileFormatOutputPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers)
			: base(communicationContext, changesManager, connectionController, context => context.Execute(service => service.ServiceGetFileFormatOutputPresetsAsync(), "service.ServiceGetFileFormatOutputPresetsAsync()"), (context, entries) => context.Execute(service => service.ServiceAddUpdateFileFormatOutputPresetsAsync(entries), "service.ServiceAddUpdateFileFormatOutputPresetsAsync(entries)"), LantavoChanges.FileFormatOutputPreset)
		{
			// The null check comes first so that a missing providers object fails with an
			// ArgumentNullException, not with a NullReferenceException on the assignment below.
			if (providers == null)
				throw new ArgumentNullException(nameof(providers));

			// Registration happens before FinalizeConstructor, so the providers object already
			// points at this controller when construction completes.
			providers.FileFormatOutputPresetProvider = this;

			FinalizeConstructor(null, null);
		}

		public LantavoFileFormatOutputSetting CreateDefaultSetting()
		{
			var setting = new LantavoFileFormatOutputSetting();
			// The default is always built for the Jpg image output format, whatever format a
			// caller picks afterwards.
			setting.ResetToDefault(LantavoImageDataOutputFormat.Jpg);
			return setting;
		}

		public LantavoFileFormatOutputPresetSetupFields FileFormatOutputPresetSetupFields(LantavoImageDataOutputFormat imageDataFormat)
		{
			// Any format value without a case of its own falls through to None.
			switch (imageDataFormat)
			{
				case Bmp:
					return FormatName;
				case Cin:
					return CinFormatFields;
				case Cmp:
					return FormatNameAndBinaryLineInterleaved;
				case ColorSep:
					return FormatNameAndColorSequenceAndZigZag;
				case Gz:
					return GZipFormatFields;
				case LantavoImageDataOutputFormat.Jpg:
					return JpgFormatFields;
				default:
					return LantavoFileFormatOutputPresetSetupFields.None;
			}
		}

		/// <summary>
		/// Item1 marks whether the method has values at all. In each listed case the third number
		/// lies between the first two, for example Jpg gives 10, 100 and 80. A method without a
		/// case returns false with all zeros, so Item1 must be checked before the numbers are used.
		/// </summary>
		public Tuple<bool, int, int, int> FileCompressionValueInformation(LantavoFileCompressionMethod fileCompressionMethod)
		{
			switch (fileCompressionMethod)
			{
				case Jbig2:
					return new Tuple<bool, int, int, int>(true, 1, 5, 3);
				case LantavoFileCompressionMethod.Jpg:
					return new Tuple<bool, int, int, int>(true, 10, 100, 80);
				case Mask:
					return new Tuple<bool, int, int, int>(true, 1, 500, 25);
				default:
					return new Tuple<bool, int, int, int>(false, 0, 0, 0);
			}
		}

		public IEnumerable<LantavoFileCompressionMethod> FileCompressionMethods(LantavoImageDataOutputFormat imageDataFormat, LantavoColorDepths fileImageColor)
		{
			// The color depth must be a single flag. Zero, or a value with two or more bits set,
			// throws here instead of silently matching no case below. For example, 0x3 has two set
			// bits and throws, with the value shown in hex in the message.
			if (LantavoNewToolsPortable.NumberOfSetBits((uint)fileImageColor) != 1u)
				throw new InvalidOperationException($"Exactly one bit must be set! {nameof(fileImageColor)}=0x{(uint)fileImageColor:x}");

			// Methods are added in a fixed order for each format and depth. A combination that is
			// not listed returns an empty list rather than throwing.
			var resultList = new List<LantavoFileCompressionMethod>();

			// Color16Bit has a case only under Bmp, so a 16-bit depth gives an empty list for
			// every other format. A format without a case also gives an empty list.
			switch (imageDataFormat)
			{
				case Bmp:
					// For Bmp only 1-bit black and white yields a method, Rl1. The 8, 16 and
					// 24-bit cases are listed but add nothing.
					switch (fileImageColor)
					{
						case LantavoColorDepths.Color8Bit:
							break;
						case LantavoColorDepths.Color16Bit:
							break;
						case LantavoColorDepths.Color24Bit:
							break;
						case LantavoColorDepths.Bw1Bit:
							resultList.Add(Rl1);
							break;
					}

					break;
				case Cin:
					switch (fileImageColor)
					{
						case LantavoColorDepths.Bw1Bit:
							resultList.Add(Rl1);
							resultList.Add(Jbig2);
							break;
						case LantavoColorDepths.Color8Bit:
							resultList.Add(Jbig2);
							resultList.Add(LantavoFileCompressionMethod.Jpg);
							break;
						case LantavoColorDepths.Color24Bit:
							resultList.Add(Jbig2);
							resultList.Add(LantavoFileCompressionMethod.Jpg);
							break;
					}

					break;
				case Cmp:
					// Cmp offers nothing for 1-bit and only Jpg for the 8 and 24-bit depths.
					switch (fileImageColor)
					{
						case LantavoColorDepths.Bw1Bit:
							break;
						case LantavoColorDepths.Color8Bit:
							resultList.Add(LantavoFileCompressionMethod.Jpg);
							break;
						case LantavoColorDepths.Color24Bit:
							resultList.Add(LantavoFileCompressionMethod.Jpg);
							break;
					}

					break;
				case ColorSep:
					// ColorSep and Gz are the only formats that offer Mask, and only for the color
					// depths.
					switch (fileImageColor)
					{
						case LantavoColorDepths.Bw1Bit:
							resultList.Add(Rl1);
							resultList.Add(Rl4);
							resultList.Add(Rl8);
							resultList.Add(Jbig2);
							resultList.Add(LantavoFileCompressionMethod.None);
							break;
						case LantavoColorDepths.Color8Bit:
							resultList.Add(Rl4);
							resultList.Add(Rl8);
							resultList.Add(Jbig2);
							resultList.Add(LantavoFileCompressionMethod.Jpg);
							resultList.Add(Mask);
							resultList.Add(LantavoFileCompressionMethod.None);
							break;
						case LantavoColorDepths.Color24Bit:
							resultList.Add(Rl4);
							resultList.Add(Rl8);
							resultList.Add(Jbig2);
							resultList.Add(LantavoFileCompressionMethod.Jpg);
							resultList.Add(Mask);
							resultList.Add(LantavoFileCompressionMethod.None);
							break;
					}

					break;
				case Gz:
					// This is the same pattern as ColorSep except that Rl8 is never offered.
					switch (fileImageColor)
					{
						case LantavoColorDepths.Bw1Bit:
							resultList.Add(Rl1);
							resultList.Add(Rl4);
							resultList.Add(Jbig2);
							resultList.Add(LantavoFileCompressionMethod.None);
							break;
						case LantavoColorDepths.Color8Bit:
							resultList.Add(Rl4);
							resultList.Add(Jbig2);
							resultList.Add(LantavoFileCompressionMethod.Jpg);
							resultList.Add(Mask);
							resultList.Add(LantavoFileCompressionMethod.None);
							break;
						case LantavoColorDepths.Color24Bit:
							resultList.Add(Rl4);
							resultList.Add(Jbig2);
							resultList.Add(LantavoFileCompressionMethod.Jpg);
							resultList.Add(Mask);
							resultList.Add(LantavoFileCompressionMethod.None);
							break;
					}

					break;
				case LantavoImageDataOutputFormat.Jpg:
					// These are the same sets as ColorSep except that Mask is never offered.
					switch (fileImageColor)
					{
						case LantavoColorDepths.Bw1Bit:
							resultList.Add(Rl1);
							resultList.Add(Rl4);
							resultList.Add(Rl8);
							resultList.Add(Jbig2);
							resultList.Add(LantavoFileCompressionMethod.None);
							break;
						case LantavoColorDepths.Color8Bit:
							resultList.Add(Rl4);
							resultList.Add(Rl8);
							resultList.Add(Jbig2);
							resultList.Add(LantavoFileCompressionMethod.Jpg);
							resultList.Add(LantavoFileCompressionMethod.None);
							break;
						case LantavoColorDepths.Color24Bit:
							resultList.Add(Rl4);
							resultList.Add(Rl8);
							resultList.Add(Jbig2);
							resultList.Add(LantavoFileCompressionMethod.Jpg);
							resultList.Add(LantavoFileCompressionMethod.None);
							break;
					}

					break;
			}

			return resultList;
		}
	}
}
