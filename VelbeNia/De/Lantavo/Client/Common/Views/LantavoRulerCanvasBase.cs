/*
 * Draws a ruler scale into this canvas as WPF Line and TextBlock children laid out along one axis.
 * Every property change, size change or range update goes to RefreshRuler. While the control is
 * enabled and visible, RefreshRuler restarts a 10 ms dispatcher timer, so a burst of changes
 * produces one redraw in DoRefreshRuler. The redraw takes the smallest step from a precomputed
 * metric or imperial table whose labels fit. It then draws a long labelled tick per step and
 * shorter division ticks between them, limited to the fraction set by UpdateRulerRange. The
 * orientation is fixed at construction and decides which canvas edges and line axes are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.Zoomable;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Views
{
    public abstract class LantavoRulerCanvasBase : LantavoRulerCanvasPlain
    {
        /// <summary>
        /// Upper bound in canvas units for the drawn span; see renderAsCanvasBack below.
        /// </summary>
        private const int _8kWidth = 7680;

        private readonly bool _isHorizontal;

        public Orientation RulerOrientation => _isHorizontal ? Orientation.Horizontal : Orientation.Vertical;

        public double UnitLength
        {
            get { return (double)GetValue(UnitLengthProperty); }
            set { SetValue(UnitLengthProperty, value); }
        }

        /// <summary>
        /// Canvas length of one ruler unit, so a labelled step of N units spans UnitLength * N. NaN
        /// suppresses all drawing.
        /// </summary>
        public static readonly DependencyProperty UnitLengthProperty = VelbeNia.RegisterDependencyProperty<LantavoRulerCanvasBase, double>(
            x => x.UnitLength,
            1,
            false,
            OwnPropertyChangedCallback);

        public bool UnitIsImperial
        {
            get { return (bool)GetValue(UnitIsImperialProperty); }
            set { SetValue(UnitIsImperialProperty, value); }
        }

        public static readonly DependencyProperty UnitIsImperialProperty = VelbeNia.RegisterDependencyProperty<LantavoRulerCanvasBase, bool>(
            x => x.UnitIsImperial,
            false,
            false,
            OwnPropertyChangedCallback);

        /// <summary>
        /// Lower bound for the spacing between labelled ticks, in canvas units; it wins over the
        /// digit-based estimate whenever it is larger.
        /// </summary>
        public double MinimalLabelLength
        {
            get { return (double)GetValue(MinimalLabelLengthProperty); }
            set { SetValue(MinimalLabelLengthProperty, value); }
        }

        public static readonly DependencyProperty MinimalLabelLengthProperty = VelbeNia.RegisterDependencyProperty<LantavoRulerCanvasBase, double>(
            x => x.MinimalLabelLength,
            60,
            false,
            OwnPropertyChangedCallback);

        public double LineThickness
        {
            get { return (double)GetValue(LineThicknessProperty); }
            set { SetValue(LineThicknessProperty, value); }
        }

        public static readonly DependencyProperty LineThicknessProperty = VelbeNia.RegisterDependencyProperty<LantavoRulerCanvasBase, double>(
            x => x.LineThickness,
            1,
            false,
            OwnPropertyChangedCallback);

        public bool ShowBaseline
        {
            get { return (bool)GetValue(ShowBaselineProperty); }
            set { SetValue(ShowBaselineProperty, value); }
        }

        public static readonly DependencyProperty ShowBaselineProperty = VelbeNia.RegisterDependencyProperty<LantavoRulerCanvasBase, bool>(
            x => x.ShowBaseline,
            false,
            false,
            OwnPropertyChangedCallback);

        public bool ShowZeroLabel
        {
            get { return (bool)GetValue(ShowZeroLabelProperty); }
            set { SetValue(ShowZeroLabelProperty, value); }
        }

        public static readonly DependencyProperty ShowZeroLabelProperty = VelbeNia.RegisterDependencyProperty<LantavoRulerCanvasBase, bool>(
            x => x.ShowZeroLabel,
            true,
            false,
            OwnPropertyChangedCallback);

        protected bool RotateVerticalLabels
        {
            get { return (bool)GetValue(RotateVerticalLabelsProperty); }
            set { SetValue(RotateVerticalLabelsProperty, value); }
        }

        public static readonly DependencyProperty RotateVerticalLabelsProperty = VelbeNia.RegisterDependencyProperty<LantavoRulerCanvasBase, bool>(
            x => x.RotateVerticalLabels,
            false,
            false,
            OwnPropertyChangedCallback);

        /// <summary>
        /// NaN means the ruler spans the control's actual width or height.
        /// </summary>
        public double RulerLength
        {
            get { return (double)GetValue(RulerLengthProperty); }
            set { SetValue(RulerLengthProperty, value); }
        }

        public static readonly DependencyProperty RulerLengthProperty = VelbeNia.RegisterDependencyProperty<LantavoRulerCanvasBase, double>(
            x => x.RulerLength,
            double.NaN,
            true,
            OwnPropertyChangedCallback);

        /// <summary>
        /// Both tables are built once per type and searched in ascending order for the first step
        /// that is long enough.
        /// </summary>
        private static readonly Tuple<uint, uint>[] _aggregationAndDivisionsForMetric = CalculateAggregationAndDivisionsForMetric().ToArray();
        private static readonly Tuple<uint, uint>[] _aggregationAndDivisionsForImperial = CalculateAggregationAndDivisionsForImperial().ToArray();

        /// <summary>
        /// Yields (step in units, divisions per step) pairs in ascending order: 1, 2, 5, 10, 20,
        /// 25, 50, then 100, 200, 250, 500, 1000 and so on. Each decade after the first reuses 10,
        /// 20, 25, 50 times a growing power of ten. The sequence ends when the uint multiplication
        /// would overflow.
        /// </summary>
        private static IEnumerable<Tuple<uint, uint>> CalculateAggregationAndDivisionsForMetric()
        {
            uint aggregation = 1;
            uint divExp = 1;

            while (true)
            {
                uint scaledAggregation;
                try { scaledAggregation = checked(aggregation * divExp); }
                catch (OverflowException) { yield break; }
                // Steps of 2 and 20 (times any power of ten) are split into quarters and all
                // others into fifths, so each minor tick falls on a whole or half value.
                uint divisions = aggregation == 2 || aggregation == 20 ? 4u : 5u;
                yield return new Tuple<uint, uint>(scaledAggregation, divisions);

                switch (aggregation)
                {
                    case 1:
                        aggregation = 2;
                        break;
                    case 2:
                        aggregation = 5;
                        break;
                    case 5:
                        aggregation = 10;
                        break;
                    case 10:
                        aggregation = 20;
                        break;
                    case 20:
                        aggregation = 25;
                        break;
                    case 25:
                        aggregation = 50;
                        break;
                    // Restarting at 10 with the scale multiplied by ten gives 100 next; 1, 2 and 5
                    // occur only in the first pass.
                    case 50:
                        aggregation = 10;
                        try { divExp = checked(divExp * 10); }
                        catch (OverflowException) { yield break; }
                        break;
                }
            }
        }

        /// <summary>
        /// Same scheme for imperial units, without 25: 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000 and
        /// so on. A single unit is split into eighths.
        /// </summary>
        private static IEnumerable<Tuple<uint, uint>> CalculateAggregationAndDivisionsForImperial()
        {
            uint aggregation = 1;
            uint divExp = 1;

            while (true)
            {
                uint scaledAggregation;
                try { scaledAggregation = checked(aggregation * divExp); }
                catch (OverflowException) { yield break; }
                uint divisions;
                switch (aggregation)
                {
                    case 1:
                        divisions = 8;
                        break;
                    case 2:
                        divisions = 2;
                        break;
                    case 5:
                        divisions = 5;
                        break;
                    case 20:
                        divisions = 4;
                        break;
                    case 50:
                        divisions = 5;
                        break;
                    default:
                        divisions = 10;
                        break;
                }
                yield return new Tuple<uint, uint>(scaledAggregation, divisions);

                switch (aggregation)
                {
                    case 1:
                        aggregation = 2;
                        break;
                    case 2:
                        aggregation = 5;
                        break;
                    case 5:
                        aggregation = 10;
                        break;
                    case 10:
                        aggregation = 20;
                        break;
                    case 20:
                        aggregation = 50;
                        break;
                    case 50:
                        aggregation = 10;
                        try { divExp = checked(divExp * 10); }
                        catch (OverflowException) { yield break; }
                        break;
                }
            }
        }

        /// <summary>
        /// Visible fraction of the ruler in 0..1. NaN means unbounded on that side.
        /// </summary>
        private double _min = double.NaN;
        private double _max = double.NaN;

        /// <summary>
        /// The thickness across the axis is set once from FontSize at construction time (15 with
        /// the default font size of 10) and does not follow later FontSize changes.
        /// </summary>
        protected LantavoRulerCanvasBase(Orientation orientation)
        {
            _isHorizontal = orientation == Orientation.Horizontal;
            if (_isHorizontal)
                Height = 1.5 * FontSize;
            else
                Width = 1.5 * FontSize;
            RefreshRuler();
        }

        /// <summary>
        /// Accepts only fractions of the ruler length: min in [0,1), max in (0,1] and min &lt; max.
        /// Either bound may be NaN for open-ended. Any other pair is ignored silently and the
        /// previous range stays. An unchanged pair causes no redraw.
        /// </summary>
        public void UpdateRulerRange(double min, double max)
        {
            if (min != _min || max != _max)
            {
                if ((double.IsNaN(min) && double.IsNaN(max))
                    || (double.IsNaN(min) && max > 0 && max <= 1)
                    || (double.IsNaN(max) && min >= 0 && min < 1)
                    || (max > 0 && max <= 1 && min >= 0 && min < 1 && min < max))
                {
                    _min = min;
                    _max = max;
                    RefreshRuler();
                }
            }
        }

        /// <summary>
        /// Overrides the hook that the base class calls on property and size changes. A disabled or
        /// hidden ruler keeps its old children until the next trigger.
        /// </summary>
        protected override void RefreshRuler()
        {
            if (IsEnabled && IsVisible)
                TriggerRefreshRuler();
        }

        private readonly int _refreshRulerDelay = 10;
        private readonly object _refreshRulerLock = new object();

        /// <summary>
        /// Debounce: the first call creates the timer on the current thread's dispatcher. Later
        /// calls stop and restart it, so the redraw runs 10 ms after the last trigger.
        /// </summary>
        private void TriggerRefreshRuler()
        {
            if (_refreshRulerDelayTimer == null)
            {
                _refreshRulerDelayTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, _refreshRulerDelay), DispatcherPriority.Normal, RefreshRulerDelayTimerElapsed, Dispatcher.CurrentDispatcher);
                _refreshRulerDelayTimer.Start();
            }
            else
            {
                _refreshRulerDelayTimer.Stop();
                _refreshRulerDelayTimer.Start();
            }
        }

        private DispatcherTimer _refreshRulerDelayTimer;

        /// <summary>
        /// The timer is stopped before drawing so it fires once per burst, not every 10 ms.
        /// </summary>
        private void RefreshRulerDelayTimerElapsed(object sender, EventArgs e)
        {
            _refreshRulerDelayTimer.Stop();
            DoRefreshRuler();
        }

        /// <summary>
        /// Rebuilds all children from scratch. Callers can invoke it directly to draw without the
        /// debounce delay.
        /// </summary>
        protected void DoRefreshRuler()
        {
            lock (_refreshRulerLock)
            {
                // Old ticks are always removed first, so any early exit below leaves an empty
                // ruler.
                Children.Clear();
                if (!double.IsNaN(UnitLength))
                {
                    double rulerLength, fixedLength;
                    if (_isHorizontal)
                    {
                        rulerLength = double.IsNaN(RulerLength) ? ActualWidth : RulerLength;
                        fixedLength = ActualHeight;
                    }
                    else
                    {
                        rulerLength = double.IsNaN(RulerLength) ? ActualHeight : RulerLength;
                        fixedLength = ActualWidth;
                    }
                    // Labelled ticks span the full cross-axis thickness. Division ticks leave
                    // FontSize free for the label text.
                    double labelLength = fixedLength;
                    double lineLength = fixedLength - FontSize;

                    // Count of integer digits in the largest label, at least 1. Example: 800 / 2 =
                    // 400 gives floor(2.6) + 1 = 3.
                    double digits = Math.Truncate(Math.Log10(Math.Max(rulerLength / UnitLength, 1))) + 1;
                    // Horizontal or rotated labels take about 0.6 FontSize per character along the
                    // axis. Stacked vertical labels take a full FontSize per character.
                    double layoutLengthFactor = (_isHorizontal || RotateVerticalLabels ? 0.6 : 1.0);
                    double layoutLength = layoutLengthFactor * FontSize;
                    // Example with FontSize 10, horizontal, 3 digits: (3 + 1) * 6 + 1 = 25, so the
                    // MinimalLabelLength default of 60 applies.
                    double projectedLabelLength = Math.Max(MinimalLabelLength, (digits + 1) * layoutLength + LineThickness);
                    // Converts the required spacing into units. 60 / 2 = 30 picks the metric step
                    // 50 with 5 divisions.
                    double minimalAggregation = projectedLabelLength / UnitLength;

                    // Null when no table entry is large enough; then nothing is drawn.
                    var aggregationAndDivisions = (UnitIsImperial ? _aggregationAndDivisionsForImperial : _aggregationAndDivisionsForMetric).FirstOrDefault(m => m.Item1 >= minimalAggregation);
                    // If either range bound is NaN the product is NaN and the comparison is false,
                    // so an open range is always drawn.
                    bool renderAsCanvasBack = rulerLength * (_max - _min) > _8kWidth;

                    if (aggregationAndDivisions != null && !renderAsCanvasBack)
                    {
                        uint numAggregation = aggregationAndDivisions.Item1;
                        uint numDivisions = aggregationAndDivisions.Item2;
                        // Example continued: step 50 * 2 = 100 long, divisions 20 long.
                        double aggregationLength = UnitLength * numAggregation;
                        double divisionLength = aggregationLength / numDivisions;
                        // Keeps labels clear of the tick line's half-thickness plus one unit.
                        double lineLengthOffset = 1 + LineThickness / 2;
                        Canvas tickCanvas;
                        TextBlock tickLabel;
                        Line tick;

                        uint tickNumber;
                        double aggregationStep;

                        if (double.IsNaN(_min))
                        {
                            tickNumber = 0;
                            aggregationStep = 0.0;
                        }
                        else
                        {
                            // Starts at the labelled step at or before the visible start. Example:
                            // 800 * 0.3 / 100 = 2.4 gives step 2 at 200, labelled 100.
                            tickNumber = (uint)(rulerLength * _min / aggregationLength).RoundDown();
                            aggregationStep = tickNumber * aggregationLength;
                        }

                        // Ends at the first step boundary at or after the visible end, capped at
                        // the ruler length. Example: 800 * 0.55 / 100 = 4.4 gives 500.
                        double aggregationLimit = double.IsNaN(_max) || _max >= 1.0 ? rulerLength : Math.Min((rulerLength * _max / aggregationLength).RoundUp()*aggregationLength, rulerLength);

                        while (aggregationStep <= aggregationLimit)
                        {
                            // The line extends from the bottom or right edge across the full
                            // thickness.
                            tick = NewRulerLine(true, labelLength, LineThickness);
                            if (_isHorizontal)
                            {
                                Canvas.SetBottom(tick, 0);
                                Canvas.SetLeft(tick, aggregationStep);
                            }
                            else
                            {
                                Canvas.SetTop(tick, aggregationStep);
                                Canvas.SetRight(tick, 0);
                            }
                            Children.Add(tick);

                            // tickNumber is 0 only when drawing starts at the ruler origin, so
                            // ShowZeroLabel affects only the first label.
                            if (ShowZeroLabel || tickNumber != 0)
                            {
                                // The label sits in a zero-size canvas at the tick position so it
                                // can be anchored by its right or bottom edge. This places the
                                // text just before the tick along the axis.
                                tickCanvas = new Canvas();
                                if (_isHorizontal)
                                {
                                    Canvas.SetTop(tickCanvas, 0);
                                    Canvas.SetLeft(tickCanvas, aggregationStep);
                                }
                                else
                                {
                                    Canvas.SetTop(tickCanvas, aggregationStep);
                                    Canvas.SetLeft(tickCanvas, 0);
                                }
                                Children.Add(tickCanvas);
                                // The label shows the value in units, e.g. tick 2 of step 50 shows
                                // 100.
                                tickLabel = NewTickLabel(tickNumber * numAggregation);
                                if (_isHorizontal)
                                {
                                    Canvas.SetTop(tickLabel, 0);
                                    Canvas.SetRight(tickLabel, lineLengthOffset);
                                }
                                else
                                {
                                    Canvas.SetBottom(tickLabel, lineLengthOffset);
                                    Canvas.SetLeft(tickLabel, 0);
                                }
                                tickCanvas.Children.Add(tickLabel);
                            }

                            double partStep = aggregationStep + divisionLength;
                            aggregationStep += aggregationLength;
                            // The strict comparison skips the position of the next labelled tick,
                            // which the outer loop draws itself.
                            while (partStep < aggregationStep && partStep <= aggregationLimit)
                            {
                                tick = NewRulerLine(true, lineLength, LineThickness);
                                if (_isHorizontal)
                                {
                                    Canvas.SetBottom(tick, 0);
                                    Canvas.SetLeft(tick, partStep);
                                }
                                else
                                {
                                    Canvas.SetTop(tick, partStep);
                                    Canvas.SetRight(tick, 0);
                                }
                                Children.Add(tick);
                                partStep += divisionLength;
                            }
                            tickNumber++;
                        }
                        if (ShowBaseline)
                        {
                            // Drawn parallel to the axis from 0 to aggregationLimit, not from the
                            // visible start, at half the tick thickness.
                            Line baseline = NewRulerLine(false, aggregationLimit, LineThickness / 2.0);
                            if (_isHorizontal)
                            {
                                Canvas.SetBottom(baseline, 0);
                                Canvas.SetLeft(baseline, 0);
                            }
                            else
                            {
                                Canvas.SetTop(baseline, 0);
                                Canvas.SetRight(baseline, 0);
                            }
                            Children.Add(baseline);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// orthogonal means across the ruler axis. The line starts at (0,0), and Canvas edge
        /// attachment places it.
        /// </summary>
        private Line NewRulerLine(bool orthogonal, double length, double thickness)
        {
            double x2, y2;
            // The XOR yields a horizontal line for a vertical ruler's ticks or a horizontal
            // ruler's baseline, and a vertical line otherwise.
            if (_isHorizontal ^ orthogonal)
            {
                x2 = length;
                y2 = 0.0;
            }
            else
            {
                x2 = 0.0;
                y2 = length;
            }
            return new Line {
                X1 = 0, Y1 = 0, X2 = x2, Y2 = y2,
                StrokeThickness = thickness,
                StrokeEndLineCap = PenLineCap.Flat,
                Stroke = Foreground
            };
        }

        private TextBlock NewTickLabel(long label)
        {
            // Invariant integer formatting keeps labels free of culture-specific group separators.
            string labelString = LantavoNewToolsPortable.InvariantFormat("{0:D}", label);
            var tickLabel = new TextBlock
            {
                Text = labelString,
                LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                LineHeight = FontSize,
                FontSize = FontSize,
                FontWeight = FontWeights.Normal,
                Foreground = Foreground,
                Background = Brushes.Transparent
            };
            if (_isHorizontal)
                tickLabel.TextWrapping = TextWrapping.NoWrap;
            else if (RotateVerticalLabels)
            {
                tickLabel.TextWrapping = TextWrapping.NoWrap;
                // Rotated around the centre of the first character cell so the text reads bottom
                // to top.
                tickLabel.RenderTransform = new RotateTransform(-90, FontSize / 2, FontSize / 2);
            }
            else
            {
                // Width of one FontSize makes the digits wrap one per line into a vertical stack.
                // LineHeight equal to FontSize keeps that stack compact.
                tickLabel.TextWrapping = TextWrapping.Wrap;
                tickLabel.Width = FontSize;
                tickLabel.TextAlignment = TextAlignment.Center;
            }
            return tickLabel;
        }
    }
}
