using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using De.Lantavo.Common;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>Button which displays two images for image switching on MouseOver.</summary>
    public partial class LantavoActionButton : Button
    {
        /// <summary>Dependency property for <see cref="Text"/></summary>
        public static readonly DependencyProperty TextProperty = VelbeNia.RegisterDependencyProperty((LantavoActionButton p) => p.Text, null, true, null);

        /// <summary>Gets/sets text of the button.</summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>Gets/sets path of standard button image.</summary>
        /// <exception cref="ArgumentException"/>
        /// <exception cref="UriFormatException"/>
        /// <exception cref="IOException"/>
        /// <exception cref="FileFormatException"/>
        /// <exception cref="NotSupportedException"/>
        public string ImagePath
        {
            // Returns the string exactly as passed to the setter, or null when no image was loaded
            // or the control isn't built yet.
            get { return (imgButton?.Source as BitmapImage)?.UriSource?.OriginalString; }
            set
            {
                // The image elements exist only after InitializeComponent, so a value set earlier
                // is dropped without a trace.
                if (imgButton != null)
                {
                    // Cleared first so a failed load shows no image instead of the previous one.
                    imgButton.Source = null;
                    try
                    {
                        // Accepts absolute and relative paths; a null value throws
                        // ArgumentNullException, caught below as ArgumentException, leaving no
                        // image.
                        Uri uri = new Uri(value, UriKind.RelativeOrAbsolute);
                        imgButton.Source = new BitmapImage(uri);
                    }
                    catch (ArgumentException e) { LantavoTracer.TraceExceptionMessageAndType(e); }
                    catch (UriFormatException e) { LantavoTracer.TraceExceptionMessageAndType(e); }
                    catch (IOException e) { LantavoTracer.TraceExceptionMessageAndType(e); }
                    catch (FileFormatException e) { LantavoTracer.TraceExceptionMessageAndType(e); }
                    catch (NotSupportedException e) { LantavoTracer.TraceExceptionMessageAndType(e); }
                }
            }
        }

        /// <summary>Gets/sets path of image to be used for mouse-over.</summary>
        /// <exception cref="ArgumentException"/>
        /// <exception cref="UriFormatException"/>
        /// <exception cref="IOException"/>
        /// <exception cref="FileFormatException"/>
        /// <exception cref="NotSupportedException"/>
        public string ImagePathForMouseOver
        {
            get { return (imgButtonForMouseOver?.Source as BitmapImage)?.UriSource?.OriginalString; }
            set
            {
                if (imgButtonForMouseOver != null)
                {
                    // Same rules as ImagePath: cleared first, and failures are only traced.
                    imgButtonForMouseOver.Source = null;
                    try
                    {
                        Uri uri = new Uri(value, UriKind.RelativeOrAbsolute);
                        imgButtonForMouseOver.Source = new BitmapImage(uri);
                    }
                    catch (ArgumentException e) { LantavoTracer.TraceExceptionMessageAndType(e); }
                    catch (UriFormatException e) { LantavoTracer.TraceExceptionMessageAndType(e); }
                    catch (IOException e) { LantavoTracer.TraceExceptionMessageAndType(e); }
                    catch (FileFormatException e) { LantavoTracer.TraceExceptionMessageAndType(e); }
                    catch (NotSupportedException e) { LantavoTracer.TraceException(e); }
                }
            }
        }

        /// <summary>Instantiates the button.</summary>
        public LantavoActionButton()
        {
            InitializeComponent();
        }

        /// <summary>Raised on MouseEnter.</summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Args.</param>
        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            // Both images share one Grid cell; Hidden rather than Collapsed keeps the larger one's
            // size, so the button doesn't resize on hover.
            imgButton.Visibility = System.Windows.Visibility.Hidden;
            imgButtonForMouseOver.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>Raised on MouseLeave.</summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Args.</param>
        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the standard image; the two must be toggled together or both or neither
            // show.
            imgButtonForMouseOver.Visibility = System.Windows.Visibility.Hidden;
            imgButton.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>Binds the text block of the button to the button itself.</summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Args.</param>
        private void tblButton_Initialized(object sender, EventArgs e)
        {
            // Makes the Text binding in the XAML resolve against this button instead of an
            // inherited DataContext.
            tblButton.DataContext = this;
        }
    }
}
