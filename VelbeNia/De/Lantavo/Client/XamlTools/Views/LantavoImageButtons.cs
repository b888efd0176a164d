using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>Shows an image as the content of image buttons while no other content is set.</summary>
    internal static class LantavoImageButtonContent
    {
        /// <summary>
        /// Each owner type registers its own "ImageSource" property, which is why every caller
        /// passes its own type.
        /// </summary>
        internal static DependencyProperty Register<TOwner>()
        {
            return DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(TOwner), new PropertyMetadata(null, ImageSourceChanged));
        }

        private static void ImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because all three owner types derive from ContentControl.
            var control = (ContentControl)d;
            // Content that was set otherwise is left alone; only null or an Image is replaced. The
            // new Image uses Stretch.None, so the picture keeps its own size.
            if (control.Content == null || control.Content is Image)
                control.Content = e.NewValue == null ? null : new Image { Source = (ImageSource)e.NewValue, Stretch = Stretch.None };
        }
    }

    /// <summary>Button showing an image.</summary>
    public class LantavoImageButton : Button
    {
        public static readonly DependencyProperty ImageSourceProperty = LantavoImageButtonContent.Register<LantavoImageButton>();

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
    }

    /// <summary>Toggle button showing an image.</summary>
    public class LantavoImageToggleButton : ToggleButton
    {
        public static readonly DependencyProperty ImageSourceProperty = LantavoImageButtonContent.Register<LantavoImageToggleButton>();

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
    }

    /// <summary>Radio button showing an image.</summary>
    public class LantavoImageRadioButton : RadioButton
    {
        public static readonly DependencyProperty ImageSourceProperty = LantavoImageButtonContent.Register<LantavoImageRadioButton>();

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
    }

    /// <summary>Text box of the editors (title, author ...).</summary>
    public class LantavoHintTextBox : TextBox
    {
    }

    /// <summary>
    /// Text box of the editors that shows a bound selection (multi-line in places): the selection
    /// goes to BoundSelectionStart/BoundSelectionLength, and values set there select the text.
    /// </summary>
    public class LantavoSelectionBindingTextBox : TextBox
    {
        /// <summary>
        /// Binds two-way by default, so a binding needs no Mode to receive the selection.
        /// </summary>
        public static readonly DependencyProperty BoundSelectionStartProperty = DependencyProperty.Register(
            nameof(BoundSelectionStart), typeof(int), typeof(LantavoSelectionBindingTextBox),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, BoundSelectionChanged));

        public static readonly DependencyProperty BoundSelectionLengthProperty = DependencyProperty.Register(
            nameof(BoundSelectionLength), typeof(int), typeof(LantavoSelectionBindingTextBox),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, BoundSelectionChanged));

        /// <summary>
        /// True while the SelectionChanged handler copies values, so BoundSelectionChanged does not
        /// call Select back.
        /// </summary>
        private bool _updatingBoundSelection;

        public LantavoSelectionBindingTextBox()
        {
            SelectionChanged += (s, e) =>
            {
                _updatingBoundSelection = true;
                try
                {
                    // Start is written before length; each write passes through
                    // BoundSelectionChanged, which the flag turns into a no-op.
                    BoundSelectionStart = SelectionStart;
                    BoundSelectionLength = SelectionLength;
                }
                finally
                {
                    _updatingBoundSelection = false;
                }
            };
        }

        public int BoundSelectionStart
        {
            get { return (int)GetValue(BoundSelectionStartProperty); }
            set { SetValue(BoundSelectionStartProperty, value); }
        }

        public int BoundSelectionLength
        {
            get { return (int)GetValue(BoundSelectionLengthProperty); }
            set { SetValue(BoundSelectionLengthProperty, value); }
        }

        private static void BoundSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = (LantavoSelectionBindingTextBox)d;
            // Select is skipped when the text box already shows that selection. A binding that
            // sets start and then length selects twice, the first time with the old length: start
            // 5 with length 3 selects 5 to 8 first.
            if (!textBox._updatingBoundSelection && (textBox.SelectionStart != textBox.BoundSelectionStart || textBox.SelectionLength != textBox.BoundSelectionLength))
                textBox.Select(textBox.BoundSelectionStart, textBox.BoundSelectionLength);
        }
    }
}
