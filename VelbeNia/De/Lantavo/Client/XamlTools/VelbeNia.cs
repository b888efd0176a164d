using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Infragistics.Windows.DockManager;
using Infragistics.Windows.Ribbon;
using System.ComponentModel;
using De.Lantavo.Common.Localization;
using FormattedText = System.Windows.Media.FormattedText;
using System.Globalization;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System.Windows.Threading;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>
    /// Holds some helper methods and properties related to the xaml.
    /// </summary>
    public static class VelbeNia
    {
        #region Methods for Custom Dependency Properties

        /// <summary>
        /// Registers a dependency property whose name is taken from the member expression, with a
        /// coerce callback and an update trigger of PropertyChanged.
        /// </summary>
        public static DependencyProperty RegisterDependencyProperty<TOwner, TProperty>(Expression<Func<TOwner, TProperty>> expression,
            TProperty defaultValue = default, bool bindsTwoWayByDefault = false, PropertyChangedCallback propertyChangedCallback = null,
            CoerceValueCallback? coerceValueCallback = null)
        {
            return
                RegisterDependencyProperty<TOwner, TProperty>(expression, defaultValue, bindsTwoWayByDefault, default(UpdateSourceTrigger?), propertyChangedCallback, coerceValueCallback, null);
        }


        /// <summary>
        /// Same as the overload above without a coerce callback.
        /// </summary>
        public static DependencyProperty RegisterDependencyProperty<TOwner, TProperty>(Expression<Func<TOwner, TProperty>> expression,
            TProperty defaultValue, bool bindsTwoWayByDefault, PropertyChangedCallback propertyChangedCallback)
        {
            return
                RegisterDependencyProperty<TOwner, TProperty>(expression, defaultValue, bindsTwoWayByDefault, default(UpdateSourceTrigger?), propertyChangedCallback, null, null);
        }

        /// <summary>
        /// Registers with caller-built metadata; the default value, two-way flag and callbacks come
        /// only from that metadata.
        /// </summary>
        public static DependencyProperty RegisterDependencyProperty<TOwner, TProperty>(Expression<Func<TOwner, TProperty>> expression, FrameworkPropertyMetadata propertyMetadata)
        {
            return
                RegisterDependencyProperty<TOwner, TProperty>(expression, default(TProperty), false, default(UpdateSourceTrigger?), null, null, propertyMetadata);
        }

        /// <summary>
        /// Shared registration path for all public overloads. Registering the same name twice on
        /// one owner type makes WPF throw, so each call must run once per property, usually from a
        /// static field initializer.
        /// </summary>
        private static DependencyProperty RegisterDependencyProperty<TOwner, TProperty>(Expression<Func<TOwner, TProperty>> expression,
            TProperty defaultValue, bool bindsTwoWayByDefault, UpdateSourceTrigger? defaultUpdateSourceTriggerOrNull,
            PropertyChangedCallback? propertyChangedCallback, CoerceValueCallback? coerceValueCallback, FrameworkPropertyMetadata? propertyMetadata)
        {
            UpdateSourceTrigger defaultUpdateSourceTrigger;
            if ((defaultUpdateSourceTriggerOrNull != null) && (defaultUpdateSourceTriggerOrNull.Value != UpdateSourceTrigger.Default))
                defaultUpdateSourceTrigger = defaultUpdateSourceTriggerOrNull.Value;
            else
                defaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            // A caller-supplied metadata object wins completely: default value, two-way flag,
            // trigger and callbacks given alongside it are ignored.
            if (propertyMetadata == null)
            {
                propertyMetadata = new FrameworkPropertyMetadata
                {
                    DefaultValue = defaultValue,
                    BindsTwoWayByDefault = bindsTwoWayByDefault,
                    DefaultUpdateSourceTrigger = defaultUpdateSourceTrigger,
                    PropertyChangedCallback = propertyChangedCallback,
                    CoerceValueCallback = coerceValueCallback
                };
            }

            // The property name comes from the member in the lambda, so renaming the CLR wrapper
            // renames the registered property as well.
            return DependencyProperty.Register(LantavoNewToolsPortable.GetMemberName(expression), typeof(TProperty), typeof(TOwner), propertyMetadata);
        }

        /// <summary>
        /// Adds an <see cref="EventHandler"/> for rendering the custom dependency property.
        /// </summary>
        /// <param name="component">Part of the control which supports the corresponding dependency property.</param>
        /// <param name="property">Dependency property.</param>
        /// <param name="handler">Handler.</param>
        public static void AddValueChangedHandler(this object component, DependencyProperty property, EventHandler handler)
        {
            // The property's owner type is used as the descriptor lookup type; a null property
            // reaches the next overload and throws there.
            AddValueChangedHandler(component, property, property?.OwnerType, handler);
        }

        public static void AddValueChangedHandler(this object component, DependencyProperty property, Type type, EventHandler handler)
        {
            if (component == null)
                throw new ArgumentNullException("component");
            if (property == null)
                throw new ArgumentNullException("property");
            if (type == null)
                throw new ArgumentNullException("type");
            if (handler == null)
                throw new ArgumentNullException("handler");

            // The descriptor is null when the property does not apply to the given type; that case
            // is only traced, so no handler is attached and no exception is raised.
            var dpd = DependencyPropertyDescriptor.FromProperty(property, type);

            if (dpd != null)
            {
                // The descriptor holds the handler strongly, so the component stays reachable
                // until the handler is removed.
                dpd.AddValueChanged(component, handler);
            }
            else
            {
                LantavoTracer.TraceWarning("{0} is not a dependency property for {1}.", property.Name, type.Name);
            }
        }
        #endregion

        #region UI Common
        /// <summary>
        /// A wrapper to make <see cref="CultureInfo"/> usable in an ItemsControl
        /// </summary>
        public static ReadOnlyObservableCollection<LantavoXamlCultureWrapper> AvailableCultures { get; } = new ReadOnlyObservableCollection<LantavoXamlCultureWrapper>(
            new ObservableCollection<LantavoXamlCultureWrapper>(LantavoLocalization.AvailableCultures.Select(c => new LantavoXamlCultureWrapper(c))));

        public static LantavoXamlCultureWrapper CurrentCulture
        {
            get
            {
                // Matches the current culture through its closest available culture, so a specific
                // culture still selects its listed entry; null when nothing matches.
                return AvailableCultures.FirstOrDefault(
                    x => x.Culture.Equals(LantavoLocalization.GetAvailableCulture(LantavoLocalization.CurrentCulture?.Culture, false)?.Culture));
            }
            set
            {
                // The wrapper is handed to the localization layer as is.
                LantavoLocalization.CurrentCulture = value;
            }
        }

        /// <summary>
        /// Provides an <see cref="ImageSource"/> for the given <see cref="LantavoStampSetting"/>.
        /// This method creates a new object each time and doesn't cache the result.
        /// </summary>
        /// <param name="stampSetting">The <see cref="LantavoStampSetting"/> for which the <see cref="ImageSource"/>
        /// is supposed to be generated.</param>
        /// <param name="visual">The context <see cref="Visual"/>.</param>
        /// <returns>If <paramref name="stampSetting"/> is not null, the corresponding <see cref="ImageSource"/>
        /// will be returned. Otherwise <c>null</c> is returned.</returns>
        public static ImageSource MakeStampImage(LantavoStampSetting stampSetting, Visual? visual)
        {
            if (stampSetting == null) return null;

            // Set `flags` for usefull information
            var withoutText = string.IsNullOrEmpty(stampSetting.TextContent);
            // Padding and border decisions below depend on these flags, so text-only or image-only
            // stamps get no spacing.
            var withoutImageSource = string.IsNullOrEmpty(stampSetting.ImagePath);

            // Set `constants' (They don't come from the stampSetting.)
            Brush maskBrush = Brushes.DimGray;
            Brush textBrush = new SolidColorBrush(stampSetting.TextFontColor.ToColor());

            // Set `variables`: brush for mask-/stamp-base
            Brush stampBackground = (stampSetting.MergingMethod == LantavoStampMergingMethod.Alpha)
                ? Brushes.White
                : Brushes.Transparent;

            // Set `variables`: brush for font; new FormattedText; boundingRect
            var fontFamily = new FontFamily(stampSetting.TextFontFamily ?? string.Empty);
            // Without a visual, text is measured at 1 pixel per DIP, which can differ from
            // on-screen DPI.
            var pixelsPerDip = (visual != null)
                ? VisualTreeHelper.GetDpi(visual).PixelsPerDip
                : 1
            ;
            var textFormatted = GetTextFormatted(stampSetting, fontFamily, pixelsPerDip);
            textFormatted.SetTextDecorations(stampSetting.TextFontIsUnderline ? TextDecorations.Underline : null);
            // The ink bounds are used instead of the layout box, so the stamp hugs the glyphs;
            // rect.X and rect.Y are subtracted later to place the ink at x1, y1.
            var rect = textFormatted.GetBoundingRect();

            // Set `variables`: stamp-desings
            double width, height, x1, x2, y1, y2;

            // Set sizes, strings don't lie
            double textWidth = rect.Width;
            double textheight = rect.Height;
            double imageWidth = stampSetting.ImageWidth;
            double imageHeigth = stampSetting.ImageHeight;

            // Set Padding for Spacing
            var textPaddingHorizontal = withoutText|withoutImageSource ? 0 : stampSetting.TextImageHorizontalSpacing;
            // Spacing is applied only when both text and image exist; the bitwise OR on bools
            // gives the same result as a logical OR.
            var textPaddingVertical = withoutText|withoutImageSource ? 0 : stampSetting.TextImageVerticalSpacing;

            // x1/y1 position the text, x2/y2 position the image placeholder, and width/height size
            // the whole stamp.
            switch (stampSetting.TextImagePlacement)
            {
                // Text and image share a center. Example: text 100 wide, image 40 wide, no
                // spacing: x1 = 0, x2 = 30, width = 100.
                case LantavoTextImagePlacement.ImageInText:
                    // "in" branch, all design calculations only depend on the given sizes.

                    if(imageWidth < textWidth)
                    {
                        x1 = textPaddingHorizontal;
                        x2 = (textWidth - imageWidth) / 2;
                    }
                    else
                    {
                        // With a wider image, the text is shifted by half the difference. Example:
                        // image 80, text 50: x1 = 15.
                        x1 = (imageWidth - textWidth) / 2 + textPaddingHorizontal;
                        x2 = 0;
                    }

                    if(imageHeigth < textheight)
                    {
                        y1 = textPaddingVertical;
                        y2 = (textheight - imageHeigth) / 2;
                    }
                    else
                    {
                        y1 = (imageHeigth - textheight) / 2 + textPaddingVertical;
                        y2 = 0;
                    }

                    width = Math.Max(textWidth, imageWidth);
                    height = Math.Max(textheight, imageHeigth);

                    break;
                case LantavoTextImagePlacement.ImageBottomText:
                // Text and image are stacked and centered horizontally.
                case LantavoTextImagePlacement.ImageTopText:
                    // "vertical" branch, pay attention on the computation of x1 (as 'text branch' also uses it).
                    // it's not possible to have the x without it
                    y1 = (stampSetting.TextImagePlacement == LantavoTextImagePlacement.ImageBottomText)
                        ?  0                    // Above / Align Top
                        : imageHeigth + textPaddingHorizontal;  // Below / Align Bottom
                    // For ImageBottomText the text sits at the top and the image below it at text
                    // height plus vertical spacing.
                    y2 = (stampSetting.TextImagePlacement == LantavoTextImagePlacement.ImageBottomText) 
                        ? textheight + textPaddingVertical // Below / Align Bottom
                        : 0                         // Above / Align Top
                    ;

                    if (imageWidth < textWidth)
                    {
                        x1 = 0;
                        x2 = (textWidth - imageWidth) / 2;
                    }
                    else
                    {
                        x1 = (imageWidth - textWidth) / 2;
                        x2 = 0;
                    }
                    
                    width = Math.Max(textWidth, imageWidth);
                    // The height adds the horizontal spacing, while y2 uses the vertical spacing,
                    // so the two only line up when both spacings are equal.
                    height = textPaddingHorizontal + textheight + imageHeigth;

                    break;
                case LantavoTextImagePlacement.ImageLeftText:
                case LantavoTextImagePlacement.ImageRightText:
                // Unknown placements fall through to the side-by-side layout.
                default:
                    // "text" branch, the rest depends on the x computation.
                    // it's not possible to have the x without it
                    x1 = (stampSetting.TextImagePlacement == LantavoTextImagePlacement.ImageRightText) 
                        ? 0 // Left
                        : imageWidth + textPaddingHorizontal // Right
                    ;
                    x2 = (stampSetting.TextImagePlacement == LantavoTextImagePlacement.ImageRightText) 
                        ? textWidth + textPaddingHorizontal // Right
                        : 0  // Left
                    ;

                    // Vertically centers the shorter of text and image. Example: text 20 high,
                    // image 40: y1 = 10.
                    if(imageHeigth < textheight)
                    {
                        y1 = 0;
                        y2 = (textheight - imageHeigth) / 2;
                    }
                    else
                    {
                        y1 = (imageHeigth - textheight) / 2;
                        y2 = 0;
                    }
                    
                    width = textPaddingHorizontal + textWidth + imageWidth;
                    height = Math.Max(textheight, imageHeigth);
                    break;
            }
            // add a small border
            var padding = withoutImageSource ? 0 : 2;
            x1 += padding;
            y1 += padding;
            x2 += padding;
            y2 += padding;
            width += padding * 2;
            height += padding * 2;

            // Designs and Drawing

            // Geometry for the text (we will need this information to have a FormattedText Boundingbox, used for the mask-image).
            var geometryText = textFormatted.BuildGeometry(
                new Point(
                    x1 - rect.X,
                    y1 - rect.Y
                    )
                );

            // Add the base for the mask-image (here the physical size of the design is used for example width -> width).
            var geometryBase = new RectangleGeometry(new Rect(new Point(0, 0),new Size(width, height)));
            // Add the mask-image to the base.
            var geometryMask = new RectangleGeometry(new Rect(new Point(x2, y2), new Size(imageWidth, imageHeigth)));

            // Create the Geometric models that will be used to create a drawing group and will be our layers
            var drawingText = new GeometryDrawing(textBrush, null, geometryText);
            var drawingBase = new GeometryDrawing(stampBackground, null, geometryBase);
            var drawingMask = new GeometryDrawing(maskBrush, null, geometryMask);
            // The drawing order sets the layers: background, then the gray image placeholder, then
            // the text on top.
            var dg = new DrawingGroup
            {
                Children =
                {
                    drawingBase,
                    // Mask
                    drawingMask,
                    drawingText
                },
                Opacity = stampSetting.Opacity
            };

            // A new DrawingImage is built on every call; nothing is cached or frozen.
            return new DrawingImage(dg);
        }

        /// <summary>
        /// Creates a <see cref="FormattedText"/> based on the <see cref="LantavoStampSetting"/>.<br />
        /// An alternative for the <see cref="LantavoStampSetting.Text"/>-Property with multiple font families.
        /// </summary>
        /// <param name="stampSetting">The <see cref="LantavoStampSetting"/> for which the string is supposed to be generated.</param>
        /// <param name="fontFamily">The fontfamily for which the string is supposed to be generated.</param>
        /// <param name="pixelsPerDip">The default Pixels per Device Independent Pixel. Default is 1.</param>
        /// <returns>A <see cref="FormattedText"/>-Object with the text and formatting.</returns>
        private static FormattedText GetTextFormatted(LantavoStampSetting stampSetting, FontFamily fontFamily, double pixelsPerDip = 1)
        {
            // The invariant culture and left-to-right flow are used regardless of UI culture; the
            // brush is irrelevant because the text is re-filled from its geometry.
            return new FormattedText(
                stampSetting.TextContent ?? string.Empty,
                CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                new Typeface(
                    fontFamily,
                    stampSetting.TextFontIsItalic ? FontStyles.Italic : FontStyles.Normal,
                    stampSetting.TextFontIsBold ? FontWeights.Bold : FontWeights.Normal,
                    FontStretches.Normal
                ),
                stampSetting.TextFontHeight,
                Brushes.Black,
                pixelsPerDip
            );
        }

        /// <summary>
        /// Returns the ink box of the text, which can be narrower or offset from Width and Height
        /// because of overhangs.
        /// </summary>
        public static Rect GetBoundingRect(this FormattedText value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            var x1 = value.OverhangLeading;
            // The top of the ink is the bottom of the ink (Height + OverhangAfter) minus its
            // Extent.
            var y1 = value.Height + value.OverhangAfter - value.Extent;
            var width = value.Width - value.OverhangTrailing - value.OverhangLeading;
            var height = value.Extent;
            return new Rect(x1, y1, width, height);
        }

        /// <summary>
        /// Converts a <see cref="LantavoColorQuad"/> into a <see cref="Color"/>.
        /// </summary>
        /// <param name="colorQuad"><see cref="LantavoColorQuad"/> that gets converted.</param>
        /// <returns>The converted <see cref="LantavoColorQuad"/>.</returns>
        public static Color ToColor(this LantavoColorQuad colorQuad)
        {
            if (colorQuad == null) throw new ArgumentNullException(nameof(colorQuad));
            // The quad stores R, G, B in Value0..Value2 and alpha in Value3; each value is cast to
            // a byte, so values above 255 wrap.
            return Color.FromArgb((byte)colorQuad.Value3, (byte)colorQuad.Value0, (byte)colorQuad.Value1, (byte)colorQuad.Value2);
        }

        /// <summary>
        /// Converts a <see cref="Color"/> into a <see cref="LantavoColorQuad"/>.
        /// </summary>
        /// <param name="colorQuad"><see cref="LantavoColorQuad"/> that gets filled.</param>
        /// <param name="color"><see cref="Color"/> that is the source.</param>
        public static void UpdateFromColor(this LantavoColorQuad colorQuad, Color color)
        {
            if (colorQuad == null) throw new ArgumentNullException(nameof(colorQuad));
            // Mirrors ToColor's slot layout so a round trip keeps the color.
            colorQuad.Value3 = color.A;
            colorQuad.Value0 = color.R;
            colorQuad.Value1 = color.G;
            colorQuad.Value2 = color.B;
        }

        /// <summary>
        /// Convert a hexstring into a <see cref="SolidColorBrush"/>.
        /// </summary>
        /// <param name="value">The given hex color string.</param>
        /// <returns>A converted <see cref="SolidColorBrush"/>.</returns>
        public static SolidColorBrush? NewSolidColorBrush(string value)
        {
            return NewSolidColorBrush(value, null);
        }

        /// <summary>
        /// Convert a hexstring into a <see cref="SolidColorBrush"/> with a predefined fallback.
        /// </summary>
        /// <param name="value">The given hex color string.</param>
        /// <param name="fallback">The fallback value for when the hexstring could not be converted.</param>
        /// <returns>A converted <see cref="SolidColorBrush"/> from the string or a fallback from <paramref name="fallback"/>.</returns>
        public static SolidColorBrush? NewSolidColorBrush(string value, SolidColorBrush? fallback)
        {
            object? cc;
            try
            {
                // Accepts any string WPF's color converter understands, including named colors,
                // not only hex strings.
                cc = ColorConverter.ConvertFromString(value);
            }
            catch (FormatException)
            {
                // A null value throws an exception other than FormatException, which this catch
                // does not handle.
                return fallback;
            }
            if (cc is Color color)
            {
                return new SolidColorBrush(color);
            }
            // Reached when the converter returns something other than a Color.
            return fallback;
        }

        /// <summary>
        /// Creates a correctly frozen and disposed <see cref="BitmapImage"/> from the file in the given path.
        /// </summary>
        /// <param name="imagePath">Path of the image.</param>
        /// <returns>A new <see cref="BitmapImage"/> or null, if <paramref name="imagePath"/> was invalid or couldn't be read.</returns>
        public static BitmapImage? CreateBitmapImageFromPath(string? imagePath)
        {
            BitmapImage? result = null;
            // Null, empty or whitespace paths give null and only a warning trace.
            if (!string.IsNullOrWhiteSpace(imagePath))
            {
                try
                {
                    BitmapImage image = new BitmapImage();
                    using (var fileStream = File.OpenRead(imagePath))
                    {
                        // BitmapImage.StreamSource must be in a BeginInit/EndInit block.
                        image.BeginInit();
                        // Needed to trigger the proper invalidation when an existing image file is overwritten
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        // OnLoad reads the whole file during EndInit, so the stream can be closed
                        // by the using block right after.
                        image.StreamSource = fileStream;
                        image.EndInit();
                    }
                    // Causes the BitmapImage to be unmodifiable and thread-safe.
                    image.Freeze();

                    result = image;
                }
                catch (ArgumentNullException ex)
                {
                    LantavoTracer.TraceException(ex, "Can't create BitmapImage: {0}", imagePath);
                }
                catch (ArgumentException ex)
                {
                    LantavoTracer.TraceException(ex, "Can't create BitmapImage: {0}", imagePath);
                }
                catch (PathTooLongException ex)
                {
                    LantavoTracer.TraceException(ex, "Can't create BitmapImage: {0}", imagePath);
                }
                catch (DirectoryNotFoundException ex)
                {
                    LantavoTracer.TraceException(ex, "Can't create BitmapImage: {0}", imagePath);
                }
                catch (UnauthorizedAccessException ex)
                {
                    LantavoTracer.TraceException(ex, "Can't create BitmapImage: {0}", imagePath);
                }
                catch (FileNotFoundException ex)
                {
                    LantavoTracer.TraceException(ex, "Can't create BitmapImage: {0}", imagePath);
                }
                catch (NotSupportedException ex)
                {
                    LantavoTracer.TraceException(ex, "Can't create BitmapImage: {0}", imagePath);
                }
                catch (IOException ex)
                {
                    LantavoTracer.TraceException(ex, "Can't create BitmapImage: {0}", imagePath);
                }
                catch (InvalidOperationException ex)
                {
                    LantavoTracer.TraceException(ex, "Can't create BitmapImage: {0}", imagePath);
                }
                catch (Exception ex)
                {
                    // Every failure is traced and turned into a null result; callers must handle
                    // null.
                    LantavoTracer.TraceException(ex, "Can't create BitmapImage: {0}", imagePath);
                }
            }
            else
            {
                LantavoTracer.TraceWarning("Can't create BitmapImage, because the path is null or empty or consists only of white-space characters.");
            }
            return result;
        }

        /// <summary>
        /// Tries to determine if a specific feature is active as far as the use case needs it.
        /// </summary>
        /// <param name="featureManager">The <see cref="ILantavoFeatureManager"/> being operated upon.</param>
        /// <param name="featureManagerNullFallback">A fallback for when the <paramref name="featureManager"/> is null.
        /// The value as-is is interpreted like this:
        ///
        /// <list>
        /// <item><term><c>null</c></term><description>The returned boolean will be <c>true</c> if
        /// no <paramref name="featureKeys"/> are given.</description></item>
        /// <item><term><c>false</c></term><description>Always returns <c>false</c>.</description></item>
        /// <item><term><c>true</c></term><description>Always returns <c>true</c>.</description></item></list>
        /// </param>
        /// <param name="featureKeys">The feature key(s) that need to be active for the <see cref="ILantavoFeatureManager.FeatureActive"/> method.</param>
        /// <returns>Returns <c>true</c> when the <paramref name="featureManager"/> is null and 
        /// <paramref name="featureManagerNullFallback"/> is set to indicate success like described there.<br />
        /// Otherwise the result of the <see cref="ILantavoFeatureManager.FeatureActive"/> method is returned.</returns>
        public static bool FeatureActive(ILantavoFeatureManager? featureManager, bool? featureManagerNullFallback, params string[]? featureKeys)
        {
            // Without a manager, the fallback decides; if it is also null, the result is true only
            // when featureKeys is null, and an empty array gives false.
            return featureManager == null
                ? featureManagerNullFallback ?? (featureKeys == null)
                : featureManager.FeatureActive(featureKeys);
        }

        /// <summary>
        /// Tries to determine if a specific <see cref="ILantavoJobQueueItem"/> really needs to be hidden fir the user.
        /// </summary>
        /// <param name="foreignJobsAnonymizing">The <see cref="bool"/> indicating the configuration
        /// which data should be only seen by specific users/administrators.</param>
        /// <param name="currentUserIsRequiredUser">The <see cref="bool"/> indicating if the job is 
        /// owned by the current user.</param>
        /// <param name="featureActiveQueueAdmin">The <see cref="bool"/> indicating if the user
        /// has Administartion rights.</param>
        /// <param name="featureActiveQueueEdit">The <see cref="bool"/> indicating if the user
        /// has queue edit rights.</param>
        /// <param name="securePrintingMode">The <see cref="LantavoSecurePrintingMode"/> stating if the secure printing mode is being used.</param>
        /// <returns>Returns <c>true</c> in the accessible case, else <c>false</c>.</returns>
        public static bool JobQueueItemAccessible(
            bool foreignJobsAnonymizing,
            bool currentUserIsRequiredUser,
            LantavoSecurePrintingMode securePrintingMode,
            bool featureActiveQueueAdmin,
            bool featureActiveQueueEdit)
        {
            // Foreign jobs are 'anonymized' and can't be accessed.
            // Except the Job is owned by the querying current user and the Access is correct.
            // Except the Job isn't owned by the querying current user and the Access is a the correct admin one.
            // In secure printing mode foreign jobs can't be accessed.
            return !foreignJobsAnonymizing
                   || (currentUserIsRequiredUser && (featureActiveQueueEdit
                                                 || featureActiveQueueAdmin))
                   || (!currentUserIsRequiredUser
                       && securePrintingMode != LantavoSecurePrintingMode.SecurePrinting
                       && featureActiveQueueAdmin);
        }

        /// <summary>
        /// Recursively find children of a <see cref="Visual"/> of Type T.
        /// </summary>
        /// <typeparam name="T">The specified <see cref="Type"/>.</typeparam>
        /// <param name="visual">The parent class.</param>
        /// <param name="result">Collection to put the results into. Must not be null.</param>
        public static void FindAllVisualChildren<T>(this DependencyObject visual, Collection<T> result) where T : Visual
        {
            // Results are appended depth-first in pre-order; the collection is not cleared, so
            // earlier entries are kept.
            if (result == null) throw new ArgumentNullException(nameof(result));
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                // The cast throws when a child is a Visual3D or another non-Visual
                // DependencyObject.
                var child = (Visual)VisualTreeHelper.GetChild(visual, i);
                if (child != null)
                {
                    var myResult = child as T;
                    if (myResult != null)
                        result.Add(myResult);
                    FindAllVisualChildren<T>(child, result);  // recursive
                }
            }
        }

        /// <summary>
        /// Get the first child <see cref="Visual"/> of <see cref="Type"/> T.
        /// </summary>
        /// <typeparam name="T">The specified <see cref="Type"/>.</typeparam>
        /// <param name="visual">The parent class.</param>
        /// <returns>Returns the found child T or null.</returns>
        public static T? FindFirstVisualChild<T>(this DependencyObject visual) where T : Visual
        {
            // Depth-first search: a match deeper under an earlier child wins over a later sibling.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                var child = (Visual)VisualTreeHelper.GetChild(visual, i);
                if (child != null)
                {
                    var childResult = child as T;
                    if (childResult != null)
                        return childResult;
                    childResult = FindFirstVisualChild<T>(child);  // recursive
                    if(childResult != null)
                        return childResult;
                }
            }
            return null;
        }

        /// <summary>
        /// Get the first child <see cref="Visual"/> of <see cref="Type"/> T that matches a specific filter.
        /// </summary>
        /// <typeparam name="T">The specified <see cref="Type"/>.</typeparam>
        /// <param name="visual">The parent class.</param>
        /// <param name="compareFunc">Filter function. A default is used when null is given, this one returns always true.</param>
        /// <returns>Returns the found child T or null.</returns>
        public static T? FindVisualTreeItem<T>(this DependencyObject visual, Func<T, bool>? compareFunc) where T : Visual
        {
            // Without a filter, this behaves like FindFirstVisualChild.
            if (compareFunc == null)
                compareFunc = x => true;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                var child = (Visual)VisualTreeHelper.GetChild(visual, i);
                if (child != null)
                {
                    var childResult = child as T;
                    if (childResult != null && compareFunc.Invoke(childResult))
                        return childResult;

                    // Children of a rejected match are searched too, so a nested match can still
                    // be returned.
                    childResult = FindVisualTreeItem(child, compareFunc);  // recursive
                    if (childResult != null)
                        return childResult;
                }
            }
            return null;
        }

        /// <summary>
        /// Converts a regular <see cref="ImageSource"/> into a specific format/color.
        /// </summary>
        /// <param name="source">The source <see cref="ImageSource"/> to convert.</param>
        /// <param name="colorMode">The <see cref="LantavoColorMode"/> we want to have.</param>
        /// <returns>If <paramref name="source"/> is a <see cref="BitmapSource"/> a wrapper
        /// with the corresponding <paramref name="colorMode"/> is returned.<br />
        /// Otherwise <paramref name="source"/> is returned unchanged.</returns>
        public static ImageSource ConvertImageSource(this ImageSource source, LantavoColorMode colorMode)
        {
            // Black-and-white uses the same 16-bit grayscale as Grayscale; no thresholding is
            // applied.
            return colorMode == LantavoColorMode.Grayscale || colorMode == LantavoColorMode.BlackWhite
                ? source.ConvertImageSource(PixelFormats.Gray16)
                : source;
        }

        /// <summary>
        /// Converts a regular <see cref="ImageSource"/> into a specific format.
        /// </summary>
        /// <param name="source">The source <see cref="ImageSource"/> to convert.</param>
        /// <param name="destinationFormat">The <see cref="PixelFormat"/> we want to have.</param>
        /// <returns>If <paramref name="source"/> is a <see cref="BitmapSource"/> a wrapper
        /// with the corresponding <paramref name="destinationFormat"/> is returned.<br />
        /// Otherwise <paramref name="source"/> is returned unchanged.</returns>
        public static ImageSource ConvertImageSource(this ImageSource source, PixelFormat destinationFormat)
        {
            if (source is BitmapSource bitmapSource)
                return new FormatConvertedBitmap(bitmapSource, destinationFormat, null, 0);
            return source;
        }

        /// <summary>
        /// The message is formatted from the key with additionalInfo; the caption is always the
        /// localized warning header.
        /// </summary>
        public static void ShowWarningMessageBox(string localizationKey, params object[] additionalInfo)
        {
            var messageBoxMessage = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey(localizationKey, additionalInfo);
            var messageBoxCaption = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_Warning_Header");
            System.Windows.MessageBox.Show(messageBoxMessage, messageBoxCaption, MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// True only when the user clicks OK; closing the box counts as Cancel.
        /// </summary>
        public static bool ShowOkCancelMessageBox(string captionLocalizationKey, string messageBoxTextFormatLocalizationKey, params object[] additionalInfo)
        {
            var messageBoxMessage = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey(messageBoxTextFormatLocalizationKey, additionalInfo);
            var messageBoxCaption = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey(captionLocalizationKey);
            return (System.Windows.MessageBox.Show(messageBoxMessage, messageBoxCaption, MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.None) == MessageBoxResult.OK);
        }

        public static MessageBoxResult ShowYesNoCancelMessageBox(string captionLocalizationKey, string messageBoxTextFormatLocalizationKey, params object[] additionalInfo)
        {
            var messageBoxMessage = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey(messageBoxTextFormatLocalizationKey, additionalInfo);
            var messageBoxCaption = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey(captionLocalizationKey);
            return System.Windows.MessageBox.Show(messageBoxMessage, messageBoxCaption, MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.None);
        }

        /// <summary>
        /// Get the localized flag as xaml-element from our static resource file.
        /// </summary>
        /// <typeparam name="T">The specific <see cref="Type"/> in between the <see cref="object"/> returned from
        /// <see cref="LantavoLocalization.GetLocalizedObject"/> will be casted to.</typeparam>
        /// <param name="culture">The <see cref="CultureInfo"/> that points to the resource file from where the
        /// flag is supposed to be received.</param>
        /// <returns>The xaml-element of type T.</returns>
        public static T? GetLocalizedXamlFlag<T>(CultureInfo? culture) where T : class
        {
            // The resource is expected to be a XAML string; any other type makes str null and
            // parsing fails.
            object? flag = LantavoLocalization.GetLocalizedObject(culture, "Flag_Xaml", "XamlFlag: " + culture);
            string? str = flag as string;
            T? value = default(T);
            try
            {
                // Only ArgumentNullException and XamlParseException are caught; other parse errors
                // propagate.
                value = XamlReader.Parse(str) as T;
            }
            catch (ArgumentNullException)
            {
            }
            catch (XamlParseException)
            {
            }

            if (value == null)
            {
                LantavoTracer.TraceError("The '{0}' value for culture '{1}' couldn't be converted to {2}. Type: {3}. Value: {4}.", "Flag_Xaml", culture, typeof(T).Name, flag != null ? flag.GetType().Name : "Null", flag != null ? flag.ToString() : "null");
                // Falls back once to the invariant culture; the equality check prevents endless
                // recursion if that also fails.
                if (!CultureInfo.InvariantCulture.Equals(culture))
                {
                    LantavoTracer.TraceInfo("Trying flag for InvariantCulture instead.");
                    value = GetLocalizedXamlFlag<T>(CultureInfo.InvariantCulture);
                }
            }

            return value;
        }

        #endregion
    }
    #region UI DependencyProperty Helper Classes

    /// <summary>
    /// Makes PasswordBox.Password bindable: set Attach to true and bind the attached Password
    /// property.
    /// </summary>
    public static class LantavoPasswordBoxHelper
    {
        #region Dependency Properties

        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached("Attach"
            , typeof(bool), typeof(LantavoPasswordBoxHelper), new PropertyMetadata(false, HandleAttachPropertyChanged));

        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached("Password"
            , typeof(string), typeof(LantavoPasswordBoxHelper), new FrameworkPropertyMetadata(string.Empty
                , HandlePasswordPropertyChanged));

        /// <summary>
        /// Set while the box's own change is copied out, so the copy does not write back into the
        /// box.
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty = DependencyProperty.RegisterAttached("IsUpdating"
            , typeof(bool), typeof(LantavoPasswordBoxHelper), new PropertyMetadata(false));

        #endregion

        #region Helper methods

        public static void SetAttach(DependencyObject dependency, bool value)
        {
            if (dependency == null) throw new ArgumentNullException(nameof(dependency));
            dependency.SetValue(AttachProperty, value);
        }

        public static bool GetAttach(DependencyObject dependency)
        {
            if (dependency == null) throw new ArgumentNullException(nameof(dependency));
            return (bool)dependency.GetValue(AttachProperty);
        }

        public static void SetPassword(DependencyObject dependency, string value)
        {
            if (dependency == null) throw new ArgumentNullException(nameof(dependency));
            dependency.SetValue(PasswordProperty, value);
        }

        public static string GetPassword(DependencyObject dependency)
        {
            if (dependency == null) throw new ArgumentNullException(nameof(dependency));
            return (string)dependency.GetValue(PasswordProperty);
        }

        private static void SetIsUpdating(DependencyObject dependency, bool value)
        {
            if (dependency == null) throw new ArgumentNullException(nameof(dependency));
            dependency.SetValue(IsUpdatingProperty, value);
        }

        private static bool GetIsUpdating(DependencyObject dependency)
        {
            if (dependency == null) throw new ArgumentNullException(nameof(dependency));
            return (bool)dependency.GetValue(IsUpdatingProperty);
        }

        private static void HandleAttachPropertyChanged(DependencyObject sender
                                                            , DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            if (passwordBox != null)
            {
                // Unsubscribing first keeps a false-to-true cycle from adding a second handler.
                if ((bool)e.OldValue)
                {
                    passwordBox.PasswordChanged -= PasswordBox_PasswordChanged;
                }

                if ((bool)e.NewValue)
                {
                    passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
                }
            }
            else
            {
                // Attaching to any other element throws, including when it is set to false.
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("A {0} can only be attached to a {1} (not to {2})."
                    , nameof(LantavoPasswordBoxHelper), nameof(PasswordBox), sender?.GetType().Name ?? "null"));
            }
        }

        private static void HandlePasswordPropertyChanged(DependencyObject sender
                                                              , DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            if (passwordBox != null && !GetIsUpdating(passwordBox))
            {
                // The handler is detached while writing, so setting Password does not raise a
                // change that is copied back.
                passwordBox.PasswordChanged -= PasswordBox_PasswordChanged;
                passwordBox.Password = (string)e.NewValue;
                passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
            }
        }

        private static void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            if (passwordBox != null)
            {
                // The flag brackets the copy so HandlePasswordPropertyChanged skips resetting
                // Password, which would move the caret.
                SetIsUpdating(passwordBox, true);
                SetPassword(passwordBox, passwordBox.Password);
                SetIsUpdating(passwordBox, false);
            }
        }

        #endregion
    }

    #endregion

    #region Message Topics

    public class LantavoAoiEditingChangedMessageObject
    {
        public bool AoiEditingActive { get; private set; }

        public LantavoAoiEditingChangedMessageObject(bool aoiEditingActive)
        {
            AoiEditingActive = aoiEditingActive;
        }
    }

    #endregion
}
