/*
 * A Canvas with Foreground and FontSize dependency properties, light gray and gray by default,
 * that serves as the base of the ruler controls. Those property changes and SizeChanged all call
 * the virtual RefreshRuler. RefreshRuler does nothing here and redraws in subclasses. The static
 * OwnPropertyChangedCallback is protected so that derived properties can register it as well.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using De.Lantavo.Client.XamlTools;

namespace De.Lantavo.Client.Common.Views
{
    public class LantavoRulerCanvasPlain : Canvas
    {
        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public static readonly DependencyProperty ForegroundProperty = VelbeNia.RegisterDependencyProperty<LantavoRulerCanvasPlain, Brush>(
            x => x.Foreground,
            null,
            false,
            OwnPropertyChangedCallback);

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public static readonly DependencyProperty FontSizeProperty = VelbeNia.RegisterDependencyProperty<LantavoRulerCanvasPlain, double>(
            x => x.FontSize,
            10,
            false,
            OwnPropertyChangedCallback);

        public LantavoRulerCanvasPlain()
        {
            Background = Brushes.LightGray;
            Foreground = Brushes.Gray;
            SizeChanged += Own_SizeChanged;
        }

        protected virtual void RefreshRuler()
        { }

        protected static void OwnPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Cast with null check so a callback on an unrelated DependencyObject does nothing.
            var ruler = d as LantavoRulerCanvasPlain;
            ruler?.RefreshRuler();
        }

        private void Own_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshRuler();
        }
    }
}
