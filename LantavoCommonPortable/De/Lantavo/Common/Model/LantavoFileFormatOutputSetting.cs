/*
 * Holds the settings for writing image output files: the target format, a compression setting for
 * each of the bilevel, grayscale and color channels, and a set of document metadata and PDF
 * security values, each wrapped in an object with a ConfirmOnSubmission flag. ResetToDefault and
 * the UpdateFrom family write these fields per format, copying or defaulting the ones a format
 * uses and calling Reset on the rest. GetGraphicsEngineParameter turns the current state into one
 * space-separated string of "/name=value" switches for a single color depth. The constructor and
 * the deserialization hook both subscribe to the inner objects, so changes to them surface as
 * InnerChanged, and a change of ImageDataFormat also raises a PropertyChanged for
 * MultipageAllowed.
 */
namespace De.Lantavo.Common.Model
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Runtime.Serialization;
    using System.Text;

    /// <summary>
    /// IsReference = true makes the data contract serializer keep object identity, so an instance
    /// reached twice in one graph is written once and restored as a single shared object. Only
    /// members marked DataMember are written: the format, the three compression objects and the
    /// twelve metadata and security objects. The derived properties and _customDefaultExtension are
    /// not written.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoFileFormatOutputSetting : ILantavoUpdateFrom<LantavoFileFormatOutputSetting>, ILantavoUpdateComplexFrom<LantavoFileFormatOutputSetting>, INotifyPropertyChanged, ILantavoValueEquatable<LantavoFileFormatOutputSetting>, ILantavoValueEqualizable<LantavoFileFormatOutputSetting>
    {
        /// <summary>
        /// Joins switches in ConcatenateValueEngineParameters and is also the character searched
        /// for when the trailing separator is cut off. Changing it changes every generated
        /// parameter string.
        /// </summary>
        private const char SEPARATOR = ' ';
        /// <summary>
        /// Bit values OR-ed into the "/access" switch by SetAccessFlag: printing is 4, modification
        /// 8, graphic extraction 16 and annotations/signatures 32. Their declaration order does not
        /// follow their bit order. All four values come together in the all-allowed case, which
        /// gives 60.
        /// </summary>
        private const Int32 ALLOW_PRINTING_ACCESS_FLAG               = 1 << 2;
        private const Int32 ALLOW_MODIFICATION_ACCESS_FLAG           = 1 << 3;
        private const Int32 ALLOW_ANNOTATIONS_SIGNATURES_ACCESS_FLAG = 1 << 5;
        private const Int32 ALLOW_GRAPHIC_EXTRACTION_ACCESS_FLAG     = 1 << 4;

        /// <summary>
        /// Deflate level bounds, inclusive. ResetToDefaultCompressionDeflate writes the default of
        /// 3, together with ConfirmOnSubmission = true.
        /// </summary>
        public const Int32 DEFLATE_COMPRESSION_MINIMUM = 1;
        public const Int32 DEFLATE_COMPRESSION_MAXIMUM = 5;
        public const Int32 DEFLATE_COMPRESSION_DEFAULT = 3;

        /// <summary>
        /// JPEG quality bounds, inclusive. SetFileJpegCompressionValuesIfPossible checks against 10
        /// and 100, and ResetToDefaultCompressionJpeg writes the default of 80.
        /// </summary>
        public const Int32 JPEG_COMPRESSION_MINIMUM = 10;
        public const Int32 JPEG_COMPRESSION_MAXIMUM = 100;
        public const Int32 JPEG_COMPRESSION_DEFAULT = 80;

        /// <summary>
        /// JPEG 2000 rate bounds, inclusive. ResetToDefaultCompressionJpeg2000 writes the default
        /// of 25, which GetCompressionValueEngineParameter emits as "/pack_opt=pack_rate=25".
        /// </summary>
        public const Int32 JPEG2000_COMPRESSION_MINIMUM = 1;
        public const Int32 JPEG2000_COMPRESSION_MAXIMUM = 500;
        public const Int32 JPEG2000_COMPRESSION_DEFAULT = 25;

        /// <summary>
        /// This_PropertyChanged passes this name to RaisePropertyChanged, so listeners bound to
        /// MultipageAllowed re-read it when the format changes.
        /// </summary>
        public const String MultipageAllowedPropertyName = "MultipageAllowed";
        /// <summary>
        /// Only read by DefaultExtension when ImageDataFormat matches none of the six known
        /// formats. It has no DataMember attribute, so it is not serialized and comes back null
        /// after deserialization.
        /// </summary>
        private String _customDefaultExtension;

        /// <summary>
        /// Derived from ImageDataFormat alone. Pdf, PdfA and Tiff allow several pages per file,
        /// while Jpeg, Cal, Dwf and any other value give false. It has no backing field;
        /// This_PropertyChanged announces its change whenever ImageDataFormat changes.
        /// </summary>
        public Boolean MultipageAllowed => ImageDataFormat switch
        {
            LantavoImageDataOutputFormat.Jpeg => false,
            LantavoImageDataOutputFormat.Cal => false,
            LantavoImageDataOutputFormat.Dwf => false,
            LantavoImageDataOutputFormat.Pdf => true,
            LantavoImageDataOutputFormat.PdfA => true,
            LantavoImageDataOutputFormat.Tiff => true,
            _ => false
        };

        /// <summary>
        /// Derived from ImageDataFormat. Jpeg, Pdf, PdfA and Tiff report true, while Cal, Dwf and
        /// any unlisted value report false.
        /// </summary>
        public Boolean IccEmbeddingSupported => ImageDataFormat switch
        {
            LantavoImageDataOutputFormat.Jpeg => true,
            LantavoImageDataOutputFormat.Cal => false,
            LantavoImageDataOutputFormat.Dwf => false,
            LantavoImageDataOutputFormat.Pdf => true,
            LantavoImageDataOutputFormat.PdfA => true,
            LantavoImageDataOutputFormat.Tiff => true,
            _ => false
        };

        /// <summary>
        /// Short format token derived from ImageDataFormat. Pdf and PdfA both map to "pdf", and an
        /// unlisted format gives null, so callers must handle a null result.
        /// </summary>
        public String GraphicsEngineIdentifier => ImageDataFormat switch
        {
            LantavoImageDataOutputFormat.Cal => "cal",
            LantavoImageDataOutputFormat.Dwf => "dwf",
            LantavoImageDataOutputFormat.Jpeg => "jpg",
            LantavoImageDataOutputFormat.Pdf => "pdf",
            LantavoImageDataOutputFormat.PdfA => "pdf",
            LantavoImageDataOutputFormat.Tiff => "tif",
            _ => null
        };

        /// <summary>
        /// Reports which channels are active, judged only by whether each channel's compression
        /// Method is something other than Undefined. For example, after ResetToDefault(Jpeg) the
        /// mono channel is Undefined while gray and color use Jpeg, so the result is Grayscale |
        /// Color.
        /// </summary>
        public LantavoColorDepths ColorDepths
        {
            get
            {
                // Starts empty, and each defined channel ORs in its own flag; if all three are
                // Undefined, None is returned.
                LantavoColorDepths result = LantavoColorDepths.None;
                // The three checks are independent, so any combination of the three flags can
                // result. The Value and ConfirmOnSubmission of a channel play no part here.
                if (FileCompressionMono.Method != LantavoFileCompressionMethod.Undefined)
                {
                    result |= LantavoColorDepths.Bilevel;
                }
                if (FileCompressionGray.Method != LantavoFileCompressionMethod.Undefined)
                {
                    result |= LantavoColorDepths.Grayscale;
                }
                if (FileCompressionColor.Method != LantavoFileCompressionMethod.Undefined)
                {
                    result |= LantavoColorDepths.Color;
                }
                return result;
            }
        }

        /// <summary>
        /// For the six known formats the getter returns a fixed extension and ignores what was
        /// stored through the setter. The stored value is only seen when the format falls through
        /// to the default arm.
        /// </summary>
        public String DefaultExtension
        {
            // Pdf and PdfA share "pdf". Apart from the default arm the mapping is the same as
            // GraphicsEngineIdentifier, but this getter returns the custom value where that one
            // returns null.
            get => ImageDataFormat switch
            {
                LantavoImageDataOutputFormat.Cal => "cal",
                LantavoImageDataOutputFormat.Dwf => "dwf",
                LantavoImageDataOutputFormat.Jpeg => "jpg",
                LantavoImageDataOutputFormat.Pdf => "pdf",
                LantavoImageDataOutputFormat.PdfA => "pdf",
                LantavoImageDataOutputFormat.Tiff => "tif",
                _ => _customDefaultExtension
            };
            // Storing a value does not raise PropertyChanged and has no visible effect while
            // ImageDataFormat is one of the six listed formats.
            set => _customDefaultExtension = value;
        }

        /// <summary>
        /// Copy constructor. The chained parameterless constructor runs first, so the inner objects
        /// exist and the handlers are attached before anything is copied.
        /// </summary>
        public LantavoFileFormatOutputSetting(LantavoFileFormatOutputSetting other)
            : this()
        {
            // Passing null here throws ArgumentNullException from UpdateFrom after the empty
            // instance has already been built. Fields the copied format does not use are reset
            // rather than copied.
            UpdateFrom(other);
        }

        /// <summary>
        /// Attached to PropertyChanged of every inner object in
        /// AdditionalLantavoFileFormatOutputSettingInitialization. It turns any change inside them
        /// into the parameterless InnerChanged event.
        /// </summary>
        private void Inner_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            try
            {
                OnInnerChanged();
            }
            catch (Exception ex)
            {
                // Any exception thrown by an InnerChanged subscriber is traced and swallowed here.
                // It therefore does not reach the inner object's property setter that started the
                // notification.
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Handles this instance's own PropertyChanged. The subscription is made in
        /// AdditionalLantavoFileFormatOutputSettingInitialization, so it is active after
        /// construction and after deserialization.
        /// </summary>
        private void This_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only an ImageDataFormat change triggers the extra notification. The
                // MultipageAllowed event raised here re-enters this handler with a different name
                // and stops there, so no loop arises.
                if (e.PropertyName == ImageDataFormatPropertyName)
                {
                    RaisePropertyChanged(MultipageAllowedPropertyName);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Raised for any PropertyChanged of the inner objects subscribed in
        /// AdditionalLantavoFileFormatOutputSettingInitialization.
        /// </summary>
        public event EventHandler<EventArgs> InnerChanged;

        /// <summary>
        /// Raises InnerChanged with empty event arguments, so subscribers learn that something
        /// inside changed but not which inner object or property.
        /// </summary>
        private void OnInnerChanged()
        {
            LantavoNewToolsPortable.Raise(InnerChanged, this, EventArgs.Empty);
        }

        /// <summary>
        ///     Occurs when the finalization of a complex update was done.
        /// </summary>
        public event EventHandler<EventArgs> ComplexUpdateOccurred;

        /// <summary>
        ///     Raises the <see cref="ComplexUpdateOccurred" /> event with the given parameter.
        /// </summary>
        private void OnComplexUpdateOccurred()
        {
            LantavoNewToolsPortable.Raise(ComplexUpdateOccurred, this, EventArgs.Empty);
        }

        /// <summary>
        /// Applies one compression method's defaults to the channels flagged in fileImageColor,
        /// whatever the current ImageDataFormat is. Some methods touch channels beyond the chosen
        /// one: G4 sets mono to G4 and sets gray and color to Undefined, and Jpeg or Jpeg2000 set
        /// mono to Undefined when Bilevel is flagged.
        /// </summary>
        public void ResetToDefaultCompression(LantavoFileCompressionMethod compressionMethod, LantavoColorDepths fileImageColor)
        {
            switch (compressionMethod)
            {
                // Undefined leaves all three channels unchanged. Any method value not listed below
                // also matches no case and changes nothing.
                case LantavoFileCompressionMethod.Undefined:
                    // keep settings
                    break;
                case LantavoFileCompressionMethod.Deflate:
                    ResetToDefaultCompressionDeflate(fileImageColor);
                    break;
                case LantavoFileCompressionMethod.G4:
                    ResetToDefaultCompressionG4(fileImageColor);
                    break;
                case LantavoFileCompressionMethod.Jpeg:
                    ResetToDefaultCompressionJpeg(fileImageColor);
                    break;
                case LantavoFileCompressionMethod.Jpeg2000:
                    ResetToDefaultCompressionJpeg2000(fileImageColor);
                    break;
                case LantavoFileCompressionMethod.LZW:
                    ResetToDefaultCompressionLZW(fileImageColor);
                    break;
                case LantavoFileCompressionMethod.RLC:
                    ResetToDefaultCompressionRLC(fileImageColor);
                    break;
                case LantavoFileCompressionMethod.Unpacked:
                    ResetToDefaultCompressionUnpacked(fileImageColor);
                    break;
            }
        }

        /// <summary>
        /// Rewrites the whole setting to the defaults of one format: compression for all channels,
        /// plus metadata and security fields either set to empty-and-confirm or reset.
        /// </summary>
        public void ResetToDefault(LantavoImageDataOutputFormat imageDataFormat)
        {
            // Validates before anything is written, so an unknown format throws ArgumentException
            // and leaves the instance completely unchanged.
            switch (imageDataFormat)
            {
                case LantavoImageDataOutputFormat.Cal:
                case LantavoImageDataOutputFormat.Dwf:
                case LantavoImageDataOutputFormat.Jpeg:
                case LantavoImageDataOutputFormat.Pdf:
                case LantavoImageDataOutputFormat.PdfA:
                case LantavoImageDataOutputFormat.Tiff:
                    break;
                default:
                    throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("'{0}' is not valid", imageDataFormat), nameof(imageDataFormat));
            }

            // Must be set before the per-format reset, because the private
            // ResetToDefaultCompression switches on the ImageDataFormat property rather than on
            // the argument. The setter may also raise PropertyChanged for ImageDataFormat and
            // MultipageAllowed before the defaults are written.
            ImageDataFormat = imageDataFormat;

            // All six cases are guaranteed here by the earlier validation switch. Cal uses the
            // method named after G4 compression.
            switch (imageDataFormat)
            {
                case LantavoImageDataOutputFormat.Cal:
                    ResetToDefaultCalG4();
                    break;
                case LantavoImageDataOutputFormat.Dwf:
                    ResetToDefaultDwf();
                    break;
                case LantavoImageDataOutputFormat.Jpeg:
                    ResetToDefaultJpeg();
                    break;
                case LantavoImageDataOutputFormat.Pdf:
                    ResetToDefaultPdf();
                    break;
                case LantavoImageDataOutputFormat.PdfA:
                    ResetToDefaultPdfA();
                    break;
                case LantavoImageDataOutputFormat.Tiff:
                    ResetToDefaultTiff();
                    break;
            }
        }

        /// <summary>
        /// Changes the quality value only on channels whose method is already Jpeg. Channels using
        /// another method are left alone. A value outside 10..100 is ignored silently: for example,
        /// 90 updates every Jpeg channel, while 5 or 101 changes nothing.
        /// </summary>
        public void SetFileJpegCompressionValuesIfPossible(Int32 value)
        {
            // The bounds check is inclusive, so 10 and 100 are accepted. Method and
            // ConfirmOnSubmission stay as they are; only Value is written.
            if (IsCompressionValueInRange(value, JPEG_COMPRESSION_MINIMUM, JPEG_COMPRESSION_MAXIMUM))
            {
                if (FileCompressionMono.Method == LantavoFileCompressionMethod.Jpeg)
                {
                    FileCompressionMono.Value = value;
                }
                if (FileCompressionGray.Method == LantavoFileCompressionMethod.Jpeg)
                {
                    FileCompressionGray.Value = value;
                }
                if (FileCompressionColor.Method == LantavoFileCompressionMethod.Jpeg)
                {
                    FileCompressionColor.Value = value;
                }
            }
        }

        /// <summary>
        /// A full UpdateFrom followed by the ComplexUpdateOccurred event. Null input throws inside
        /// UpdateFrom before the event is raised.
        /// </summary>
        public void UpdateComplexFrom(LantavoFileFormatOutputSetting other)
        {
            UpdateFrom(other);

            // Raised only once every field has been written, so listeners see the final state
            // rather than a partly updated one.
            OnComplexUpdateOccurred();
        }

        /// <summary>
        /// Same per-format copy as UpdateFrom, except that the inner UpdateFrom calls receive
        /// fixedPropertiesOnly = true. ImageDataFormat is still copied, and fields the format does
        /// not use are still reset.
        /// </summary>
        public void UpdateFixedPropertiesFrom(LantavoFileFormatOutputSetting other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            UpdateFromInternal(other, fixedPropertiesOnly: true);
        }

        /// <summary>
        /// Full per-format copy. ImageDataFormat is always taken from other, and fields unused by
        /// that format are reset rather than copied, so the result can differ from other in those
        /// fields.
        /// </summary>
        public void UpdateFrom(LantavoFileFormatOutputSetting other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            UpdateFromInternal(other, fixedPropertiesOnly: false);
        }

        /// <summary>
        /// Content comparison that forwards confirmOnSubmissionHandling to every inner
        /// ContentEquals. The &amp;&amp; chain stops evaluating inner comparisons at the first
        /// mismatch.
        /// </summary>
        public Boolean ContentEquals(LantavoFileFormatOutputSetting other, ConfirmOnSubmissionHandling confirmOnSubmissionHandling)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Instances of different runtime types never compare equal, even when every field
            // matches.
            if (GetType() != other.GetType()) return false;

            var equal = true;
            equal = equal && ImageDataFormat == other.ImageDataFormat;
            equal = equal && FileCompressionMono.ContentEquals(other.FileCompressionMono, confirmOnSubmissionHandling);
            equal = equal && FileCompressionGray.ContentEquals(other.FileCompressionGray, confirmOnSubmissionHandling);
            equal = equal && FileCompressionColor.ContentEquals(other.FileCompressionColor, confirmOnSubmissionHandling);
            equal = equal && Title.ContentEquals(other.Title, confirmOnSubmissionHandling);
            equal = equal && Author.ContentEquals(other.Author, confirmOnSubmissionHandling);
            equal = equal && Subject.ContentEquals(other.Subject, confirmOnSubmissionHandling);
            equal = equal && Keywords.ContentEquals(other.Keywords, confirmOnSubmissionHandling);
            equal = equal && Comment.ContentEquals(other.Comment, confirmOnSubmissionHandling);
            equal = equal && Copyright.ContentEquals(other.Copyright, confirmOnSubmissionHandling);
            equal = equal && UserPassword.ContentEquals(other.UserPassword, confirmOnSubmissionHandling);
            equal = equal && OwnerPassword.ContentEquals(other.OwnerPassword, confirmOnSubmissionHandling);
            // The four permission flags are compared only when this instance's OwnerPassword.Value
            // is not null; the other instance's owner password is not consulted here. With a null
            // owner password, two settings that differ only in AllowPrinting count as equal. This
            // matches GetSecurityGraphicsEngineParameter, which emits "/access" only when an owner
            // password value exists.
            if (OwnerPassword.Value != null)
            {
                equal = equal && AllowPrinting.ContentEquals(other.AllowPrinting, confirmOnSubmissionHandling);
                equal = equal && AllowModification.ContentEquals(other.AllowModification, confirmOnSubmissionHandling);
                equal = equal && AllowAnnotationsSignatures.ContentEquals(other.AllowAnnotationsSignatures, confirmOnSubmissionHandling);
                equal = equal && AllowGraphicExtraction.ContentEquals(other.AllowGraphicExtraction, confirmOnSubmissionHandling);
            }

            return equal;
        }

        /// <summary>
        ///     Indicates if the specified object has the equal value as this instance.
        /// </summary>
        /// <param name="other">
        ///     Another instance to check equality with.
        /// </param>
        /// <returns>
        ///     <c>True</c> if the specified object has the equal value as this instance; otherwise <c>false</c>.
        /// </returns>
        public Boolean ValueEquals(LantavoFileFormatOutputSetting other)
        {
            // Unlike ContentEquals, this overload compares the four permission flags
            // unconditionally. Unlike the overload that takes ignoreId, it does not treat null
            // inner objects specially.
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (GetType() != other.GetType()) return false;

            var equal = true;
            equal = equal && ImageDataFormat == other.ImageDataFormat;
            // Every inner comparison receives false as its second argument.
            equal = equal && FileCompressionMono.ValueEquals(other.FileCompressionMono, false);
            equal = equal && FileCompressionGray.ValueEquals(other.FileCompressionGray, false);
            equal = equal && FileCompressionColor.ValueEquals(other.FileCompressionColor, false);
            equal = equal && Title.ValueEquals(other.Title, false);
            equal = equal && Author.ValueEquals(other.Author, false);
            equal = equal && Subject.ValueEquals(other.Subject, false);
            equal = equal && Keywords.ValueEquals(other.Keywords, false);
            equal = equal && Comment.ValueEquals(other.Comment, false);
            equal = equal && Copyright.ValueEquals(other.Copyright, false);
            equal = equal && UserPassword.ValueEquals(other.UserPassword, false);
            equal = equal && OwnerPassword.ValueEquals(other.OwnerPassword, false);
            equal = equal && AllowPrinting.ValueEquals(other.AllowPrinting, false);
            equal = equal && AllowModification.ValueEquals(other.AllowModification, false);
            equal = equal && AllowAnnotationsSignatures.ValueEquals(other.AllowAnnotationsSignatures, false);
            equal = equal && AllowGraphicExtraction.ValueEquals(other.AllowGraphicExtraction, false);

            return equal;
        }

        /// <summary>
        /// Copies only the ConfirmOnSubmission-related state of each inner object. ImageDataFormat
        /// is untouched, and every field is visited regardless of format. Null input throws
        /// ArgumentNullException.
        /// </summary>
        public void UpdateConfirmOnSubmissionValuesFrom(LantavoFileFormatOutputSetting other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            FileCompressionMono.UpdateConfirmOnSubmissionValuesFrom(other.FileCompressionMono);
            FileCompressionGray.UpdateConfirmOnSubmissionValuesFrom(other.FileCompressionGray);
            FileCompressionColor.UpdateConfirmOnSubmissionValuesFrom(other.FileCompressionColor);
            Title.UpdateConfirmOnSubmissionValuesFrom(other.Title);
            Author.UpdateConfirmOnSubmissionValuesFrom(other.Author);
            Subject.UpdateConfirmOnSubmissionValuesFrom(other.Subject);
            Keywords.UpdateConfirmOnSubmissionValuesFrom(other.Keywords);
            Comment.UpdateConfirmOnSubmissionValuesFrom(other.Comment);
            Copyright.UpdateConfirmOnSubmissionValuesFrom(other.Copyright);
            UserPassword.UpdateConfirmOnSubmissionValuesFrom(other.UserPassword);
            OwnerPassword.UpdateConfirmOnSubmissionValuesFrom(other.OwnerPassword);
            AllowPrinting.UpdateConfirmOnSubmissionValuesFrom(other.AllowPrinting);
            AllowModification.UpdateConfirmOnSubmissionValuesFrom(other.AllowModification);
            AllowAnnotationsSignatures.UpdateConfirmOnSubmissionValuesFrom(other.AllowAnnotationsSignatures);
            AllowGraphicExtraction.UpdateConfirmOnSubmissionValuesFrom(other.AllowGraphicExtraction);
        }

        /// <summary>
        /// One-to-one mapping from a single color mode to its depth flag; any other mode gives
        /// None.
        /// </summary>
        public static LantavoColorDepths Convert(LantavoColorMode colorMode) => colorMode switch
        {
            LantavoColorMode.Bilevel => LantavoColorDepths.Bilevel,
            LantavoColorMode.Grayscale => LantavoColorDepths.Grayscale,
            LantavoColorMode.Color => LantavoColorDepths.Color,
            _ => LantavoColorDepths.None,
        };

        /// <summary>
        /// Builds the switch string for one channel of the current format. The argument must have
        /// exactly one bit set. For example, Tiff with Color on LZW and title "A" yields
        /// "/motorola=N /lines_per_strip=512 /pack=LZW /title="A"".
        /// </summary>
        public String GetGraphicsEngineParameter(LantavoColorDepths fileImageColor)
        {
            // Zero bits (None) or several bits (such as Bilevel | Grayscale) throw
            // InvalidOperationException before any format logic runs.
            if (LantavoNewToolsPortable.NumberOfSetBits((UInt32) fileImageColor) != 1)
            {
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, "Exactly one bit must be set! {0}=0x{1:x}", nameof(fileImageColor), (UInt32) fileImageColor));
            }

            // Cal always yields an empty string, and Dwf yields only the archiving switches (title
            // and author), whichever channel is asked for. A format outside the six gives null.
            switch (ImageDataFormat)
            {
                case LantavoImageDataOutputFormat.Cal:
                    return String.Empty;
                case LantavoImageDataOutputFormat.Dwf:
                    return GetArchivingGraphicsEngineParameter();
                case LantavoImageDataOutputFormat.Jpeg:
                    // JPEG output writes only the quality value, with no "/pack=" switch. For
                    // example, gray with Jpeg at 80 gives "/quality=80", while Bilevel always
                    // gives an empty string.
                    return fileImageColor switch
                    {
                        LantavoColorDepths.Bilevel => String.Empty,
                        LantavoColorDepths.Grayscale => GetCompressionValueEngineParameter(FileCompressionGray.Method, FileCompressionGray.Value),
                        LantavoColorDepths.Color => GetCompressionValueEngineParameter(FileCompressionColor.Method, FileCompressionColor.Value),
                        _ => String.Empty,
                    };
                case LantavoImageDataOutputFormat.Pdf:
                {
                    // The channel picks which compression object is used. A channel whose method
                    // is Undefined contributes an empty string, because both the method and value
                    // lookups fall to their default arms.
                    var compressionParameter = fileImageColor switch
                    {
                        LantavoColorDepths.Bilevel => GetCompressionGraphicsEngineParameter(ImageDataFormat, FileCompressionMono.Method, FileCompressionMono.Value),
                        LantavoColorDepths.Grayscale => GetCompressionGraphicsEngineParameter(ImageDataFormat, FileCompressionGray.Method, FileCompressionGray.Value),
                        LantavoColorDepths.Color => GetCompressionGraphicsEngineParameter(ImageDataFormat, FileCompressionColor.Method, FileCompressionColor.Value),
                        _ => String.Empty,
                    };
                    // Pdf order: compression, then archiving, then security. For example, Jpeg 80
                    // with all metadata empty and defaults from ResetToDefaultPdf gives "/pack=JPG
                    // /quality=80 /access=60".
                    return ConcatenateValueEngineParameters(compressionParameter, GetArchivingGraphicsEngineParameter(), GetSecurityGraphicsEngineParameter());
                }
                case LantavoImageDataOutputFormat.PdfA:
                {
                    var compressionParameter = fileImageColor switch
                    {
                        LantavoColorDepths.Bilevel => GetCompressionGraphicsEngineParameter(ImageDataFormat, FileCompressionMono.Method, FileCompressionMono.Value),
                        LantavoColorDepths.Grayscale => GetCompressionGraphicsEngineParameter(ImageDataFormat, FileCompressionGray.Method, FileCompressionGray.Value),
                        LantavoColorDepths.Color => GetCompressionGraphicsEngineParameter(ImageDataFormat, FileCompressionColor.Method, FileCompressionColor.Value),
                        _ => String.Empty,
                    };
                    // The fixed PdfA switches come first. No security part is appended, so
                    // passwords and permissions never reach PdfA output.
                    return ConcatenateValueEngineParameters("/do_xml=1 /force_icc=1 /dump_unknown=1", compressionParameter, GetArchivingGraphicsEngineParameter());
                }
                case LantavoImageDataOutputFormat.Tiff:
                {
                    var compressionParameter = fileImageColor switch
                    {
                        LantavoColorDepths.Bilevel => GetCompressionGraphicsEngineParameter(ImageDataFormat, FileCompressionMono.Method, FileCompressionMono.Value),
                        LantavoColorDepths.Grayscale => GetCompressionGraphicsEngineParameter(ImageDataFormat, FileCompressionGray.Method, FileCompressionGray.Value),
                        LantavoColorDepths.Color => GetCompressionGraphicsEngineParameter(ImageDataFormat, FileCompressionColor.Method, FileCompressionColor.Value),
                        _ => String.Empty,
                    };
                    // The fixed Tiff switches lead the string, followed by compression and
                    // archiving; Tiff has no security part either.
                    return ConcatenateValueEngineParameters("/motorola=N /lines_per_strip=512", compressionParameter, GetArchivingGraphicsEngineParameter());
                }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns null when the source is null, even if thisInstance exists. A null target gets a
        /// fresh instance filled by UpdateFrom. A distinct target is updated in place and returned.
        /// Passing the same object twice returns it unchanged without copying.
        /// </summary>
        public static LantavoFileFormatOutputSetting CopyContentFrom(LantavoFileFormatOutputSetting thisInstance, LantavoFileFormatOutputSetting otherInstance)
        {
            if (otherInstance == null)
            {
                return null;
            }
            else if (thisInstance == null)
            {
                // The new instance starts from the parameterless constructor's inner objects, so
                // UpdateFrom can write into them.
                var newInstance = new LantavoFileFormatOutputSetting();
                newInstance.UpdateFrom(otherInstance);
                return newInstance;
            }
            else if (!ReferenceEquals(thisInstance, otherInstance))
            {
                // The same object is returned, so existing references and event subscriptions to
                // thisInstance stay valid.
                thisInstance.UpdateFrom(otherInstance);
                return thisInstance;
            }
            else
            {
                // The self-copy is skipped, so passing the same instance as both arguments leaves
                // it as it was.
                return thisInstance;
            }
        }

        /// <summary>
        /// Both bounds are inclusive: with the JPEG bounds, 10 and 100 pass while 9 and 101 fail.
        /// </summary>
        public static Boolean IsCompressionValueInRange(Int32 value, Int32 minimum, Int32 maximum)
        {
            return (value >= minimum) && (value <= maximum);
        }

        /// <summary>
        /// Shows only the format with a fixed trailing ellipsis, for example "ImageDataFormat=Pdf,
        /// ...". It uses the invariant culture.
        /// </summary>
        public override String ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "{0}={1}, ...", nameof(ImageDataFormat), ImageDataFormat);
        }

        /// <summary>
        /// The data contract serializer builds instances without running constructors, so the
        /// handlers must be attached again here. The inner objects at this point are the ones read
        /// from the stream.
        /// </summary>
        [OnDeserialized]
        [SuppressMessage("Usage", "CC0061:Asynchronous method can be terminated with the 'Async' keyword", Justification = "This method is triggered by the Framework.")]
        private void OnDeserialized(StreamingContext context)
        {
            // If a deserialized inner member is missing from the stream and left null, subscribing
            // to it throws here.
            AdditionalLantavoFileFormatOutputSettingInitialization();
        }

        /// <summary>
        /// Every inner object is created before the handlers are attached, because the wiring
        /// method dereferences each one.
        /// </summary>
        public LantavoFileFormatOutputSetting()
        {
            // New inner objects start in whatever state their own constructors give; no format
            // defaults are applied until ResetToDefault or an UpdateFrom call.
            _fileCompressionMono   = new LantavoFileFormatOutputCompression();
            _fileCompressionGray   = new LantavoFileFormatOutputCompression();
            _fileCompressionColor  = new LantavoFileFormatOutputCompression();
            _title                 = new LantavoStringValueConfirmOnSubmission();
            _author                = new LantavoStringValueConfirmOnSubmission();
            _subject               = new LantavoStringValueConfirmOnSubmission();
            _keywords              = new LantavoStringValueConfirmOnSubmission();
            _comment               = new LantavoStringValueConfirmOnSubmission();
            _copyright             = new LantavoStringValueConfirmOnSubmission();
            _userPassword          = new LantavoStringValueConfirmOnSubmission();
            _ownerPassword         = new LantavoStringValueConfirmOnSubmission();
            _allowPrinting         = new LantavoBooleanValueConfirmOnSubmission();
            _allowModification     = new LantavoBooleanValueConfirmOnSubmission();
            _allowAnnotationsSignatures = new LantavoBooleanValueConfirmOnSubmission();
            _allowGraphicExtraction = new LantavoBooleanValueConfirmOnSubmission();

            // Shared with OnDeserialized, so both ways of creating an instance end with the same
            // subscriptions.
            AdditionalLantavoFileFormatOutputSettingInitialization();
        }

        /// <summary>
        /// Attaches handlers to the inner objects present at call time. An inner object later
        /// assigned through a property setter is not subscribed by this method.
        /// </summary>
        private void AdditionalLantavoFileFormatOutputSettingInitialization()
        {
            // Each of the fifteen inner objects forwards to the same handler, so InnerChanged
            // cannot tell which one changed.
            FileCompressionMono.PropertyChanged += Inner_PropertyChanged;
            FileCompressionGray.PropertyChanged += Inner_PropertyChanged;
            FileCompressionColor.PropertyChanged += Inner_PropertyChanged;
            Title.PropertyChanged += Inner_PropertyChanged;
            Author.PropertyChanged += Inner_PropertyChanged;
            Subject.PropertyChanged += Inner_PropertyChanged;
            Keywords.PropertyChanged += Inner_PropertyChanged;
            Comment.PropertyChanged += Inner_PropertyChanged;
            Copyright.PropertyChanged += Inner_PropertyChanged;
            UserPassword.PropertyChanged += Inner_PropertyChanged;
            OwnerPassword.PropertyChanged += Inner_PropertyChanged;
            AllowPrinting.PropertyChanged += Inner_PropertyChanged;
            AllowModification.PropertyChanged += Inner_PropertyChanged;
            AllowAnnotationsSignatures.PropertyChanged += Inner_PropertyChanged;
            AllowGraphicExtraction.PropertyChanged += Inner_PropertyChanged;

            // Self-subscription used to chain the MultipageAllowed notification onto
            // ImageDataFormat changes.
            PropertyChanged += This_PropertyChanged;
        }

        /// <summary>
        /// Fills channel compression with the defaults of the current ImageDataFormat. Each call
        /// below is masked, so a helper only sees the one channel it is meant to change; for
        /// example, Dwf with All gives mono G4, and gray and color Deflate 3 with
        /// ConfirmOnSubmission set. A format outside the six changes nothing.
        /// </summary>
        private void ResetToDefaultCompression(LantavoColorDepths fileImageColor)
        {
            switch (ImageDataFormat)
            {
                // With the mask, the G4 helper sets mono to G4 and, on the gray and color calls,
                // sets those channels to Undefined. Cal thus ends with Bilevel as its only active
                // channel in ColorDepths.
                case LantavoImageDataOutputFormat.Cal:
                    // Bilevel
                    ResetToDefaultCompressionG4(fileImageColor & LantavoColorDepths.Bilevel);
                    // Grayscale
                    ResetToDefaultCompressionG4(fileImageColor & LantavoColorDepths.Grayscale);
                    // Color
                    ResetToDefaultCompressionG4(fileImageColor & LantavoColorDepths.Color);
                    break;
                // Masking keeps the G4 call from clearing gray and color, which the Deflate calls
                // then set.
                case LantavoImageDataOutputFormat.Dwf:
                    // Bilevel
                    ResetToDefaultCompressionG4(fileImageColor & LantavoColorDepths.Bilevel);
                    // Grayscale
                    ResetToDefaultCompressionDeflate(fileImageColor & LantavoColorDepths.Grayscale);
                    // Color
                    ResetToDefaultCompressionDeflate(fileImageColor & LantavoColorDepths.Color);
                    break;
                // Mono becomes Undefined, so ColorDepths for JPEG output never includes Bilevel
                // after a reset.
                case LantavoImageDataOutputFormat.Jpeg:
                    // Bilevel
                    ResetToDefaultCompressionUndefined(fileImageColor & LantavoColorDepths.Bilevel);
                    // Grayscale
                    ResetToDefaultCompressionJpeg(fileImageColor & LantavoColorDepths.Grayscale);
                    // Color
                    ResetToDefaultCompressionJpeg(fileImageColor & LantavoColorDepths.Color);
                    break;
                // Pdf and PdfA share these choices: run-length for mono and JPEG at quality 80 for
                // gray and color.
                case LantavoImageDataOutputFormat.Pdf:
                    // Bilevel
                    ResetToDefaultCompressionRLC(fileImageColor & LantavoColorDepths.Bilevel);
                    // Grayscale
                    ResetToDefaultCompressionJpeg(fileImageColor & LantavoColorDepths.Grayscale);
                    // Color
                    ResetToDefaultCompressionJpeg(fileImageColor & LantavoColorDepths.Color);
                    break;
                case LantavoImageDataOutputFormat.PdfA:
                    // Bilevel
                    ResetToDefaultCompressionRLC(fileImageColor & LantavoColorDepths.Bilevel);
                    // Grayscale
                    ResetToDefaultCompressionJpeg(fileImageColor & LantavoColorDepths.Grayscale);
                    // Color
                    ResetToDefaultCompressionJpeg(fileImageColor & LantavoColorDepths.Color);
                    break;
                // Tiff uses LZW for gray and color, which carries no value and no confirmation
                // flag.
                case LantavoImageDataOutputFormat.Tiff:
                    // Bilevel
                    ResetToDefaultCompressionRLC(fileImageColor & LantavoColorDepths.Bilevel);
                    // Grayscale
                    ResetToDefaultCompressionLZW(fileImageColor & LantavoColorDepths.Grayscale);
                    // Color
                    ResetToDefaultCompressionLZW(fileImageColor & LantavoColorDepths.Color);
                    break;
            }
        }

        /// <summary>
        /// Marks each flagged channel as unused: Method Undefined, Value null, ConfirmOnSubmission
        /// false. Unflagged channels are untouched.
        /// </summary>
        private void ResetToDefaultCompressionUndefined(LantavoColorDepths fileImageColor)
        {
            // Bilevel
            if (fileImageColor.HasFlag(LantavoColorDepths.Bilevel))
            {
                FileCompressionMono.Method = LantavoFileCompressionMethod.Undefined;
                FileCompressionMono.Value = null;
                FileCompressionMono.ConfirmOnSubmission = false;
            }
            // Grayscale
            if (fileImageColor.HasFlag(LantavoColorDepths.Grayscale))
            {
                FileCompressionGray.Method = LantavoFileCompressionMethod.Undefined;
                FileCompressionGray.Value = null;
                FileCompressionGray.ConfirmOnSubmission = false;
            }
            // Color
            if (fileImageColor.HasFlag(LantavoColorDepths.Color))
            {
                FileCompressionColor.Method = LantavoFileCompressionMethod.Undefined;
                FileCompressionColor.Value = null;
                FileCompressionColor.ConfirmOnSubmission = false;
            }
        }

        /// <summary>
        /// Only the mono channel gets G4. A flagged gray or color channel is set to Undefined
        /// instead, so calling this with All leaves only Bilevel active.
        /// </summary>
        private void ResetToDefaultCompressionG4(LantavoColorDepths fileImageColor)
        {
            // Bilevel
            if (fileImageColor.HasFlag(LantavoColorDepths.Bilevel))
            {
                FileCompressionMono.Method = LantavoFileCompressionMethod.G4;
                FileCompressionMono.Value = null;
                FileCompressionMono.ConfirmOnSubmission = false;
            }
            // Grayscale
            if (fileImageColor.HasFlag(LantavoColorDepths.Grayscale))
            {
                FileCompressionGray.Method = LantavoFileCompressionMethod.Undefined;
                FileCompressionGray.Value = null;
                FileCompressionGray.ConfirmOnSubmission = false;
            }
            // Color
            if (fileImageColor.HasFlag(LantavoColorDepths.Color))
            {
                FileCompressionColor.Method = LantavoFileCompressionMethod.Undefined;
                FileCompressionColor.Value = null;
                FileCompressionColor.ConfirmOnSubmission = false;
            }
        }

        /// <summary>
        /// The flagged channels store data uncompressed, which carries no value and no confirmation
        /// flag; GetCompressionMethodEngineParameter maps this to "/pack=store".
        /// </summary>
        private void ResetToDefaultCompressionUnpacked(LantavoColorDepths fileImageColor)
        {
            // Bilevel
            if (fileImageColor.HasFlag(LantavoColorDepths.Bilevel))
            {
                FileCompressionMono.Method = LantavoFileCompressionMethod.Unpacked;
                FileCompressionMono.Value = null;
                FileCompressionMono.ConfirmOnSubmission = false;
            }
            // Grayscale
            if (fileImageColor.HasFlag(LantavoColorDepths.Grayscale))
            {
                FileCompressionGray.Method = LantavoFileCompressionMethod.Unpacked;
                FileCompressionGray.Value = null;
                FileCompressionGray.ConfirmOnSubmission = false;
            }
            // Color
            if (fileImageColor.HasFlag(LantavoColorDepths.Color))
            {
                FileCompressionColor.Method = LantavoFileCompressionMethod.Unpacked;
                FileCompressionColor.Value = null;
                FileCompressionColor.ConfirmOnSubmission = false;
            }
        }

        /// <summary>
        /// Run-length coding is applied to every flagged channel, with no level; it maps to
        /// "/pack=RLC".
        /// </summary>
        private void ResetToDefaultCompressionRLC(LantavoColorDepths fileImageColor)
        {
            // Bilevel
            if (fileImageColor.HasFlag(LantavoColorDepths.Bilevel))
            {
                FileCompressionMono.Method = LantavoFileCompressionMethod.RLC;
                FileCompressionMono.Value = null;
                FileCompressionMono.ConfirmOnSubmission = false;
            }
            // Grayscale
            if (fileImageColor.HasFlag(LantavoColorDepths.Grayscale))
            {
                FileCompressionGray.Method = LantavoFileCompressionMethod.RLC;
                FileCompressionGray.Value = null;
                FileCompressionGray.ConfirmOnSubmission = false;
            }
            // Color
            if (fileImageColor.HasFlag(LantavoColorDepths.Color))
            {
                FileCompressionColor.Method = LantavoFileCompressionMethod.RLC;
                FileCompressionColor.Value = null;
                FileCompressionColor.ConfirmOnSubmission = false;
            }
        }

        /// <summary>
        /// LZW is applied to every flagged channel, with no level; it maps to "/pack=LZW".
        /// </summary>
        private void ResetToDefaultCompressionLZW(LantavoColorDepths fileImageColor)
        {
            // Bilevel
            if (fileImageColor.HasFlag(LantavoColorDepths.Bilevel))
            {
                FileCompressionMono.Method = LantavoFileCompressionMethod.LZW;
                FileCompressionMono.Value = null;
                FileCompressionMono.ConfirmOnSubmission = false;
            }
            // Grayscale
            if (fileImageColor.HasFlag(LantavoColorDepths.Grayscale))
            {
                FileCompressionGray.Method = LantavoFileCompressionMethod.LZW;
                FileCompressionGray.Value = null;
                FileCompressionGray.ConfirmOnSubmission = false;
            }
            // Color
            if (fileImageColor.HasFlag(LantavoColorDepths.Color))
            {
                FileCompressionColor.Method = LantavoFileCompressionMethod.LZW;
                FileCompressionColor.Value = null;
                FileCompressionColor.ConfirmOnSubmission = false;
            }
        }

        /// <summary>
        /// Deflate is the only method here that can be applied to mono with a level. Every flagged
        /// channel gets level 3 and ConfirmOnSubmission true, and the level is later emitted
        /// through the enum-typed overload.
        /// </summary>
        private void ResetToDefaultCompressionDeflate(LantavoColorDepths fileImageColor)
        {
            // Bilevel
            if (fileImageColor.HasFlag(LantavoColorDepths.Bilevel))
            {
                FileCompressionMono.Method = LantavoFileCompressionMethod.Deflate;
                FileCompressionMono.Value = DEFLATE_COMPRESSION_DEFAULT;
                FileCompressionMono.ConfirmOnSubmission = true;
            }
            // Grayscale
            if (fileImageColor.HasFlag(LantavoColorDepths.Grayscale))
            {
                FileCompressionGray.Method = LantavoFileCompressionMethod.Deflate;
                FileCompressionGray.Value = DEFLATE_COMPRESSION_DEFAULT;
                FileCompressionGray.ConfirmOnSubmission = true;
            }
            // Color
            if (fileImageColor.HasFlag(LantavoColorDepths.Color))
            {
                FileCompressionColor.Method = LantavoFileCompressionMethod.Deflate;
                FileCompressionColor.Value = DEFLATE_COMPRESSION_DEFAULT;
                FileCompressionColor.ConfirmOnSubmission = true;
            }
        }

        /// <summary>
        /// Mono is never given Jpeg: a flagged Bilevel becomes Undefined, while gray and color get
        /// quality 80 with ConfirmOnSubmission true.
        /// </summary>
        private void ResetToDefaultCompressionJpeg(LantavoColorDepths fileImageColor)
        {
            // Bilevel
            if (fileImageColor.HasFlag(LantavoColorDepths.Bilevel))
            {
                FileCompressionMono.Method = LantavoFileCompressionMethod.Undefined;
                FileCompressionMono.Value = null;
                FileCompressionMono.ConfirmOnSubmission = false;
            }
            // Grayscale
            if (fileImageColor.HasFlag(LantavoColorDepths.Grayscale))
            {
                FileCompressionGray.Method = LantavoFileCompressionMethod.Jpeg;
                FileCompressionGray.Value = JPEG_COMPRESSION_DEFAULT;
                FileCompressionGray.ConfirmOnSubmission = true;
            }
            // Color
            if (fileImageColor.HasFlag(LantavoColorDepths.Color))
            {
                FileCompressionColor.Method = LantavoFileCompressionMethod.Jpeg;
                FileCompressionColor.Value = JPEG_COMPRESSION_DEFAULT;
                FileCompressionColor.ConfirmOnSubmission = true;
            }
        }

        /// <summary>
        /// Mirrors the Jpeg helper with the JPEG 2000 rate of 25. A flagged mono channel becomes
        /// Undefined.
        /// </summary>
        private void ResetToDefaultCompressionJpeg2000(LantavoColorDepths fileImageColor)
        {
            // Bilevel
            if (fileImageColor.HasFlag(LantavoColorDepths.Bilevel))
            {
                FileCompressionMono.Method = LantavoFileCompressionMethod.Undefined;
                FileCompressionMono.Value = null;
                FileCompressionMono.ConfirmOnSubmission = false;
            }
            // Grayscale
            if (fileImageColor.HasFlag(LantavoColorDepths.Grayscale))
            {
                FileCompressionGray.Method = LantavoFileCompressionMethod.Jpeg2000;
                FileCompressionGray.Value = JPEG2000_COMPRESSION_DEFAULT;
                FileCompressionGray.ConfirmOnSubmission = true;
            }
            // Color
            if (fileImageColor.HasFlag(LantavoColorDepths.Color))
            {
                FileCompressionColor.Method = LantavoFileCompressionMethod.Jpeg2000;
                FileCompressionColor.Value = JPEG2000_COMPRESSION_DEFAULT;
                FileCompressionColor.ConfirmOnSubmission = true;
            }
        }

        /// <summary>
        /// Cal keeps no metadata or security: after the compression defaults, all twelve of those
        /// fields are reset.
        /// </summary>
        private void ResetToDefaultCalG4()
        {
            ResetToDefaultCompression(LantavoColorDepths.All);

            Title.Reset();
            Author.Reset();
            Subject.Reset();
            Keywords.Reset();
            Comment.Reset();
            Copyright.Reset();
            UserPassword.Reset();
            OwnerPassword.Reset();
            AllowPrinting.Reset();
            AllowModification.Reset();
            AllowAnnotationsSignatures.Reset();
            AllowGraphicExtraction.Reset();
        }

        /// <summary>
        /// Dwf enables only Title and Author, as empty strings awaiting confirmation, because those
        /// are the two fields GetArchivingGraphicsEngineParameter emits for Dwf.
        /// </summary>
        private void ResetToDefaultDwf()
        {
            ResetToDefaultCompression(LantavoColorDepths.All);

            // An empty value produces no "/title" switch, because GetValueEngineParameter skips
            // null or whitespace strings, so the default output carries no title until one is
            // entered.
            Title.Value = String.Empty;
            Title.ConfirmOnSubmission = true;
            Author.Value = String.Empty;
            Author.ConfirmOnSubmission = true;
            Subject.Reset();
            Keywords.Reset();
            Comment.Reset();
            Copyright.Reset();
            UserPassword.Reset();
            OwnerPassword.Reset();
            AllowPrinting.Reset();
            AllowModification.Reset();
            AllowAnnotationsSignatures.Reset();
            AllowGraphicExtraction.Reset();
        }

        /// <summary>
        /// Same field handling as Cal; only the compression defaults differ.
        /// </summary>
        private void ResetToDefaultJpeg()
        {
            ResetToDefaultCompression(LantavoColorDepths.All);

            Title.Reset();
            Author.Reset();
            Subject.Reset();
            Keywords.Reset();
            Comment.Reset();
            Copyright.Reset();
            UserPassword.Reset();
            OwnerPassword.Reset();
            AllowPrinting.Reset();
            AllowModification.Reset();
            AllowAnnotationsSignatures.Reset();
            AllowGraphicExtraction.Reset();
        }

        private void ResetToDefaultPdf()
        {
            ResetToDefaultCompression(LantavoColorDepths.All);

            // These empty values are placeholders with ConfirmOnSubmission set; they emit nothing
            // until filled.
            Title.Value = String.Empty;
            Title.ConfirmOnSubmission = true;
            Author.Value = String.Empty;
            Author.ConfirmOnSubmission = true;
            Subject.Value = String.Empty;
            Subject.ConfirmOnSubmission = true;
            Keywords.Value = String.Empty;
            Keywords.ConfirmOnSubmission = true;
            Comment.Reset();
            Copyright.Reset();
            // The owner password is an empty string rather than null.
            // GetSecurityGraphicsEngineParameter therefore takes its access branch and emits
            // "/access" even though neither password switch is written.
            UserPassword.Value = String.Empty;
            UserPassword.ConfirmOnSubmission = true;
            OwnerPassword.Value = String.Empty;
            OwnerPassword.ConfirmOnSubmission = true;
            // With all four permissions true, SetAccessFlag builds 4 | 8 | 32 | 16 = 60, emitted
            // as "/access=60".
            AllowPrinting.Value = true;
            AllowPrinting.ConfirmOnSubmission = true;
            AllowModification.Value = true;
            AllowModification.ConfirmOnSubmission = true;
            AllowAnnotationsSignatures.Value = true;
            AllowAnnotationsSignatures.ConfirmOnSubmission = true;
            AllowGraphicExtraction.Value = true;
            AllowGraphicExtraction.ConfirmOnSubmission = true;
        }

        /// <summary>
        /// PdfA keeps the descriptive fields but resets passwords and permissions, consistent with
        /// its parameter string having no security part.
        /// </summary>
        private void ResetToDefaultPdfA()
        {
            ResetToDefaultCompression(LantavoColorDepths.All);

            Title.Value = String.Empty;
            Title.ConfirmOnSubmission = true;
            Author.Value = String.Empty;
            Author.ConfirmOnSubmission = true;
            Subject.Value = String.Empty;
            Subject.ConfirmOnSubmission = true;
            Keywords.Value = String.Empty;
            Keywords.ConfirmOnSubmission = true;
            Comment.Reset();
            Copyright.Reset();
            // Reset passwords also make ContentEquals skip the permission flags when its own owner
            // password value is null.
            UserPassword.Reset();
            OwnerPassword.Reset();
            AllowPrinting.Reset();
            AllowModification.Reset();
            AllowAnnotationsSignatures.Reset();
            AllowGraphicExtraction.Reset();
        }

        private void ResetToDefaultTiff()
        {
            ResetToDefaultCompression(LantavoColorDepths.All);

            Title.Value = String.Empty;
            Title.ConfirmOnSubmission = true;
            Author.Value = String.Empty;
            Author.ConfirmOnSubmission = true;
            Subject.Value = String.Empty;
            Subject.ConfirmOnSubmission = true;
            // Keywords is reset for Tiff because the Tiff branch of the archiving switches does
            // not include it.
            Keywords.Reset();
            Comment.Value = String.Empty;
            Comment.ConfirmOnSubmission = true;
            Copyright.Value = String.Empty;
            Copyright.ConfirmOnSubmission = true;
            UserPassword.Reset();
            OwnerPassword.Reset();
            AllowPrinting.Reset();
            AllowModification.Reset();
            AllowAnnotationsSignatures.Reset();
            AllowGraphicExtraction.Reset();
        }

        /// <summary>
        /// Shared core of UpdateFrom and UpdateFixedPropertiesFrom. It copies the format first and
        /// then only the fields that format uses, resetting the rest.
        /// </summary>
        private void UpdateFromInternal(LantavoFileFormatOutputSetting other, Boolean fixedPropertiesOnly)
        {
            // The setter raises its notifications before the inner fields below are copied, so
            // listeners reacting to the format change still see the old inner values. When the
            // format does not change, no notification is raised at all.
            ImageDataFormat = other.ImageDataFormat;
            // The switch uses the source format, which was just written to this instance, so the
            // helpers' field choices match ImageDataFormat. A format outside the six copies only
            // ImageDataFormat.
            switch (other.ImageDataFormat)
            {
                case LantavoImageDataOutputFormat.Cal:
                    UpdateFromInternalCalG4(other, fixedPropertiesOnly);
                    break;
                case LantavoImageDataOutputFormat.Dwf:
                    UpdateFromInternalDwf(other, fixedPropertiesOnly);
                    break;
                case LantavoImageDataOutputFormat.Jpeg:
                    UpdateFromInternalJpeg(other, fixedPropertiesOnly);
                    break;
                case LantavoImageDataOutputFormat.Pdf:
                    UpdateFromInternalPdf(other, fixedPropertiesOnly);
                    break;
                case LantavoImageDataOutputFormat.PdfA:
                    UpdateFromInternalPdfA(other, fixedPropertiesOnly);
                    break;
                case LantavoImageDataOutputFormat.Tiff:
                    UpdateFromInternalTiff(other, fixedPropertiesOnly);
                    break;
            }
        }

        /// <summary>
        /// All three compression objects are copied as they are, including any gray or color
        /// values; only the metadata and security fields are reset.
        /// </summary>
        private void UpdateFromInternalCalG4(LantavoFileFormatOutputSetting other, Boolean fixedPropertiesOnly)
        {
            FileCompressionMono.UpdateFrom(other.FileCompressionMono, fixedPropertiesOnly);
            FileCompressionGray.UpdateFrom(other.FileCompressionGray, fixedPropertiesOnly);
            FileCompressionColor.UpdateFrom(other.FileCompressionColor, fixedPropertiesOnly);
            Title.Reset();
            Author.Reset();
            Subject.Reset();
            Keywords.Reset();
            Comment.Reset();
            Copyright.Reset();
            UserPassword.Reset();
            OwnerPassword.Reset();
            AllowPrinting.Reset();
            AllowModification.Reset();
            AllowAnnotationsSignatures.Reset();
            AllowGraphicExtraction.Reset();
        }

        /// <summary>
        /// Besides compression, only Title and Author are copied, matching the fields
        /// ResetToDefaultDwf enables.
        /// </summary>
        private void UpdateFromInternalDwf(LantavoFileFormatOutputSetting other, Boolean fixedPropertiesOnly)
        {
            FileCompressionMono.UpdateFrom(other.FileCompressionMono, fixedPropertiesOnly);
            FileCompressionGray.UpdateFrom(other.FileCompressionGray, fixedPropertiesOnly);
            FileCompressionColor.UpdateFrom(other.FileCompressionColor, fixedPropertiesOnly);
            Title.UpdateFrom(other.Title, fixedPropertiesOnly);
            Author.UpdateFrom(other.Author, fixedPropertiesOnly);
            Subject.Reset();
            Keywords.Reset();
            Comment.Reset();
            Copyright.Reset();
            UserPassword.Reset();
            OwnerPassword.Reset();
            AllowPrinting.Reset();
            AllowModification.Reset();
            AllowAnnotationsSignatures.Reset();
            AllowGraphicExtraction.Reset();
        }

        /// <summary>
        /// The source's mono compression is not copied for JPEG: mono is forced to Undefined first,
        /// and then gray and color are copied.
        /// </summary>
        private void UpdateFromInternalJpeg(LantavoFileFormatOutputSetting other, Boolean fixedPropertiesOnly)
        {
            // Bilevel
            ResetToDefaultCompressionUndefined(LantavoColorDepths.Bilevel);

            // fixedPropertiesOnly is forwarded unchanged to each inner UpdateFrom, which decides
            // what it copies.
            FileCompressionGray.UpdateFrom(other.FileCompressionGray, fixedPropertiesOnly);
            FileCompressionColor.UpdateFrom(other.FileCompressionColor, fixedPropertiesOnly);
            Title.Reset();
            Author.Reset();
            Subject.Reset();
            Keywords.Reset();
            Comment.Reset();
            Copyright.Reset();
            UserPassword.Reset();
            OwnerPassword.Reset();
            AllowPrinting.Reset();
            AllowModification.Reset();
            AllowAnnotationsSignatures.Reset();
            AllowGraphicExtraction.Reset();
        }

        private void UpdateFromInternalPdf(LantavoFileFormatOutputSetting other, Boolean fixedPropertiesOnly)
        {
            FileCompressionMono.UpdateFrom(other.FileCompressionMono, fixedPropertiesOnly);
            FileCompressionGray.UpdateFrom(other.FileCompressionGray, fixedPropertiesOnly);
            FileCompressionColor.UpdateFrom(other.FileCompressionColor, fixedPropertiesOnly);
            Title.UpdateFrom(other.Title, fixedPropertiesOnly);
            Author.UpdateFrom(other.Author, fixedPropertiesOnly);
            Subject.UpdateFrom(other.Subject, fixedPropertiesOnly);
            Keywords.UpdateFrom(other.Keywords, fixedPropertiesOnly);
            Comment.Reset();
            Copyright.Reset();
            UserPassword.UpdateFrom(other.UserPassword, fixedPropertiesOnly);
            OwnerPassword.UpdateFrom(other.OwnerPassword, fixedPropertiesOnly);
            AllowPrinting.UpdateFrom(other.AllowPrinting, fixedPropertiesOnly);
            AllowModification.UpdateFrom(other.AllowModification, fixedPropertiesOnly);
            AllowAnnotationsSignatures.UpdateFrom(other.AllowAnnotationsSignatures, fixedPropertiesOnly);
            AllowGraphicExtraction.UpdateFrom(other.AllowGraphicExtraction, fixedPropertiesOnly);
        }

        /// <summary>
        /// PdfA copies the descriptive fields but resets passwords and permissions, matching
        /// ResetToDefaultPdfA.
        /// </summary>
        private void UpdateFromInternalPdfA(LantavoFileFormatOutputSetting other, Boolean fixedPropertiesOnly)
        {
            FileCompressionMono.UpdateFrom(other.FileCompressionMono, fixedPropertiesOnly);
            FileCompressionGray.UpdateFrom(other.FileCompressionGray, fixedPropertiesOnly);
            FileCompressionColor.UpdateFrom(other.FileCompressionColor, fixedPropertiesOnly);
            Title.UpdateFrom(other.Title, fixedPropertiesOnly);
            Author.UpdateFrom(other.Author, fixedPropertiesOnly);
            Subject.UpdateFrom(other.Subject, fixedPropertiesOnly);
            Keywords.UpdateFrom(other.Keywords, fixedPropertiesOnly);
            Comment.Reset();
            Copyright.Reset();
            UserPassword.Reset();
            OwnerPassword.Reset();
            AllowPrinting.Reset();
            AllowModification.Reset();
            AllowAnnotationsSignatures.Reset();
            AllowGraphicExtraction.Reset();
        }

        private void UpdateFromInternalTiff(LantavoFileFormatOutputSetting other, Boolean fixedPropertiesOnly)
        {
            FileCompressionMono.UpdateFrom(other.FileCompressionMono, fixedPropertiesOnly);
            FileCompressionGray.UpdateFrom(other.FileCompressionGray, fixedPropertiesOnly);
            FileCompressionColor.UpdateFrom(other.FileCompressionColor, fixedPropertiesOnly);
            Title.UpdateFrom(other.Title, fixedPropertiesOnly);
            Author.UpdateFrom(other.Author, fixedPropertiesOnly);
            Subject.UpdateFrom(other.Subject, fixedPropertiesOnly);
            Keywords.Reset();
            Comment.UpdateFrom(other.Comment, fixedPropertiesOnly);
            Copyright.UpdateFrom(other.Copyright, fixedPropertiesOnly);
            UserPassword.Reset();
            OwnerPassword.Reset();
            AllowPrinting.Reset();
            AllowModification.Reset();
            AllowAnnotationsSignatures.Reset();
            AllowGraphicExtraction.Reset();
        }

        /// <summary>
        /// Combines the method switch and the value switch for one channel. For Pdf, PdfA and Tiff
        /// the method comes first: Deflate at level 3 gives "/pack=ZIP" followed by the deflate
        /// level switch. Jpeg output omits the method switch, and Cal and Dwf give an empty string.
        /// </summary>
        private static String GetCompressionGraphicsEngineParameter(LantavoImageDataOutputFormat imageDataOutputFormat, LantavoFileCompressionMethod fileCompressionMethod, Int32? fileCompressionValue)
        {
            switch (imageDataOutputFormat)
            {
                case LantavoImageDataOutputFormat.Cal:
                    return String.Empty;
                case LantavoImageDataOutputFormat.Dwf:
                    return String.Empty;
                case LantavoImageDataOutputFormat.Jpeg:
                    return GetCompressionValueEngineParameter(fileCompressionMethod, fileCompressionValue);
                case LantavoImageDataOutputFormat.Pdf:
                    return ConcatenateValueEngineParameters(GetCompressionMethodEngineParameter(fileCompressionMethod), GetCompressionValueEngineParameter(fileCompressionMethod, fileCompressionValue));
                case LantavoImageDataOutputFormat.PdfA:
                    return ConcatenateValueEngineParameters(GetCompressionMethodEngineParameter(fileCompressionMethod), GetCompressionValueEngineParameter(fileCompressionMethod, fileCompressionValue));
                case LantavoImageDataOutputFormat.Tiff:
                    return ConcatenateValueEngineParameters(GetCompressionMethodEngineParameter(fileCompressionMethod), GetCompressionValueEngineParameter(fileCompressionMethod, fileCompressionValue));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps methods to the engine's pack names, where Deflate is "ZIP", Jpeg2000 is "wavelet"
        /// and Unpacked is "store". Undefined and any other value give an empty string, which
        /// ConcatenateValueEngineParameters then drops.
        /// </summary>
        private static String GetCompressionMethodEngineParameter(LantavoFileCompressionMethod fileCompressionMethod) => fileCompressionMethod switch
        {
            LantavoFileCompressionMethod.G4 => "/pack=G4",
            LantavoFileCompressionMethod.RLC => "/pack=RLC",
            LantavoFileCompressionMethod.LZW => "/pack=LZW",
            LantavoFileCompressionMethod.Deflate => "/pack=ZIP",
            LantavoFileCompressionMethod.Jpeg => "/pack=JPG",
            LantavoFileCompressionMethod.Jpeg2000 => "/pack=wavelet",
            LantavoFileCompressionMethod.Unpacked => "/pack=store",
            _ => String.Empty,
        };

        /// <summary>
        /// The deflate level is cast to LantavoFileCompressionMethodDeflate? to select the enum
        /// overload below. Methods without an adjustable value contribute nothing here.
        /// </summary>
        private static String GetCompressionValueEngineParameter(LantavoFileCompressionMethod fileCompressionMethod, Int32? fileCompressionValue) => fileCompressionMethod switch
        {
            LantavoFileCompressionMethod.G4 => String.Empty,
            LantavoFileCompressionMethod.RLC => String.Empty,
            LantavoFileCompressionMethod.LZW => String.Empty,
            LantavoFileCompressionMethod.Deflate => GetValueEngineParameter("pack_opt=pack_level", (LantavoFileCompressionMethodDeflate?) fileCompressionValue),
            LantavoFileCompressionMethod.Jpeg => GetValueEngineParameter("quality", fileCompressionValue),
            LantavoFileCompressionMethod.Jpeg2000 => GetValueEngineParameter("pack_opt=pack_rate", fileCompressionValue),
            LantavoFileCompressionMethod.Unpacked => String.Empty,
            _ => String.Empty,
        };

        /// <summary>
        /// Metadata switches per format. Each value is quoted, and empty or null values vanish, so
        /// a Pdf with only the title "A" gives "/title="A"". Cal and Jpeg give an empty string, and
        /// an unknown format gives null.
        /// </summary>
        private String GetArchivingGraphicsEngineParameter()
        {
            switch (ImageDataFormat)
            {
                case LantavoImageDataOutputFormat.Cal:
                    return String.Empty;
                case LantavoImageDataOutputFormat.Dwf:
                    return ConcatenateValueEngineParameters(GetValueEngineParameter("title", Title.Value),
                                                            GetValueEngineParameter("author", Author.Value));
                case LantavoImageDataOutputFormat.Jpeg:
                    return String.Empty;
                case LantavoImageDataOutputFormat.Pdf:
                    return ConcatenateValueEngineParameters(GetValueEngineParameter("title", Title.Value),
                                                            GetValueEngineParameter("author", Author.Value),
                                                            GetValueEngineParameter("subject", Subject.Value),
                                                            GetValueEngineParameter("keywords", Keywords.Value));
                case LantavoImageDataOutputFormat.PdfA:
                    return ConcatenateValueEngineParameters(GetValueEngineParameter("title", Title.Value),
                                                            GetValueEngineParameter("author", Author.Value),
                                                            GetValueEngineParameter("subject", Subject.Value),
                                                            GetValueEngineParameter("keywords", Keywords.Value));
                case LantavoImageDataOutputFormat.Tiff:
                    return ConcatenateValueEngineParameters(GetValueEngineParameter("title", Title.Value),
                                                            GetValueEngineParameter("author", Author.Value),
                                                            GetValueEngineParameter("subject", Subject.Value),
                                                            GetValueEngineParameter("comment", Comment.Value),
                                                            GetValueEngineParameter("copyright", Copyright.Value));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only Pdf has security switches. The "/access" switch is added only when
        /// OwnerPassword.Value is not null; an empty-string owner password still counts as present.
        /// Every other listed format returns an empty string, and an unknown format returns null.
        /// </summary>
        private String GetSecurityGraphicsEngineParameter()
        {
            switch (ImageDataFormat)
            {
                case LantavoImageDataOutputFormat.Cal:
                    return String.Empty;
                case LantavoImageDataOutputFormat.Dwf:
                    return String.Empty;
                case LantavoImageDataOutputFormat.Jpeg:
                    return String.Empty;
                case LantavoImageDataOutputFormat.Pdf:
                    // Compared with null only, so an empty owner password from ResetToDefaultPdf
                    // still leads to the access branch. A null value takes the branch without the
                    // access switch.
                    if (OwnerPassword.Value != null)
                    {
                        // Starts as null, so when no permission is true the result stays null and
                        // no "/access" switch is written at all, instead of "/access=0".
                        Int32? access = null;
                        access = SetAccessFlag(access, AllowPrinting.Value,               ALLOW_PRINTING_ACCESS_FLAG);
                        access = SetAccessFlag(access, AllowModification.Value,           ALLOW_MODIFICATION_ACCESS_FLAG);
                        access = SetAccessFlag(access, AllowAnnotationsSignatures.Value, ALLOW_ANNOTATIONS_SIGNATURES_ACCESS_FLAG);
                        access = SetAccessFlag(access, AllowGraphicExtraction.Value,     ALLOW_GRAPHIC_EXTRACTION_ACCESS_FLAG);

                        // Subject and Keywords come out here as well as in the archiving part for
                        // Pdf, so with values set they appear in both parts of the final string.
                        return ConcatenateValueEngineParameters(
                            GetValueEngineParameter("password", UserPassword.Value),
                            GetValueEngineParameter("owner_password", OwnerPassword.Value),
                            GetValueEngineParameter("subject", Subject.Value),
                            GetValueEngineParameter("keywords", Keywords.Value),
                            GetValueEngineParameter("access", access));
                    }
                    else
                    {
                        // Without an owner password value, the permissions are not written
                        // regardless of their settings.
                        return ConcatenateValueEngineParameters(
                            GetValueEngineParameter("password", UserPassword.Value),
                            GetValueEngineParameter("owner_password", OwnerPassword.Value),
                            GetValueEngineParameter("subject", Subject.Value),
                            GetValueEngineParameter("keywords", Keywords.Value));
                    }
                case LantavoImageDataOutputFormat.PdfA:
                    return String.Empty;
                case LantavoImageDataOutputFormat.Tiff:
                    return String.Empty;
                default:
                    return null;
            }
        }

        /// <summary>
        /// ORs a flag into a nullable mask when the permission is true. For example, printing true,
        /// modification false, annotations null and graphic extraction true gives null, then 4, 4,
        /// 4, and finally 4 | 16 = 20.
        /// </summary>
        private static Int32? SetAccessFlag(Int32? access, Boolean? value, Int32 accessFlags)
        {
            // Both null and false leave the mask as it is, so unset permissions count as not
            // granted.
            if ((value != null) && (value.Value))
            {
                if (access != null)
                {
                    access |= accessFlags;
                }
                else
                {
                    // The first granted permission creates the mask instead of OR-ing into null;
                    // OR-ing into null would stay null under lifted operators.
                    access = accessFlags;
                }
            }
            return access;
        }

        /// <summary>
        /// String switches are written as /name="value". A null, empty or whitespace-only name or
        /// value gives an empty string, so the switch is left out instead of being written as an
        /// empty assignment.
        /// </summary>
        private static String GetValueEngineParameter(String parameterName, String parameterValue)
        {
            // Because whitespace-only counts as empty, a title of "   " produces no switch at all.
            if (!String.IsNullOrWhiteSpace(parameterName) && (!String.IsNullOrWhiteSpace(parameterValue)))
            {
                return String.Format(CultureInfo.InvariantCulture, "/{0}=\"{1}\"", parameterName, parameterValue);
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Number switches are unquoted and formatted with the invariant culture, so quality 80
        /// gives "/quality=80". A null value omits the switch.
        /// </summary>
        private static String GetValueEngineParameter(String parameterName, Int32? parameterValue)
        {
            // For a nullable, the null comparison and HasValue test the same thing; either one
            // alone gives the same result.
            if (!String.IsNullOrWhiteSpace(parameterName) && (parameterValue != null) && (parameterValue.HasValue))
            {
                return String.Format(CultureInfo.InvariantCulture, "/{0}={1}", parameterName, parameterValue);
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// The argument is an enum, so formatting writes the member name for the value, or the
        /// plain number when no member of LantavoFileCompressionMethodDeflate has that value.
        /// </summary>
        private static String GetValueEngineParameter(String parameterName, LantavoFileCompressionMethodDeflate? parameterValue)
        {
            if (!String.IsNullOrWhiteSpace(parameterName) && (parameterValue != null) && (parameterValue.HasValue))
            {
                return String.Format(CultureInfo.InvariantCulture, "/{0}={1}", parameterName, parameterValue);
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Joins the non-blank entries with single spaces. For example, ("/pack=JPG", "", null,
        /// "/quality=80") builds "/pack=JPG /quality=80 " and then trims it to "/pack=JPG
        /// /quality=80". If every entry is blank the result is an empty string, never null.
        /// </summary>
        private static String ConcatenateValueEngineParameters(params String[] args)
        {
            var result = new StringBuilder();
            // Null, empty and whitespace entries are skipped, so a null from an unknown-format
            // branch of a nested call drops out silently.
            foreach (var entry in args)
            {
                if (!String.IsNullOrWhiteSpace(entry))
                {
                    result.Append(entry);
                    result.Append(SEPARATOR);
                }
            }

            // At this point the text always ends in one trailing separator whenever at least one
            // entry was appended.
            var output = result.ToString();

            if (!String.IsNullOrWhiteSpace(output))
            {
                // The last separator is the trailing one just appended, so the cut removes only
                // that character even when a quoted value itself contains spaces.
                output = output.Substring(0, output.LastIndexOf(SEPARATOR));
            }

            return output;
        }

        /// <summary>
        /// Default is the enum's zero value until ResetToDefault, an update method or
        /// deserialization sets it.
        /// </summary>
        private LantavoImageDataOutputFormat _imageDataFormat;
        /// <summary>
        ///     The desired <see cref="LantavoImageDataOutputFormat">image output format</see>.
        /// </summary>
        [DataMember]
        public LantavoImageDataOutputFormat ImageDataFormat
        {
            get { return _imageDataFormat; }
            set
            {
                // Only an actual change raises PropertyChanged, so setting the same format twice
                // does not re-trigger the MultipageAllowed notification.
                if (_imageDataFormat != value)
                {
                    _imageDataFormat = value;
                    RaisePropertyChanged(ImageDataFormatPropertyName);
                }
            }
        }

        public const String ImageDataFormatPropertyName = "ImageDataFormat";

        /// <summary>
        /// The compression object for the mono channel. The setter compares references, so
        /// assigning a different object with equal content still raises PropertyChanged. The new
        /// object is not subscribed to Inner_PropertyChanged by the setter.
        /// </summary>
        private LantavoFileFormatOutputCompression _fileCompressionMono;
        /// <summary>
        ///     The file compression settings for the mono channel.
        /// </summary>
        [DataMember]
        public LantavoFileFormatOutputCompression FileCompressionMono
        {
            get { return _fileCompressionMono; }
            set
            {
                // The same reference-based guard and notification pattern is used by every
                // inner-object property below.
                if (!ReferenceEquals(_fileCompressionMono, value))
                {
                    _fileCompressionMono = value;
                    RaisePropertyChanged(nameof(FileCompressionMono));
                }
            }
        }

        private LantavoFileFormatOutputCompression _fileCompressionGray;
        /// <summary>
        ///     The file compression settings for the gray channel.
        /// </summary>
        [DataMember]
        public LantavoFileFormatOutputCompression FileCompressionGray
        {
            get { return _fileCompressionGray; }
            set
            {
                if (!ReferenceEquals(_fileCompressionGray, value))
                {
                    _fileCompressionGray = value;
                    RaisePropertyChanged(nameof(FileCompressionGray));
                }
            }
        }

        private LantavoFileFormatOutputCompression _fileCompressionColor;
        /// <summary>
        ///     The file compression settings for the color channel.
        /// </summary>
        [DataMember]
        public LantavoFileFormatOutputCompression FileCompressionColor
        {
            get { return _fileCompressionColor; }
            set
            {
                if (!ReferenceEquals(_fileCompressionColor, value))
                {
                    _fileCompressionColor = value;
                    RaisePropertyChanged(nameof(FileCompressionColor));
                }
            }
        }

        /// <summary>
        /// Title and the other string settings pair a value with a ConfirmOnSubmission flag.
        /// Whether they reach the output depends on ImageDataFormat and on the value not being
        /// blank.
        /// </summary>
        private LantavoStringValueConfirmOnSubmission _title;
        /// <summary>
        ///     The title of the document.
        /// </summary>
        [DataMember]
        public LantavoStringValueConfirmOnSubmission Title
        {
            get { return _title; }
            set
            {
                if (!ReferenceEquals(_title, value))
                {
                    _title = value;
                    RaisePropertyChanged(nameof(Title));
                }
            }
        }

        private LantavoStringValueConfirmOnSubmission _author;
        /// <summary>
        ///     The author name.
        /// </summary>
        [DataMember]
        public LantavoStringValueConfirmOnSubmission Author
        {
            get { return _author; }
            set
            {
                if (!ReferenceEquals(_author, value))
                {
                    _author = value;
                    RaisePropertyChanged(nameof(Author));
                }
            }
        }

        private LantavoStringValueConfirmOnSubmission _subject;
        /// <summary>
        ///     The subject of the document.
        /// </summary>
        [DataMember]
        public LantavoStringValueConfirmOnSubmission Subject
        {
            get { return _subject; }
            set
            {
                if (!ReferenceEquals(_subject, value))
                {
                    _subject = value;
                    RaisePropertyChanged(nameof(Subject));
                }
            }
        }

        private LantavoStringValueConfirmOnSubmission _keywords;
        /// <summary>
        ///     Keywords for the document. Keywords can be separated by a blank.
        /// </summary>
        [DataMember]
        public LantavoStringValueConfirmOnSubmission Keywords
        {
            get { return _keywords; }
            set
            {
                if (!ReferenceEquals(_keywords, value))
                {
                    _keywords = value;
                    RaisePropertyChanged(nameof(Keywords));
                }
            }
        }

        private LantavoStringValueConfirmOnSubmission _comment;
        /// <summary>
        ///     Additional comments for the document.
        /// </summary>
        [DataMember]
        public LantavoStringValueConfirmOnSubmission Comment
        {
            get { return _comment; }
            set
            {
                if (!ReferenceEquals(_comment, value))
                {
                    _comment = value;
                    RaisePropertyChanged(nameof(Comment));
                }
            }
        }

        private LantavoStringValueConfirmOnSubmission _copyright;
        /// <summary>
        ///     The copyright message.
        /// </summary>
        [DataMember]
        public LantavoStringValueConfirmOnSubmission Copyright
        {
            get { return _copyright; }
            set
            {
                if (!ReferenceEquals(_copyright, value))
                {
                    _copyright = value;
                    RaisePropertyChanged(nameof(Copyright));
                }
            }
        }

        /// <summary>
        /// Emitted only for Pdf, as "/password"; a blank value emits nothing.
        /// </summary>
        private LantavoStringValueConfirmOnSubmission _userPassword;
        /// <summary>
        ///     The password needed to open the PDF file. If this is empty, no password will be needed and this
        ///     implies full rights in the PDF viewer application.
        /// </summary>
        [DataMember]
        public LantavoStringValueConfirmOnSubmission UserPassword
        {
            get { return _userPassword; }
            set
            {
                if (!ReferenceEquals(_userPassword, value))
                {
                    _userPassword = value;
                    RaisePropertyChanged(nameof(UserPassword));
                }
            }
        }

        private LantavoStringValueConfirmOnSubmission _ownerPassword;
        /// <summary>
        ///     The password that allows full rights in PDF viewer application regardless of user password.
        /// </summary>
        [DataMember]
        public LantavoStringValueConfirmOnSubmission OwnerPassword
        {
            get { return _ownerPassword; }
            set
            {
                if (!ReferenceEquals(_ownerPassword, value))
                {
                    _ownerPassword = value;
                    RaisePropertyChanged(nameof(OwnerPassword));
                }
            }
        }

        /// <summary>
        /// Read by GetSecurityGraphicsEngineParameter as a nullable boolean, where true adds 4 to
        /// the access mask and false or null add nothing.
        /// </summary>
        private LantavoBooleanValueConfirmOnSubmission _allowPrinting;
        /// <summary>
        ///     Boolean value that enables or disables printing in the PDF viewer application.
        /// </summary>
        [DataMember]
        public LantavoBooleanValueConfirmOnSubmission AllowPrinting
        {
            get { return _allowPrinting; }
            set
            {
                if (!ReferenceEquals(_allowPrinting, value))
                {
                    _allowPrinting = value;
                    RaisePropertyChanged(nameof(AllowPrinting));
                }
            }
        }

        private LantavoBooleanValueConfirmOnSubmission _allowModification;
        /// <summary>
        ///     Boolean value that enables or disables modification in the PDF viewer application.
        /// </summary>
        [DataMember]
        public LantavoBooleanValueConfirmOnSubmission AllowModification
        {
            get { return _allowModification; }
            set
            {
                if (!ReferenceEquals(_allowModification, value))
                {
                    _allowModification = value;
                    RaisePropertyChanged(nameof(AllowModification));
                }
            }
        }

        private LantavoBooleanValueConfirmOnSubmission _allowAnnotationsSignatures;
        /// <summary>
        ///     Boolean value that enables or disables annotations and signatures in the PDF viewer application.
        /// </summary>
        [DataMember]
        public LantavoBooleanValueConfirmOnSubmission AllowAnnotationsSignatures
        {
            get { return _allowAnnotationsSignatures; }
            set
            {
                if (!ReferenceEquals(_allowAnnotationsSignatures, value))
                {
                    _allowAnnotationsSignatures = value;
                    RaisePropertyChanged(nameof(AllowAnnotationsSignatures));
                }
            }
        }

        private LantavoBooleanValueConfirmOnSubmission _allowGraphicExtraction;
        /// <summary>
        ///     Boolean value that enables or disables graphic extraction in the PDF viewer application.
        /// </summary>
        [DataMember]
        public LantavoBooleanValueConfirmOnSubmission AllowGraphicExtraction
        {
            get { return _allowGraphicExtraction; }
            set
            {
                if (!ReferenceEquals(_allowGraphicExtraction, value))
                {
                    _allowGraphicExtraction = value;
                    RaisePropertyChanged(nameof(AllowGraphicExtraction));
                }
            }
        }

        /// <summary>
        ///     Indicates if the specified object has the equal value as this instance.
        /// </summary>
        /// <param name="other">
        ///     Another instance to check equality with.
        /// </param>
        /// <param name="ignoreId">
        ///     Whether ids of <see cref="IIdentifiable"/> objects should be ignored.
        /// </param>
        /// <returns>
        ///     <c>True</c> if the specified object has the equal value as this instance; otherwise <c>false</c>.
        /// </returns>
        public virtual Boolean ValueEquals(LantavoFileFormatOutputSetting other, Boolean ignoreId)
        {
            // Same type and identity checks as the other equality methods: null is unequal, the
            // same reference is equal, and different runtime types are unequal.
            if (other == null) return false;
            if (ReferenceEquals(other, this)) return true;
            if (other.GetType() != GetType()) return false;

            // Differs from the parameterless-flag overload by stopping at the first mismatch with
            // an early return and by forwarding ignoreId to every inner comparison.
            if (ImageDataFormat != other.ImageDataFormat) return false;

            // Null-aware: two null inner objects compare equal, and if only one side is null the
            // result is false. Otherwise the inner ValueEquals decides.
            if (FileCompressionMono == null ? other.FileCompressionMono != null : !FileCompressionMono.ValueEquals(other.FileCompressionMono, ignoreId)) return false;
            if (FileCompressionGray == null ? other.FileCompressionGray != null : !FileCompressionGray.ValueEquals(other.FileCompressionGray, ignoreId)) return false;
            if (FileCompressionColor == null ? other.FileCompressionColor != null : !FileCompressionColor.ValueEquals(other.FileCompressionColor, ignoreId)) return false;

            if (Title == null ? other.Title != null : !Title.ValueEquals(other.Title, ignoreId)) return false;
            if (Author == null ? other.Author != null : !Author.ValueEquals(other.Author, ignoreId)) return false;
            if (Subject == null ? other.Subject != null : !Subject.ValueEquals(other.Subject, ignoreId)) return false;
            if (Keywords == null ? other.Keywords != null : !Keywords.ValueEquals(other.Keywords, ignoreId)) return false;
            if (Comment == null ? other.Comment != null : !Comment.ValueEquals(other.Comment, ignoreId)) return false;
            if (Copyright == null ? other.Copyright != null : !Copyright.ValueEquals(other.Copyright, ignoreId)) return false;
            if (UserPassword == null ? other.UserPassword != null : !UserPassword.ValueEquals(other.UserPassword, ignoreId)) return false;
            if (OwnerPassword == null ? other.OwnerPassword != null : !OwnerPassword.ValueEquals(other.OwnerPassword, ignoreId)) return false;

            if (AllowPrinting == null ? other.AllowPrinting != null : !AllowPrinting.ValueEquals(other.AllowPrinting, ignoreId)) return false;
            if (AllowModification == null ? other.AllowModification != null : !AllowModification.ValueEquals(other.AllowModification, ignoreId)) return false;
            if (AllowAnnotationsSignatures == null ? other.AllowAnnotationsSignatures != null : !AllowAnnotationsSignatures.ValueEquals(other.AllowAnnotationsSignatures, ignoreId)) return false;
            if (AllowGraphicExtraction == null ? other.AllowGraphicExtraction != null : !AllowGraphicExtraction.ValueEquals(other.AllowGraphicExtraction, ignoreId)) return false;

            return true;
        }

        /// <summary>
        /// Makes this instance match other by copying the format and calling ValueEqualizeTo on
        /// each inner object. The inner calls receive null rather than actionWhenRemoved. Unlike
        /// UpdateFrom, every field is visited regardless of format, and null input throws
        /// ArgumentNullException.
        /// </summary>
        public void ValueEqualizeTo(LantavoFileFormatOutputSetting other, Action<Object> actionWhenRemoved)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            // Written before the inner objects, so the format-change notifications fire while the
            // inner objects still hold their old values.
            ImageDataFormat = other.ImageDataFormat;
            FileCompressionMono.ValueEqualizeTo(other.FileCompressionMono, null);
            FileCompressionGray.ValueEqualizeTo(other.FileCompressionGray, null);
            FileCompressionColor.ValueEqualizeTo(other.FileCompressionColor, null);
            Title.ValueEqualizeTo(other.Title, null);
            Author.ValueEqualizeTo(other.Author, null);
            Subject.ValueEqualizeTo(other.Subject, null);
            Keywords.ValueEqualizeTo(other.Keywords, null);
            Comment.ValueEqualizeTo(other.Comment, null);
            Copyright.ValueEqualizeTo(other.Copyright, null);
            UserPassword.ValueEqualizeTo(other.UserPassword, null);
            OwnerPassword.ValueEqualizeTo(other.OwnerPassword, null);
            AllowPrinting.ValueEqualizeTo(other.AllowPrinting, null);
            AllowModification.ValueEqualizeTo(other.AllowModification, null);
            AllowAnnotationsSignatures.ValueEqualizeTo(other.AllowAnnotationsSignatures, null);
            AllowGraphicExtraction.ValueEqualizeTo(other.AllowGraphicExtraction, null);
        }

        #region INotifyPropertyChanged Member

        /// <summary>
        ///     Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Raises the <see cref="PropertyChanged" /> event with the provided arguments.
        /// </summary>
        /// <param name="propertyName">
        ///     The property name
        /// </param>
        /// <remarks>
        ///     See https://msdn.microsoft.com/en-us/library/ms743695.aspx
        /// </remarks>
        protected void RaisePropertyChanged(String propertyName)
        {
            // A new event-args object is created for each raise, and the sender is always this
            // instance, including for the MultipageAllowed notification.
            LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
