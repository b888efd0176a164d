using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using Color = System.Windows.Media.Color;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Shared WPF helpers for the client: dependency property registration, value-change
    /// subscription, stamp preview drawing, colour conversion, image loading, feature and queue
    /// access checks, and visual tree search.
    /// </summary>
    public static class VelbeNia
    {
        #region Dependency Properties

        /// <summary>
        /// Registers a new dependency property with the specified property name, property type, specified owner type, default value,
        /// specified binding mode, a specified callback that is executed when the dependency property value changes and a specified callback that perform
        /// coerced the dependency property value before its actually changed.
        /// </summary>
        /// <typeparam name="TOwner">The type of the class taht is regisering the dependency property.</typeparam>
        /// <typeparam name="TProperty">The tpye of the property.</typeparam>
        /// <param name="expression">An expression for a dependency property without the dependency property suffix, e.g. "Foo".</param>
        /// <param name="defaultValue">The default of the dependency propertie's value.</param>
        /// <param name="bindsTwoWayByDefault">True if the value of the dependency property is two-way by default, otherwise false.</param>
        /// <param name="propertyChangedCallback">The method that is executed when the value if the dependency property is changed.</param>
        /// <param name="coerceValueCallback">The method that to execute when coerced the dependency property value before its actually changed.</param>
        /// <returns>A dispatcher-independent identifier for the property that is registered to the Windows Presentation Foundation (WPF) property system.</returns>
        public static DependencyProperty RegisterDependencyProperty<TOwner, TProperty>(Expression<Func<TOwner, TProperty>> expression, TProperty defaultValue, bool bindsTwoWayByDefault, PropertyChangedCallback propertyChangedCallback, CoerceValueCallback coerceValueCallback)
        {
            // No update source trigger is passed, so the property ends up using PropertyChanged as
            // its default trigger.
            return RegisterDependencyProperty(expression, defaultValue, bindsTwoWayByDefault, null, propertyChangedCallback, coerceValueCallback, null);
        }

        /// <summary>
        /// Registers a new dependency property with the specified property name, property type, specified owner type,
        /// default value, a specified binding mode and a specified callback that is executed when the dependency property value changes.
        /// </summary>
        /// <typeparam name="TOwner">The type of the class taht is regisering the dependency property.</typeparam>
        /// <typeparam name="TProperty">The tpye of the property.</typeparam>
        /// <param name="expression">An expression for a dependency property without the dependency property suffix, e.g. "Foo".</param>
        /// <param name="defaultValue">The default of the dependency propertie's value.</param>
        /// <param name="bindsTwoWayByDefault">True if the value of the dependency property is two-way by default, otherwise false.</param>
        /// <param name="propertyChangedCallback">The method that is executed when the value if the dependency property is changed.</param>
        /// <returns>A dispatcher-independent identifier for the property that is registered to the Windows Presentation Foundation (WPF) property system.</returns>
        public static DependencyProperty RegisterDependencyProperty<TOwner, TProperty>(Expression<Func<TOwner, TProperty>> expression, TProperty defaultValue, bool bindsTwoWayByDefault, PropertyChangedCallback propertyChangedCallback)
        {
            return RegisterDependencyProperty(expression, defaultValue, bindsTwoWayByDefault, null, propertyChangedCallback, null, null);
        }

        /// <summary>
        /// Registers a new dependency property with the specified property name, property type, specified owner type and a specified property metadata.
        /// </summary>
        /// <typeparam name="TOwner">The type of the class taht is regisering the dependency property.</typeparam>
        /// <typeparam name="TProperty">The tpye of the property.</typeparam>
        /// <param name="expression">An expression for a dependency property without the dependency property suffix, e.g. "Foo".</param>
        /// <param name="propertyMetadata">A metadata object that defines the default metadata for the Windows Presentation Foundation (PresentationFramework) property system.</param>
        /// <returns>A dispatcher-independent identifier for the property that is registered to the Windows Presentation Foundation (WPF) property system.</returns>
        public static DependencyProperty RegisterDependencyProperty<TOwner, TProperty>(Expression<Func<TOwner, TProperty>> expression, FrameworkPropertyMetadata propertyMetadata)
        {
            // ReSharper disable once PossibleNullReferenceException
            return RegisterDependencyProperty(expression, default(TProperty), false, null, null, null, propertyMetadata);
        }

        /// <summary>
        /// Registers a new dependency property with the specified property name, property type, specified owner type, default value,
        /// specified binding mode, specified ubdtae source trigger, a specified callback that is executed when the dependency property value changes and a specified callback that perform
        /// coerced the dependency property value before its actually changed.
        /// </summary>
        /// <typeparam name="TOwner">The type of the class taht is regisering the dependency property.</typeparam>
        /// <typeparam name="TProperty">The tpye of the property.</typeparam>
        /// <param name="expression">An expression for a dependency property without the dependency property suffix, e.g. "Foo".</param>
        /// <param name="defaultValue">The default of the dependency propertie's value.</param>
        /// <param name="bindsTwoWayByDefault">True if the value of the dependency property is two-way by default, otherwise false.</param>
        /// <param name="defaultUpdateSourceTriggerOrNull">The udate source trigger.</param>
        /// <param name="propertyChangedCallback">The method that is executed when the value if the dependency property is changed.</param>
        /// <param name="coerceValueCallback">The method that to execute when coerced the dependency property value before its actually changed.</param>
        /// <param name="propertyMetadata"></param>
        /// <returns>A dispatcher-independent identifier for the property that is registered to the Windows Presentation Foundation (WPF) property system.</returns>
        private static DependencyProperty RegisterDependencyProperty<TOwner, TProperty>(Expression<Func<TOwner, TProperty>> expression, TProperty defaultValue, bool bindsTwoWayByDefault, UpdateSourceTrigger? defaultUpdateSourceTriggerOrNull, PropertyChangedCallback propertyChangedCallback, CoerceValueCallback coerceValueCallback, FrameworkPropertyMetadata propertyMetadata)
        {

            // An absent trigger or UpdateSourceTrigger.Default both become PropertyChanged, so
            // bindings write back on every change rather than on lost focus.
            UpdateSourceTrigger updateSourceTrigger;
            var value = defaultUpdateSourceTriggerOrNull;

            if (value != null && value != UpdateSourceTrigger.Default)
            {
                updateSourceTrigger = value.Value;
            }
            else
            {
                updateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            }
            // When a metadata object is supplied, it is used as given and the default value,
            // two-way flag, trigger and callbacks passed here are ignored.
            var fpm = propertyMetadata
                      ?? (new FrameworkPropertyMetadata
                      {
                          DefaultValue = defaultValue,
                          BindsTwoWayByDefault = bindsTwoWayByDefault,
                          DefaultUpdateSourceTrigger = updateSourceTrigger,
                          PropertyChangedCallback = propertyChangedCallback,
                          CoerceValueCallback = coerceValueCallback
                      });
            // The property is registered under the member name taken from the expression, so that
            // member name must match the CLR wrapper property exactly.
            return DependencyProperty.Register(LantavoNewToolsPortable.GetMemberName(expression), typeof(TProperty), typeof(TOwner), fpm);
        }

        /// <summary>
        /// Add a value to a value change function for the given dependency property, which is propagated
        /// by the provided component.
        /// </summary>
        /// <param name="component">The component to whose dependency property change notifications should be subscribed.</param>
        /// <param name="property">The property to watch.</param>
        /// <param name="handler">The delegate to add to the value change notifications.</param>
        public static void AddValueChangedHandler(this object component, DependencyProperty property, EventHandler handler)
        {
            // The owner type of the property is used for the descriptor lookup, and a null
            // property is passed on so the overload below throws for it.
            AddValueChangedHandler(component, property, property?.OwnerType, handler);
        }

        /// <summary>
        /// Add a value to a value change function for the given dependency property, which is propagated
        /// by the provided component.
        /// </summary>
        /// <param name="component">The component to whose dependency property change notifications should be subscribed.</param>
        /// <param name="property">The property to watch.</param>
        /// <param name="type"></param>
        /// <param name="handler">The delegate to add to the value change notifications.</param>
        public static void AddValueChangedHandler(this object component, DependencyProperty property, Type type, EventHandler handler)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            // FromProperty returns null when the property does not apply to the given type; in
            // that case a warning is traced and nothing is subscribed.
            DependencyPropertyDescriptor propertyDescriptor =
             DependencyPropertyDescriptor.FromProperty(property, type);

            if (propertyDescriptor != null)
            {
                // The descriptor keeps a reference to the component and the handler until it is
                // removed again, so callers must detach the handler to let the component be
                // collected.
                propertyDescriptor.AddValueChanged(component, handler);
            }
            else
            {
                LantavoTracer.TraceWarning("{0} is not a dependency property for {1}.", property.Name, type.Name);
            }
        }

        #endregion

        #region Stamp image methods

        /// <summary>
        /// Creates a <see cref="DrawingGroup"/> for the given <paramref name="stampSetting"/> and returns
        /// it as a <see cref="DrawingImage"/> instance.
        /// </summary>
        /// <param name="stampSetting">The definition of the stamp.</param>
        /// <returns>The image of the given stamp definition.</returns>
        public static ImageSource MakeStampImage(LantavoStampSetting stampSetting)
        {
            if (stampSetting == null)
            {
                return null;
            }
            // Text and image count as present only when their strings are non-empty, and the
            // spacing between them applies only when both are present.
            bool isTextEmpty = string.IsNullOrEmpty(stampSetting.TextContent);
            bool isImagePathEmpty = string.IsNullOrEmpty(stampSetting.ImagePath);

            // background
            var backgroundBrush = Brushes.DimGray;

            // foreground
            var foregroundBrush = new SolidColorBrush(stampSetting.TextFontColor.ToColor());

            // screen
            Brush screenBrush;
            // Only the Sum merging method gets a white backdrop; every other method leaves the
            // area behind the stamp transparent.
            switch (stampSetting.MergingMethod)
            {
                case LantavoStampMergingMethod.Sum:
                    screenBrush = Brushes.White;
                    break;

                default:
                    screenBrush = Brushes.Transparent;
                    break;
            }
            // font
            var fontFamily = new FontFamily(stampSetting.TextFontFamily ?? string.Empty);

            // text
            var text = new FormattedText(stampSetting.TextContent ?? string.Empty,
                CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                new Typeface(fontFamily,
                    stampSetting.TextFontIsItalic ? FontStyles.Italic : FontStyles.Normal,
                    stampSetting.TextFontIsBold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal),
                stampSetting.TextFontHeight,
                Brushes.Black);

            text.SetTextDecorations(stampSetting.TextFontIsUnderline ? TextDecorations.Underline : null);

            // take the font overhang into account
            Rect boundingRect = text.GetBoundingRect();

            // Text sizes come from the ink bounds and not the layout box, so overhanging glyphs
            // are not clipped. The image is shown as a grey box of the configured size.
            double xText;
            double yText;
            double wText = boundingRect.Width;
            double hText = boundingRect.Height;
            double xImage;
            double yImage;
            double wImage = stampSetting.ImageWidth;
            double hImage = stampSetting.ImageHeight;
            double w;
            double h;

            double horizontalSpacing = (isTextEmpty || isImagePathEmpty) ? 0 : stampSetting.TextImageHorizontalSpacing;
            double verticalSpacing = (isTextEmpty || isImagePathEmpty) ? 0 : stampSetting.TextImageVerticalSpacing;

            // Middle overlaps text and image centred on each other. Above and Below stack them
            // vertically, and every other value, Left included, places them side by side.
            switch (stampSetting.TextImagePlacement)
            {
                case LantavoTextImagePlacement.Middle:
                    if (wImage < wText)
                    {
                        xText = horizontalSpacing;
                        xImage = (wText - wImage) / 2;
                    }
                    else
                    {
                        // Example: with a 100-wide image, 60-wide text and spacing 5, xText = 20 +
                        // 5 = 25. The spacing shifts the text off centre without widening the
                        // stamp.
                        xText = ((wImage - wText) / 2) + horizontalSpacing;
                        xImage = 0;
                    }
                    if (hImage < hText)
                    {
                        yText = verticalSpacing;
                        yImage = (hText - hImage) / 2;
                    }
                    else
                    {
                        yText = ((hImage - hText) / 2) + verticalSpacing;
                        yImage = 0;
                    }
                    w = Math.Max(wText, wImage);
                    h = Math.Max(hText, hImage);
                    break;

                case LantavoTextImagePlacement.Above:
                case LantavoTextImagePlacement.Below:
                    // Example: Above with hText 20, spacing 4 and hImage 30 gives yImage 24 and a
                    // total height of 54.
                    if (stampSetting.TextImagePlacement == LantavoTextImagePlacement.Above)
                    {
                        yText = 0;
                        yImage = hText + verticalSpacing;
                    }
                    else
                    {
                        yText = hImage + verticalSpacing;
                        yImage = 0;
                    }

                    if (wImage < wText)
                    {
                        xText = 0;
                        xImage = (wText - wImage) / 2;
                    }
                    else
                    {
                        xText = (wImage - wText) / 2;
                        xImage = 0;
                    }
                    w = Math.Max(wText, wImage);
                    h = verticalSpacing + hText + hImage;
                    break;

                default:
                    // Any placement value that is not Left puts the image first, then the spacing,
                    // then the text.
                    if (stampSetting.TextImagePlacement == LantavoTextImagePlacement.Left)
                    {
                        xText = 0;
                        xImage = wText + horizontalSpacing;
                    }
                    else
                    {
                        xText = wImage + horizontalSpacing;
                        xImage = 0;
                    }

                    if (hImage < hText)
                    {
                        yText = 0;
                        yImage = (hText - hImage) / 2;
                    }
                    else
                    {
                        yText = (hImage - hText) / 2;
                        yImage = 0;
                    }
                    w = horizontalSpacing + wText + wImage;
                    h = Math.Max(hText, hImage);
                    break;
            }

            // A margin of 2 on each side is added only when an image path is set; a text-only
            // stamp keeps its exact bounds.
            var spacing = isImagePathEmpty ? 0 : 2;
            xText += spacing;
            yText += spacing;
            xImage += spacing;
            yImage += spacing;
            w += spacing * 2;
            h += spacing * 2;

            // Subtracting the bounding-rect origin aligns the ink edge, not the layout origin,
            // with the computed text position.
            var geometryText = text.BuildGeometry(new Point(xText - boundingRect.X, yText - boundingRect.Y));
            var boundingRectangle = new RectangleGeometry(new Rect(new Point(0, 0), new Size(w, h)));
            var imageRectangle = new RectangleGeometry(new Rect(new Point(xImage, yImage), new Size(wImage, hImage)));

            var textDrawing = new GeometryDrawing(foregroundBrush, null, geometryText);
            var fillingDrawing = new GeometryDrawing(screenBrush, null, boundingRectangle);
            var imageDrawing = new GeometryDrawing(backgroundBrush, null, imageRectangle);
            // Child order sets the z-order: the backdrop first, then the image box, then the text
            // on top.
            var drawingGroup = new DrawingGroup
            {
                Children = { fillingDrawing, imageDrawing, textDrawing },
                Opacity = stampSetting.Opacity
            };

            return new DrawingImage(drawingGroup);
        }

        /// <summary>
        /// Returns a <see cref="Rect"/> object that describes the text's bounding box.
        /// </summary>
        /// <param name="t">The formatted text instance.</param>
        /// <returns>The bounding box of the formatted text.</returns>
        public static Rect GetBoundingRect(this FormattedText t)
        {
            if (t == null)
            {
                throw new ArgumentNullException("t");
            }
            // The overhang values turn the layout box into the ink box. The top is Height +
            // OverhangAfter - Extent, measured from the layout origin.
            double overhangLeading = t.OverhangLeading;
            double overhangAfter = t.Height + t.OverhangAfter - t.Extent;
            double width = t.Width - t.OverhangTrailing - t.OverhangLeading;
            double height = t.Extent;
            return new Rect(overhangLeading, overhangAfter, width, height);
        }

        #endregion

        #region LantavoColorQuad extensions

        /// <summary>
        /// Converts the LantavoColorQuad to a System.Windows.Color instance.
        /// </summary>
        /// <param name="colorQuad">The color quad instance that should be converted.</param>
        /// <returns>The converted System.Windows.Color instance.</returns>
        public static Color ToColor(this LantavoColorQuad colorQuad)
        {
            if (colorQuad == null)
            {
                throw new ArgumentNullException("colorQuad");
            }
            // Value0 to Value2 hold red, green and blue and Value3 holds alpha. Casting to byte
            // keeps only the low 8 bits of each value.
            return Color.FromArgb((byte)colorQuad.Value3, (byte)colorQuad.Value0,
                (byte)colorQuad.Value1, (byte)colorQuad.Value2);
        }

        /// <summary>
        /// Updates the LantavoColorQuad from the given System.Windows.Color instance.
        /// </summary>
        /// <param name="colorQuad">The color quad instance that should be updated.</param>
        /// <param name="color">The color that the data should be taken from.</param>
        public static void UpdateFromColor(this LantavoColorQuad colorQuad, Color color)
        {
            if (colorQuad == null)
            {
                throw new ArgumentNullException("colorQuad");
            }
            colorQuad.Value3 = color.A;
            colorQuad.Value0 = color.R;
            colorQuad.Value1 = color.G;
            colorQuad.Value2 = color.B;
        }

        #endregion

        #region Other extension methods

        /// <summary>
        /// Returns a new solid color brush instance for the given system color id, e.g. "Orange".
        /// </summary>
        /// <param name="value">The system color id that for that a new solid color brush instance shoulb be created.</param>
        /// <returns>The new created SolidColorBrush object.</returns>
        public static SolidColorBrush NewSolidColorBrush(string value)
        {
            return NewSolidColorBrush(value, null);
        }

        /// <summary>
        /// Returns a new solid color brush instance for the given system color id, e.g. "Orange".
        /// </summary>
        /// <param name="value">The system color id that for that a new solid color brush instance shoulb be created.</param>
        /// <param name="fallback">The color that will be returned if the given value is invalid.</param>
        /// <returns>The new created SolidColorBrush object.</returns>
        public static SolidColorBrush NewSolidColorBrush(string value, SolidColorBrush fallback)
        {
            // ConvertFromString accepts names such as "Orange" as well as "#AARRGGBB" strings. An
            // unparsable string or a non-Color result returns the fallback.
            object converter;
            try
            {
                converter = ColorConverter.ConvertFromString(value);
            }
            catch (FormatException)
            {
                return fallback;
            }
            return converter is Color ? new SolidColorBrush((Color)converter) : fallback;
        }

        /// <summary>
        /// Create a new BitmapImage instance from the given path.
        /// </summary>
        /// <param name="imagePath">Path to the image that should be loaded.</param>
        /// <returns></returns>
        public static BitmapImage CreateBitmapImageFromPath(string imagePath)
        {
            BitmapImage bitmap = null;
            if (!string.IsNullOrWhiteSpace(imagePath))
            {
                try
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad reads the whole file during EndInit, so the file is not kept locked
                    // after loading.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    // The Uri constructor needs an absolute path or URI; a relative path throws
                    // UriFormatException, which is traced and produces null.
                    image.UriSource = new Uri(imagePath);
                    image.EndInit();
                    bitmap = image;
                }
                catch (InvalidOperationException e)
                {
                    LantavoTracer.TraceException(e, "Can't create BitmapImage: {0}", imagePath);
                }
                catch (ArgumentNullException e)
                {
                    LantavoTracer.TraceException(e, "Can't create BitmapImage: {0}", imagePath);
                }
                catch (UriFormatException e)
                {
                    LantavoTracer.TraceException(e, "Can't create BitmapImage: {0}", imagePath);
                }
                catch (Exception e)
                {
                    LantavoTracer.TraceException(e, "Can't create BitmapImage: {0}", imagePath);
                }
            }
            else
            {
                LantavoTracer.TraceWarning("Can't create BitmapImage, because the path is null or empty or consists only of white-space characters.");
            }

            // Null is returned when the path is blank or loading fails; callers must handle a null
            // bitmap.
            return bitmap;
        }

        /// <summary>
        /// This method is used to find out if a specific feature is active.
        /// If the feature manager is null the boolean function compines the given booleans via "&&".
        /// </summary>
        /// <param name="featureManager">Instance of the FeatureManger which holds the data of the active features.</param>
        /// <param name="featureManagerNullFallback">Value to return if the feature manger is null.</param>
        /// <param name="featureKeys">Array with FeatureKeys for which the status should be determined.</param>
        /// <returns>True if all listed features are active, otherwise false.</returns>
        public static bool FeatureActive(ILantavoFeatureManager featureManager, bool? featureManagerNullFallback,
            params string[] featureKeys)
        {
            // Without a manager the fallback decides. When the fallback is null, the result is
            // true only if featureKeys is null, and an empty array gives false.
            return featureManager == null
                ? (featureManagerNullFallback ?? (featureKeys == null)) // DON'T CHANGE THIS!
                : featureManager.FeatureActive(featureKeys);
        }

        /// <summary>
        /// This method is used to get out if a job queue item should be accessible according to (secure) printing mode and features.
        /// </summary>
        /// <param name="foreignJobsAnonymizing">True if data protection is active, otherwise false.</param>
        /// <param name="currentUserIsRequiredUser">True if the required user is the current user of LANTAVO, otherwise false.</param>
        /// <param name="securePrintingMode">The actual secure printing mode.</param>
        /// <param name="featureActiveQueueAdmin">True if the feature "queueAdmin" is active, otherwise false.</param>
        /// <param name="featureActiveQueueEdit">True if the feature "queueEdit" is active, otherwise false.</param>
        /// <returns>True if the item is accessible, otherwise false.</returns>
        public static bool JobQueueItemAccessible(bool foreignJobsAnonymizing,
            bool currentUserIsRequiredUser, LantavoSecurePrintingMode securePrintingMode, bool featureActiveQueueAdmin, bool featureActiveQueueEdit)
        {
            // Without anonymizing every job is accessible. With it, one's own jobs need the edit
            // or admin feature, and other users' jobs need admin and no secure printing.
            if (foreignJobsAnonymizing == false)
            {
                return true;
            }
            if (currentUserIsRequiredUser)
            {
                return featureActiveQueueEdit || featureActiveQueueAdmin;
            }
            return !(securePrintingMode == LantavoSecurePrintingMode.SecurePrinting) && featureActiveQueueAdmin;
        }
        #endregion

        #region Visual tree methods

        /// <summary>
        /// Finds all visual children of a given type in a visual tree and adds them to a list.
        /// </summary>
        /// <typeparam name="T">The type that is used to find the items in the visual tree.</typeparam>
        /// <param name="visual">Visual object from that the search should start.</param>
        /// <param name="result">List of children that meet the search criteria.</param>
        public static void FindAllVisualChildren<T>(this Visual visual, List<T> result) where T : Visual
        {
            if (result == null)
            {
                throw new ArgumentNullException("result");
            }

            // The search is depth-first and pre-order. A match is added and its own children are
            // still searched, so nested matches are all collected.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); ++i)
            {
                var item = (Visual)VisualTreeHelper.GetChild(visual, i);
                if (item == null)
                {
                    continue;
                }
                if (item is T)
                {
                    result.Add(item as T);
                }
                FindAllVisualChildren(item, result);
            }
        }

        /// <summary>
        /// Finds the first visual child of a given type in a visual tree.
        /// </summary>
        /// <typeparam name="T">The type that is used to find the item in the visual tree.</typeparam>
        /// <param name="visual">Visual object from that the search should start.</param>
        /// <returns>The search result.</returns>
        public static T FindFirstVisualChild<T>(this Visual visual) where T : Visual
        {
            // The search is depth-first, so a match deep in an early branch wins over a shallow
            // match in a later sibling. Returns null if nothing matches.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); ++i)
            {
                var item = (Visual)VisualTreeHelper.GetChild(visual, i);
                if (item == null)
                {
                    continue;
                }

                if (item is T)
                {
                    return item as T;
                }

                var child = FindFirstVisualChild<T>(item);
                if (child != null)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds a visual child in a visual tree.
        /// </summary>
        /// <typeparam name="T">The type that is used to find the item in the visual tree.</typeparam>
        /// <param name="visual">Visual object from that the search should start.</param>
        /// <param name="compareFunc">Function to find out which item should be returned.</param>
        /// <returns>The search result.</returns>
        public static T FindVisualTreeItem<T>(this Visual visual, Func<T, bool> compareFunc) where T : Visual
        {
            if (compareFunc == null)
            {
                // A null predicate matches any item of type T, so this behaves like
                // FindFirstVisualChild.
                compareFunc = (x) => true; // Don't change this!
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); ++i)
            {
                var item = (Visual)VisualTreeHelper.GetChild(visual, i);
                if (item == null)
                {
                    continue;
                }
                if ((item is T) && compareFunc((T)item))
                {
                    return (T)item;
                }
                var child = FindVisualTreeItem(item, compareFunc);
                if (child != null)
                {
                    return child;
                }
            }
            return null;
        }
        #endregion


        #region Other methods


        /// <summary>
        /// Show a standard warning message box.
        /// </summary>
        /// <param name="localizationKey"></param>
        public static void ShowWarningMessageBox(string localizationKey, params object[] additionalInfo)
        {
            // additionalInfo fills the placeholders of the localized format string for the given
            // key.
            var val = LantavoLocalizationExtensions.GetLocalizedStringForFormatKey(LantavoLocalization.CurrentCulture.Culture, localizationKey, additionalInfo);
            var caption = LantavoLocalizationExtensions.GetLocalizedStringForKey(LantavoLocalization.CurrentCulture.Culture, "_DialogBox_Warning_Header");

            MessageBox.Show(val, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        #endregion
    }
}
