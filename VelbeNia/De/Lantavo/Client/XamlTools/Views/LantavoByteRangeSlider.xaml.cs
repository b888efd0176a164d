/*
 * Keeps an integer range picked with two sliders, leftSlider for the start and rightSlider for the
 * end, and their text boxes. The start stays at least ValueDelta below the end and within Minimum
 * and Maximum. Each value or text change clamps the moved bound against the other one. Slider
 * moves also work out a hint position for the moved thumb, in the coordinates of the ancestor
 * named cardReaderControl. The thumbs are taken from the slider templates on Loaded, which hint
 * placement needs and which lets drag start and completion be passed on as SliderDragStarted and
 * SliderDragCompleted. Mouse down and up on the sliders set IsDragging and LeftSliderActive, and
 * the text boxes accept only digit and control characters, typed or pasted.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using De.Lantavo.Client.XamlTools.Tools;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Interaction logic for LantavoByteRangeSlider.xaml
    /// </summary>
    public partial class LantavoByteRangeSlider : UserControl
    {
        /// <summary>
        /// Properties are registered through VelbeNia.RegisterDependencyProperty; the value after
        /// the expression is the default, so a new slider starts at 0 to 15 within 0 to 100.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeSlider, int>(x => x.Minimum, 0);
        public static readonly DependencyProperty MaximumProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeSlider, int>(x => x.Maximum, 100);
        public static readonly DependencyProperty TickFrequencyProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeSlider, int>(x => x.TickFrequency, 1);
        public static readonly DependencyProperty StartValueProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeSlider, int>(x => x.StartValue, 0);
        public static readonly DependencyProperty EndValueProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeSlider, int>(x => x.EndValue, 15);
        /// <summary>
        /// ValueDelta is the smallest gap the change handlers keep between StartValue and EndValue;
        /// with the defaults the start may go up to 14 while the end is 15.
        /// </summary>
        public static readonly DependencyProperty ValueDeltaProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeSlider, int>(x => x.ValueDelta, 1);
        public static readonly DependencyProperty SelectedBlockProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeSlider, int>(x => x.SelectedBlock, 0);
        public static readonly DependencyProperty StartImageProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeSlider, ImageSource>(x => x.StartImage, null, false);
        public static readonly DependencyProperty EndImageProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeSlider, ImageSource>(x => x.EndImage, null, false);
        /// <summary>
        /// Hint positions are in the coordinates of the ancestor named cardReaderControl and keep
        /// their last value when no such ancestor is found.
        /// </summary>
        public static readonly DependencyProperty LeftHintPositionProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeSlider, Point>(x => x.LeftHintPosition, new Point(0, 0), false);
        public static readonly DependencyProperty RightHintPositionProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeSlider, Point>(x => x.RightHintPosition, new Point(0, 0), false);
        /// <summary>
        /// LeftSliderActive is true after the left slider was pressed or moved and false after the
        /// right one was, so it tells which hint belongs to the last touched bound.
        /// </summary>
        public static readonly DependencyProperty LeftSliderActiveProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeSlider, bool>(x => x.LeftSliderActive, true);
        /// <summary>
        /// IsDragging is set by mouse down on either slider and cleared by mouse up, so a plain
        /// click also sets it while the button is held.
        /// </summary>
        public static readonly DependencyProperty IsDraggingProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeSlider, bool>(x => x.IsDragging, false, false);

        /// <summary>
        /// Thumbs are null until UserControl_Loaded finds them in the slider templates, and stay
        /// null if a template has no PART_Track; the hint methods then do nothing.
        /// </summary>
        private Thumb leftThumb;
        private Thumb rightThumb;

        public LantavoByteRangeSlider()
        {
            this.InitializeComponent();
        }

        public int Minimum
        {
            get 
            {
                return (int)GetValue(MinimumProperty);
            }
            set
            {
                SetValue(MinimumProperty, value);
            }
        }

        public int Maximum
        {
            get
            {
                return (int)GetValue(MaximumProperty);
            }
            set
            {
                SetValue(MaximumProperty, value);
            }
        }

        public int TickFrequency
        {
            get
            {
                return (int)GetValue(TickFrequencyProperty);
            }
            set
            {
                SetValue(TickFrequencyProperty, value);
            }
        }

        public int StartValue
        {
            get
            {
                return (int)GetValue(StartValueProperty);
            }
            set
            {
                SetValue(StartValueProperty, value);
            }        
        }

        public int EndValue
        {
            get
            {
                return (int)GetValue(EndValueProperty);
            }
            set
            {
                SetValue(EndValueProperty, value);
            }
        }

        public int ValueDelta
        {
            get
            {
                return (int)GetValue(ValueDeltaProperty);
            }
            set
            {
                SetValue(ValueDeltaProperty, value);
            }
        }

        public int SelectedBlock
        {
            get
            {
                return (int)GetValue(SelectedBlockProperty);
            }
            set
            {
                SetValue(SelectedBlockProperty, value);
            }
        }

        public ImageSource StartImage
        {
            get
            {
                return (ImageSource)GetValue(StartImageProperty);
            }
            set
            {
                SetValue(StartImageProperty, value);
            }
        }

        public ImageSource EndImage
        {
            get
            {
                return (ImageSource)GetValue(EndImageProperty);
            }
            set
            {
                SetValue(EndImageProperty, value);
            }
        }

        public Point LeftHintPosition
        {
            get
            {
                return (Point)GetValue(LeftHintPositionProperty);
            }
            set
            {
                SetValue(LeftHintPositionProperty, value);
            }
        }

        public Point RightHintPosition
        {
            get
            {
                return (Point)GetValue(RightHintPositionProperty);
            }
            set
            {
                SetValue(RightHintPositionProperty, value);
            }
        }

        public bool LeftSliderActive
        {
            get
            {
                return (bool)GetValue(LeftSliderActiveProperty);
            }
            set
            {
                SetValue(LeftSliderActiveProperty, value);
            }
        }

        public bool IsDragging
        {
            get
            {
                return (bool)GetValue(IsDraggingProperty);
            }
            set
            {
                SetValue(IsDraggingProperty, value);
            }
        }

        /// <summary>
        /// Marks the left bound as active and places its hint 20 units left of and 40 units above
        /// the thumb's origin, mapped into the coordinates of the cardReaderControl ancestor.
        /// </summary>
        private void CalculateLeftHintPosition()
        {
            LeftSliderActive = true;
            if (leftThumb != null)
            {
                FrameworkElement parent = FindAncestorByName(leftThumb, "cardReaderControl");
                if (parent != null)
                {
                    GeneralTransform childTransform = leftThumb.TransformToAncestor(parent);
                    LeftHintPosition = childTransform.Transform(new Point(-20, -40));
                }
            }
        }

        /// <summary>
        /// Places the right hint 20 units left of the thumb's origin at the same height; unlike the
        /// left method it leaves LeftSliderActive to its callers.
        /// </summary>
        private void CalculateRightHintPosition()
        {
            if (rightThumb != null)
            {
                FrameworkElement parent = FindAncestorByName(rightThumb, "cardReaderControl");
                if (parent != null)
                {
                    GeneralTransform childTransform = rightThumb.TransformToAncestor(parent);
                    RightHintPosition = childTransform.Transform(new Point(-20, 0));
                }
            }
        }

        /// <summary>
        /// Accepts a string only if every character is a digit or control character; Char.IsDigit
        /// also accepts decimal digits from other scripts, and an empty string passes because
        /// TrueForAll holds on an empty array.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            return Array.TrueForAll<char>(text.ToCharArray(), c => Char.IsDigit(c) || Char.IsControl(c));
        }

        /// <summary>
        /// Looks up the Track part by its PART_Track name in the applied template, so it finds the
        /// thumb only once the template has been applied, as on Loaded; returns null when the part
        /// is missing or isn't a Track.
        /// </summary>
        private static Thumb GetThumb(Slider slider)
        {
            var track = slider.Template.FindName("PART_Track", slider) as Track;
            if (track == null)
            {
                return null;
            }
            return track.Thumb;
        }

        /// <summary>
        /// Walks up the visual tree starting at child itself and returns the first FrameworkElement
        /// with the given name, or null once a node has no visual parent.
        /// </summary>
        private static FrameworkElement FindAncestorByName(DependencyObject child, string targetName)
        {
            while (child != null)
            {
                FrameworkElement fe = child as FrameworkElement;
                if (fe != null && fe.Name == targetName)
                {
                    return fe;
                }
                child = VisualTreeHelper.GetParent(child);
            }
            return null;
        }

        /// <summary>
        /// Raised when either thumb starts or ends a drag, with this control as sender and nothing
        /// telling which thumb it was.
        /// </summary>
        public event EventHandler SliderDragStarted;
        public event EventHandler SliderDragCompleted;

        private void leftSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The start may be at most EndValue minus ValueDelta.
            int newEndValue = EndValue - ValueDelta;
            if (leftSlider.Value > newEndValue)
            {
                // Clamps the slider back to StartValue if that is within the limit, otherwise to
                // the limit, but never below Minimum. Example: EndValue 15 and ValueDelta 1 give a
                // limit of 14; moving to 20 with StartValue 10 snaps back to 10, with StartValue
                // 20 it becomes 14.
                int actualValue = Math.Max(Math.Min(newEndValue, StartValue), Minimum);
                leftSlider.Value = actualValue;
                StartValue = actualValue;
            }
            CalculateLeftHintPosition();
        }

        /// <summary>
        /// Clamps StartValue to at most EndValue minus ValueDelta, then to at least Minimum;
        /// because the Minimum check comes second, Minimum wins when the two bounds conflict.
        /// Example: EndValue 15, ValueDelta 1 and a typed 20 give 14.
        /// </summary>
        private void startValueTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int newEndValue = EndValue - ValueDelta;
            if (StartValue > newEndValue)
            {
                leftSlider.Value = newEndValue;
                StartValue = newEndValue;
            }
            if (StartValue < Minimum)
            {
                StartValue = Minimum;
            }
        }

        /// <summary>
        /// Mirrors the left handler: marks the right bound active and keeps the end at least
        /// StartValue plus ValueDelta.
        /// </summary>
        private void rightSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LeftSliderActive = false;
            int newStartValue = StartValue + ValueDelta;
            if (rightSlider.Value < newStartValue)
            {
                // Clamps to EndValue if that already meets the limit, otherwise to the limit, but
                // never above Maximum. Example: StartValue 0 and ValueDelta 1 give a limit of 1;
                // moving to 0 with EndValue 15 snaps back to 15.
                int actualValue = Math.Min(Math.Max(newStartValue, EndValue), Maximum);
                rightSlider.Value = actualValue;
                EndValue = actualValue;
            }
            CalculateRightHintPosition();
        }

        /// <summary>
        /// Clamps EndValue to at least StartValue plus ValueDelta, moving rightSlider along, then
        /// to at most Maximum, which wins when the two conflict.
        /// </summary>
        private void endValueTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int newStartValue = StartValue + ValueDelta;
            if (EndValue < newStartValue)
            {
                rightSlider.Value = newStartValue;
                EndValue = newStartValue;
            }
            if (EndValue > Maximum)
            {
                EndValue = Maximum;
            }
        }

        /// <summary>
        /// Blocks typed text holding any character that isn't a digit or control character by
        /// marking the input handled.
        /// </summary>
        private void valueTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// Cancels pastes that carry no string or whose string holds anything but digits and
        /// control characters.
        /// </summary>
        private void valueTextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!IsTextAllowed(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Raises the event only when a handler is attached, since invoking a null delegate would
        /// throw.
        /// </summary>
        private void OnSliderDragStarted()
        {
            if (SliderDragStarted != null)
            {
                SliderDragStarted(this, EventArgs.Empty);
            }
        }

        private void OnSliderDragCompleted()
        {
            if (SliderDragCompleted != null)
            {
                SliderDragCompleted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Thumbs exist only once the slider templates are applied, so they are fetched here rather
        /// than in the constructor; each thumb's drag start and completion are forwarded to the
        /// public events.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            leftThumb = GetThumb(this.leftSlider);
            rightThumb = GetThumb(this.rightSlider);
            if (leftThumb != null)
            {
                leftThumb.DragStarted += delegate { OnSliderDragStarted(); };
                leftThumb.DragCompleted += delegate { OnSliderDragCompleted(); };
            }
            if (rightThumb != null)
            {
                rightThumb.DragStarted += delegate { OnSliderDragStarted(); };
                rightThumb.DragCompleted += delegate { OnSliderDragCompleted(); };
            }
        }

        /// <summary>
        /// Pressing a slider marks it active and dragging, and places its hint at once, before any
        /// value change.
        /// </summary>
        private void leftSlider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            LeftSliderActive = true;
            IsDragging = true;
            CalculateLeftHintPosition();
        }

        private void rightSlider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            LeftSliderActive = false;
            IsDragging = true;
            CalculateRightHintPosition();
        }

        /// <summary>
        /// Clears IsDragging for either slider; LeftSliderActive is kept, so the last active side
        /// is remembered.
        /// </summary>
        private void slider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            IsDragging = false;
        }

    }
}
