/*
 * Holds a fixed stack of seven millimetre rectangles, from total media down to the inked area, and
 * derives borders, coverage ratios and an output rectangle from them. Callers change the working
 * list with Move, Mirror, Scale and Rotate, each of which touches only the rectangle at the start
 * index and those after it, and then call FinalizeCalculation. That method snapshots the working
 * list into the raw list, clips each rectangle to the one before it, widens the output rectangle
 * toward the reference rectangle and fills the border fields, whose getters return null until it
 * has run. Reset clears transforms, counters and the rectangles from a start index on.
 */
using System;
using System.Collections.Generic;

namespace De.Lantavo.Common.Model
{
    public class LantavoMillimeterStackedRectangles
    {
        /// <summary>
        /// Slots in each of the three lists, ordered from outermost to innermost; EmbossRectangles
        /// clips every entry against the entry before it, so the order of these values matters.
        /// </summary>
        public const int TOTAL_MEDIA_RECTANGLE_INDEX = 0;
        public const int PRINTABLE_MEDIA_RECTANGLE_INDEX = 1;
        public const int OUTPUT_PAGE_RECTANGLE_INDEX = 2;
        public const int PLACEMENT_PAGE_RECTANGLE_INDEX = 3;
        public const int SCALING_PAGE_RECTANGLE_INDEX = 4;
        public const int IMAGE_RECTANGLE_INDEX = 5;
        public const int INKED_RECTANGLE_INDEX = 6;

        /// <summary>
        /// Each list is filled with exactly this many instances in the constructor and is never
        /// resized, so the index constants always stay valid.
        /// </summary>
        private const int RECTANGLE_COUNT = 7;

        /// <summary>
        /// Result of the last EmbossRectangles call on the working list; false when some rectangle
        /// had no overlap with its predecessor, which switches the border calculations to their
        /// fallback branches. Reset sets it back to true.
        /// </summary>
        private bool _imageIsVisible;
        /// <summary>
        /// Set only at the end of FinalizeCalculation; until then the border getters and
        /// ImageRectangleAfterScaling return null. Reset does not clear it.
        /// </summary>
        private bool _bordersValid;

        private readonly LantavoMillimeterBorder _imageBorder;
        private readonly LantavoMillimeterBorder _inkedBorderReferringPrintableMedia;
        private readonly LantavoMillimeterBorder _whiteBorder;
        private readonly LantavoMillimeterBorder _mediaBorder;
        private readonly LantavoMillimeterBorder _whiteBorderByPlacement;
        private readonly LantavoMillimeterRectangle _imageRectangleAfterScaling;

        /// <summary>
        /// Working rectangles that the transform methods change and that FinalizeCalculation clips
        /// in place.
        /// </summary>
        private readonly List<LantavoMillimeterRectangle> _rectangles;
        /// <summary>
        /// Value copy of the working list taken at the start of FinalizeCalculation, before
        /// clipping; the Raw getters and ReferenceRectangle read from it.
        /// </summary>
        private readonly List<LantavoMillimeterRectangle> _rectanglesRaw;
        /// <summary>
        /// Scratch copy used only by CalculateVisibleOutputPageRelation, so its enlarged and
        /// clipped rectangles never affect the other two lists.
        /// </summary>
        private readonly List<LantavoMillimeterRectangle> _rectanglesHelper;

        /// <summary>
        /// Raised by one for each quarter turn applied by Rotate and lowered only by Reset back to
        /// 0; RotationCounterToRotation maps it to a LantavoRotation.
        /// </summary>
        public int RotationCounter { get; private set; }

        /// <summary>
        /// Product of all Scale factors since the last Reset; for example, scaling by 2 and then by
        /// 0.5 gives 1.0.
        /// </summary>
        public double TotalScalingFactor { get; private set; }

        /// <summary>
        /// Built in FinalizeCalculation from the clipped output page rectangle and grown toward the
        /// reference rectangle according to the anchor.
        /// </summary>
        public LantavoMillimeterRectangle OutputRectangle { get; private set; }

        /// <summary>
        /// Points at an entry of the raw list rather than a copy, so it keeps the unclipped total
        /// or printable media bounds; null after Reset.
        /// </summary>
        public LantavoMillimeterRectangle ReferenceRectangle { get; private set; }

        // meta data
        public LantavoMillimeterBorder ImageBorder => GetBorder(_bordersValid, _imageBorder);

        public LantavoMillimeterBorder InkedBorderReferringPrintableMedia =>
            GetBorder(_bordersValid, _inkedBorderReferringPrintableMedia);

        public LantavoMillimeterBorder WhiteBorder => GetBorder(_bordersValid, _whiteBorder);

        public LantavoMillimeterBorder MediaBorder => GetBorder(_bordersValid, _mediaBorder);

        public LantavoMillimeterBorder WhiteBorderByPlacement => GetBorder(_bordersValid, _whiteBorderByPlacement);

        public LantavoMillimeterRectangle ImageRectangleAfterScaling =>
            GetRectangle(_bordersValid, _imageRectangleAfterScaling);

        /// <summary>
        /// Clipped output page area divided by clipped total media area; 0 when the output page has
        /// no positive area.
        /// </summary>
        public double OutputPageToMediaCoverage { get; private set; }

        /// <summary>
        /// Share of the raw output page area that stays visible after clipping against media
        /// enlarged by the sizing threshold.
        /// </summary>
        public double VisiblePlacementPageRelation { get; private set; }

        // flattened rectangles
        public LantavoMillimeterRectangle InkedRectangleRaw => _rectanglesRaw[INKED_RECTANGLE_INDEX];

        /// <summary>
        /// Unlike the Raw variants, which keep the state captured just before clipping, these
        /// getters return the working rectangles, which FinalizeCalculation has clipped to their
        /// predecessors.
        /// </summary>
        public LantavoMillimeterRectangle InkedRectangle => _rectangles[INKED_RECTANGLE_INDEX];

        public LantavoMillimeterRectangle ImageRectangleRaw => _rectanglesRaw[IMAGE_RECTANGLE_INDEX];

        public LantavoMillimeterRectangle ImageRectangle => _rectangles[IMAGE_RECTANGLE_INDEX];

        public LantavoMillimeterRectangle ScalingPageRectangleRaw => _rectanglesRaw[SCALING_PAGE_RECTANGLE_INDEX];

        public LantavoMillimeterRectangle ScalingPageRectangle => _rectangles[SCALING_PAGE_RECTANGLE_INDEX];

        public LantavoMillimeterRectangle PlacementPageRectangleRaw => _rectanglesRaw[PLACEMENT_PAGE_RECTANGLE_INDEX];

        public LantavoMillimeterRectangle PlacementPageRectangle => _rectangles[PLACEMENT_PAGE_RECTANGLE_INDEX];

        public LantavoMillimeterRectangle OutputPageRectangleRaw => _rectanglesRaw[OUTPUT_PAGE_RECTANGLE_INDEX];

        public LantavoMillimeterRectangle OutputPageRectangle => _rectangles[OUTPUT_PAGE_RECTANGLE_INDEX];

        public LantavoMillimeterRectangle PrintableMediaRectangle => _rectangles[PRINTABLE_MEDIA_RECTANGLE_INDEX];

        public LantavoMillimeterRectangle TotalMediaRectangle => _rectangles[TOTAL_MEDIA_RECTANGLE_INDEX];

        // optional    
        public bool IsCutSheetMode { get; set; }

        /// <summary>
        /// Gives every list slot its own rectangle instance, so later CopyContent calls copy values
        /// between the lists instead of sharing objects; TotalScalingFactor starts at 1.0, as after
        /// Reset.
        /// </summary>
        public LantavoMillimeterStackedRectangles()
        {
            _imageBorder = new LantavoMillimeterBorder();
            _inkedBorderReferringPrintableMedia = new LantavoMillimeterBorder();
            _whiteBorder = new LantavoMillimeterBorder();
            _whiteBorderByPlacement = new LantavoMillimeterBorder();
            _imageRectangleAfterScaling = new LantavoMillimeterRectangle();
            _mediaBorder = new LantavoMillimeterBorder();

            _rectangles = new List<LantavoMillimeterRectangle>(RECTANGLE_COUNT);
            _rectanglesRaw = new List<LantavoMillimeterRectangle>(RECTANGLE_COUNT);
            _rectanglesHelper = new List<LantavoMillimeterRectangle>(RECTANGLE_COUNT);

            for (var i = 0; i < RECTANGLE_COUNT; i++)
            {
                _rectangles.Add(new LantavoMillimeterRectangle());
                _rectanglesRaw.Add(new LantavoMillimeterRectangle());
                _rectanglesHelper.Add(new LantavoMillimeterRectangle());
            }

            OutputRectangle = new LantavoMillimeterRectangle();
            TotalScalingFactor = 1.0;
        }

        /// <summary>
        /// The steps run in a fixed order because several of them read state that later steps
        /// change. The raw copy, the scaled image copy, the white border by placement and the
        /// visible relation all need unclipped rectangles, so they come before EmbossRectangles
        /// clips the working list. The output rectangle needs the clipped output page and the
        /// reference, and the white border needs the finished output rectangle.
        /// </summary>
        public void FinalizeCalculation(LantavoAnchorRoll anchor, int referenceRectangleIndex, bool doCrop, double sizingThresholdInMM)
        {
            if (!(anchor is LantavoAnchorRoll.Left || anchor is LantavoAnchorRoll.Center || anchor is LantavoAnchorRoll.Right))
                throw new ArgumentException(@"Value is unexpected!", nameof(anchor));

            // Only total or printable media can serve as the reference that the output rectangle
            // is widened toward.
            if (!(referenceRectangleIndex is TOTAL_MEDIA_RECTANGLE_INDEX || referenceRectangleIndex is PRINTABLE_MEDIA_RECTANGLE_INDEX))
                throw new ArgumentException(@"Value is unexpected!", nameof(referenceRectangleIndex));

            CopyContentOfRectangleListToRectangleList(_rectanglesRaw);

            // Taken from the raw list, so the reference keeps its unclipped size.
            ReferenceRectangle = _rectanglesRaw[referenceRectangleIndex];

            _imageRectangleAfterScaling.CopyContent(_rectangles[SCALING_PAGE_RECTANGLE_INDEX]);

            CalculateWhiteBorderByPlacement();

            VisiblePlacementPageRelation = CalculateVisibleOutputPageRelation(doCrop, sizingThresholdInMM);

            // Clips each working rectangle to the one before it; false means at least one of them
            // ended up with no overlap.
            _imageIsVisible = EmbossRectangles(_rectangles);

            CalculateOutputRectangle(anchor);

            // Outside cut sheet mode the output rectangle is stretched down so that its bottom
            // reaches the reference bottom; for example, a reference bottom of 300 and an output
            // spanning top 20 to bottom 250 yield a height of 280.
            if (!IsCutSheetMode && OutputRectangle.Bottom < ReferenceRectangle.Bottom)
            {
                OutputRectangle.Size.Height = ReferenceRectangle.Bottom - OutputRectangle.Position.Top;
            }

            CalculateImageBorder();
            CalculateInkedBorderReferringPrintableMedia();
            CalculateWhiteBorder();
            CalculateUnusedBorder();

            // Uses clipped areas; for example, an output page of 10000 mm² on total media of 40000
            // mm² gives 0.25.
            OutputPageToMediaCoverage = GetRelation(_rectangles[OUTPUT_PAGE_RECTANGLE_INDEX].Area,
                _rectangles[TOTAL_MEDIA_RECTANGLE_INDEX].Area);
            _bordersValid = true;
        }

        /// <summary>
        /// Shifts the start rectangle and every rectangle after it by delta, leaving the outer
        /// rectangles where they are.
        /// </summary>
        public void Move(int startIndex, LantavoMillimeterPosition delta)
        {
            if (delta == null)
                throw new ArgumentNullException(nameof(delta));

            if (startIndex < 0 || startIndex >= RECTANGLE_COUNT)
                throw new ArgumentOutOfRangeException(nameof(startIndex));

            for (var i = startIndex; i < _rectangles.Count; i++)
            {
                _rectangles[i].Move(delta);
            }
        }

        /// <summary>
        /// Mirrors around the centre of the start rectangle, computed once before any rectangle
        /// moves, so every affected rectangle uses the same axis.
        /// </summary>
        public void Mirror(int startIndex, bool horizontal, bool vertical)
        {
            if (startIndex < 0 || startIndex >= RECTANGLE_COUNT)
                throw new ArgumentOutOfRangeException(nameof(startIndex));

            var reference = new LantavoMillimeterPosition(
                _rectangles[startIndex].AnchorToReferenceMillimeterPosition(LantavoAnchorPage.Center));

            Mirror(startIndex, reference, horizontal, vertical);
        }

        /// <summary>
        /// Scales around a copy of the start rectangle's position, because that rectangle's own
        /// position changes during scaling; the factor also multiplies TotalScalingFactor.
        /// </summary>
        public void Scale(int startIndex, double factor)
        {
            if (startIndex < 0 || startIndex >= RECTANGLE_COUNT)
                throw new ArgumentOutOfRangeException(nameof(startIndex));

            var reference = new LantavoMillimeterPosition(_rectangles[startIndex].Position);

            Scale(startIndex, factor, reference);
        }

        /// <summary>
        /// Applies count quarter turns, each through Rotate270Degrees about the same saved
        /// position. temp refers to the start rectangle's Position object rather than a copy, so
        /// the final Move shifts the rotated rectangles by the gap between the position before
        /// rotating and the values that object holds afterwards. A count of 0 gives a zero delta.
        /// </summary>
        public void Rotate(int startIndex, int count)
        {
            if (startIndex < 0 || startIndex >= RECTANGLE_COUNT)
                throw new ArgumentOutOfRangeException(nameof(startIndex));

            if (count < 0)
                throw new ArgumentException(@"No negative values allowed!", nameof(count));

            var reference = new LantavoMillimeterPosition(_rectangles[startIndex].Position);
            var temp = _rectangles[startIndex].Position;

            for (var i = 0; i < count; i++)
            {
                Rotate(startIndex, reference);
            }

            var delta = new LantavoMillimeterPosition(reference.Left - temp.Left, reference.Top - temp.Top);

            Move(startIndex, delta);
        }

        /// <summary>
        /// Rotation0 and Auto pass validation but match no case, so they leave the rectangles and
        /// RotationCounter unchanged; Rotation90, Rotation180 and Rotation270 map to one, two and
        /// three quarter turns.
        /// </summary>
        public void Rotate(int startIndex, LantavoRotation rotation)
        {
            if (!(rotation is LantavoRotation.Rotation0 || rotation is LantavoRotation.Rotation90 ||
                  rotation is LantavoRotation.Rotation180 || rotation is LantavoRotation.Rotation270 ||
                  rotation is LantavoRotation.Auto))
                throw new ArgumentException(@"Value is unexpected!", nameof(rotation));

            if (startIndex < 0 || startIndex >= RECTANGLE_COUNT)
                throw new ArgumentOutOfRangeException(nameof(startIndex));


            switch (rotation)
            {
                case LantavoRotation.Rotation90:
                    Rotate(startIndex, 1);
                    break;
                case LantavoRotation.Rotation180:
                    Rotate(startIndex, 2);
                    break;
                case LantavoRotation.Rotation270:
                    Rotate(startIndex, 3);
                    break;
            }
        }

        public void Reset()
        {
            Reset(0);
        }

        /// <summary>
        /// The border fields, counters, OutputRectangle and ReferenceRectangle are cleared
        /// regardless of startIndex; only the three rectangle lists are limited to startIndex and
        /// the entries after it.
        /// </summary>
        public void Reset(int startIndex)
        {
            if (startIndex < 0 || startIndex >= RECTANGLE_COUNT)
                throw new ArgumentOutOfRangeException(nameof(startIndex));

            _imageBorder.Reset();
            _inkedBorderReferringPrintableMedia.Reset();
            _whiteBorder.Reset();
            _whiteBorderByPlacement.Reset();
            _imageRectangleAfterScaling.Reset();
            _mediaBorder.Reset();

            RotationCounter = 0;
            TotalScalingFactor = 1.0;
            _imageIsVisible = true;

            for (var i = startIndex; i < _rectangles.Count; i++)
            {
                _rectangles[i].Reset();
                _rectanglesRaw[i].Reset();
                _rectanglesHelper[i].Reset();
            }

            OutputRectangle.Reset();
            ReferenceRectangle = null;
        }

        /// <summary>
        /// Folds any integer into the range 0 to 3 first, so negative values work: -1 gives (-1 % 4
        /// + 4) % 4 = 3, which maps to Rotation270, and 5 gives 1, which maps to Rotation90.
        /// </summary>
        public static LantavoRotation RotationCounterToRotation(int rotationCounter)
        {
            var result = default(LantavoRotation);

            rotationCounter = (rotationCounter % 4 + 4) % 4;

            switch (rotationCounter)
            {
                case 0:
                    result = LantavoRotation.Rotation0;
                    break;
                case 1:
                    result = LantavoRotation.Rotation90;
                    break;
                case 2:
                    result = LantavoRotation.Rotation180;
                    break;
                case 3:
                    result = LantavoRotation.Rotation270;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Inverse of RotationCounterToRotation; a value with no quarter-turn meaning, such as
        /// Auto, traces a warning and yields 0.
        /// </summary>
        public static int RotationToRotationCounter(LantavoRotation rotation)
        {
            var result = 0;

            switch (rotation)
            {
                case LantavoRotation.Rotation0:

                    result = 0;
                    break;
                case LantavoRotation.Rotation90:
                    result = 1;
                    break;
                case LantavoRotation.Rotation180:
                    result = 2;
                    break;
                case LantavoRotation.Rotation270:
                    result = 3;
                    break;
                default:
                    LantavoTracer.TraceWarning("Unknown rotation value ({0})", rotation);
                    break;
            }

            return result;
        }

        private void Mirror(int startIndex, LantavoMillimeterPosition reference, bool horizontal, bool vertical)
        {
            for (var i = startIndex; i < _rectangles.Count; i++)
            {
                _rectangles[i].Mirror(horizontal, vertical, reference);
            }
        }

        /// <summary>
        /// One quarter-turn step; the counter rises once per step, not once per call of the public
        /// Rotate.
        /// </summary>
        private void Rotate(int startIndex, LantavoMillimeterPosition reference)
        {
            RotationCounter++;

            for (var i = startIndex; i < _rectangles.Count; i++)
            {
                _rectangles[i].Rotate270Degrees(reference);
            }
        }

        private void Scale(int startIndex, double factor, LantavoMillimeterPosition reference)
        {
            TotalScalingFactor *= factor;

            for (var i = startIndex; i < _rectangles.Count; i++)
            {
                _rectangles[i].Scale(factor, reference);
            }
        }

        /// <summary>
        /// Fills _whiteBorder from the clipped image inside OutputRectangle. When no image is
        /// visible it uses the output rectangle alone, and when the output rectangle also has no
        /// area it leaves _whiteBorder unchanged.
        /// </summary>
        private void CalculateWhiteBorder()
        {
            if (_imageIsVisible)
            {
                _rectangles[IMAGE_RECTANGLE_INDEX].CalculateBorder(OutputRectangle, _whiteBorder);
            }
            else
            {
                if (OutputRectangle.Area > 0.0)
                {
                    OutputRectangle.CalculateBorder(_whiteBorder);
                }
            }
        }

        /// <summary>
        /// When the image is visible, _mediaBorder is the border of the clipped output page inside
        /// the total media; otherwise it is computed from the total media rectangle alone.
        /// </summary>
        private void CalculateUnusedBorder()
        {
            if (_imageIsVisible)
            {
                _rectangles[OUTPUT_PAGE_RECTANGLE_INDEX].CalculateBorder(_rectangles[TOTAL_MEDIA_RECTANGLE_INDEX],
                    _mediaBorder);
            }
            else
            {
                _rectangles[TOTAL_MEDIA_RECTANGLE_INDEX].CalculateBorder(_mediaBorder);
            }
        }

        /// <summary>
        /// When the image is visible, this compares the raw image with its clipped version, which
        /// gives how much clipping removed on each side. When it is hidden, only Right and Bottom
        /// are set, to the negative raw width and height, and the other sides keep their earlier
        /// values.
        /// </summary>
        private void CalculateImageBorder()
        {
            if (_imageIsVisible)
            {
                _rectanglesRaw[IMAGE_RECTANGLE_INDEX].CalculateBorder(_rectangles[IMAGE_RECTANGLE_INDEX], _imageBorder);
            }
            else
            {
                _imageBorder.Right = -_rectanglesRaw[IMAGE_RECTANGLE_INDEX].Size.Width;
                _imageBorder.Bottom = -_rectanglesRaw[IMAGE_RECTANGLE_INDEX].Size.Height;
            }
        }

        /// <summary>
        /// Works on raw rectangles, so the result ignores both clipping and the anchor-based
        /// growth.
        /// </summary>
        private void CalculateInkedBorderReferringPrintableMedia()
        {
            _rectanglesRaw[PRINTABLE_MEDIA_RECTANGLE_INDEX].CalculateBorder(_rectanglesRaw[INKED_RECTANGLE_INDEX],
                _inkedBorderReferringPrintableMedia);
        }

        /// <summary>
        /// Runs before clipping in FinalizeCalculation, so both rectangles still have their
        /// transformed but unclipped bounds.
        /// </summary>
        private void CalculateWhiteBorderByPlacement()
        {
            _rectangles[SCALING_PAGE_RECTANGLE_INDEX].CalculateBorder(_rectangles[PLACEMENT_PAGE_RECTANGLE_INDEX],
                _whiteBorderByPlacement);
        }

        /// <summary>
        /// Copies values into the destination's own instances, so later changes to either list stay
        /// separate.
        /// </summary>
        private void CopyContentOfRectangleListToRectangleList(List<LantavoMillimeterRectangle> destinationRectangle)
        {
            for (var i = 0; i < RECTANGLE_COUNT; i++)
            {
                destinationRectangle[i].CopyContent(_rectangles[i]);
            }
        }

        /// <summary>
        /// Walks down the stack from startIndex, clipping each rectangle to the last one processed.
        /// A predecessor with no positive area is not used for clipping but still becomes the next
        /// bound. When Intersect yields a negative area, the rectangle collapses to zero size at
        /// its predecessor's position and the method returns false. With ignorePrintableRectangle
        /// the printable media slot is skipped, so the output page is clipped against the total
        /// media.
        /// </summary>
        private static bool EmbossRectangles(List<LantavoMillimeterRectangle> rectangleList, int startIndex = 0,
            bool ignorePrintableRectangle = false)
        {
            var result = true;

            var intersectementRectangle = rectangleList[startIndex];

            LantavoMillimeterRectangle rectangle;
            var temp = new LantavoMillimeterRectangle();

            for (var i = startIndex + 1; i < RECTANGLE_COUNT; i++)
            {
                if (ignorePrintableRectangle && i == PRINTABLE_MEDIA_RECTANGLE_INDEX) continue;

                rectangle = rectangleList[i];

                if (intersectementRectangle.Area > 0.0)
                {
                    temp.CopyContent(rectangle);

                    temp.Intersect(intersectementRectangle);

                    if (temp.Area >= 0.0)
                    {
                        rectangle.CopyContent(temp);
                    }
                    else
                    {
                        rectangle.Position.CopyContent(intersectementRectangle.Position);
                        rectangle.Size.Reset();

                        result = false;
                    }
                }

                // The clipped or collapsed rectangle becomes the bound for the next one, so the
                // clipping cascades down the stack.
                intersectementRectangle = rectangle;
            }

            return result;
        }

        /// <summary>
        /// Starts from the clipped output page and grows it toward the reference only when it has
        /// positive area: first upward to the reference top, then sideways according to the anchor.
        /// </summary>
        private void CalculateOutputRectangle(LantavoAnchorRoll anchor)
        {
            OutputRectangle.CopyContent(OutputPageRectangle);

            if (OutputRectangle.Area > 0.0)
            {
                double delta;
                var referenceTop = ReferenceRectangle.Position.Top;

                // Grows only upward, keeping the bottom edge; for example, a reference top of 0
                // and an output top of 15 with height 100 give top 0 and height 115. A reference
                // top below the output top changes nothing.
                if (referenceTop <= OutputRectangle.Top)
                {
                    delta = OutputRectangle.Top - referenceTop;
                    OutputRectangle.Position.Top -= delta;
                    OutputRectangle.Size.Height += delta;
                }

                double reference;

                switch (anchor)
                {
                    // Extends to the reference left edge while keeping the right edge; for
                    // example, reference left 0 and output left 12 with width 50 give left 0 and
                    // width 62.
                    case LantavoAnchorRoll.Left:
                    {
                        reference = ReferenceRectangle.Position.Left;

                        if (reference <= OutputRectangle.Left)
                        {
                            delta = OutputRectangle.Left - reference;
                            OutputRectangle.Position.Left -= delta;
                            OutputRectangle.Size.Width += delta;
                        }

                        break;
                    }
                    // Widens rightward to the reference right edge while keeping the left edge; an
                    // output already reaching that edge is unchanged.
                    case LantavoAnchorRoll.Right:
                    {
                        reference = ReferenceRectangle.Position.Left + ReferenceRectangle.Size.Width;

                        if (OutputRectangle.Right < reference)
                        {
                            delta = reference - OutputRectangle.Right;
                            OutputRectangle.Size.Width += delta;
                        }

                        break;
                    }
                    // Every branch makes the output symmetric about the reference centre c while
                    // still covering its original span. With c = 100, left 20 and width 50 become
                    // width 160, spanning 20 to 180; left 130 and width 40 get delta 100 and span
                    // 30 to 170.
                    case LantavoAnchorRoll.Center:
                    {
                        reference = ReferenceRectangle.Position.Left +
                                    ReferenceRectangle.Size.Width / 2.0;

                        if (OutputRectangle.Right < reference)
                        {
                            delta = 2.0 * (reference - OutputRectangle.Right) + OutputRectangle.Size.Width;
                            OutputRectangle.Size.Width += delta;
                        }
                        else if (OutputRectangle.Left < reference && reference <= OutputRectangle.Right)
                        {
                            // If the output centre lies left of c, the right edge moves out to 2c
                            // minus left; otherwise the left edge moves to 2c minus right.
                            if (OutputRectangle.Position.Left + OutputRectangle.Size.Width / 2.0 < reference)
                            {
                                delta = 2.0 * (reference - OutputRectangle.Left) - OutputRectangle.Size.Width;
                                OutputRectangle.Size.Width += delta;
                            }
                            else
                            {
                                delta = 2.0 * (OutputRectangle.Right - reference) - OutputRectangle.Size.Width;
                                OutputRectangle.Size.Width += delta;
                                OutputRectangle.Position.Left -= delta;
                            }
                        }
                        else
                        {
                            delta = 2.0 * (OutputRectangle.Left - reference) + OutputRectangle.Size.Width;
                            OutputRectangle.Size.Width += delta;
                            OutputRectangle.Position.Left -= delta;
                        }

                        break;
                    }
                }
            }
            else
            {
                // nothing to do, the output rectangle has already valid dimensions
            }
        }

        /// <summary>
        /// Returns 0 when the area of interest is not positive; a positive area over a zero base
        /// gives infinity through double division.
        /// </summary>
        private static double GetRelation(double areaOfInterest, double areaBase)
        {
            return areaOfInterest > 0 ? areaOfInterest / areaBase : 0;
        }

        /// <summary>
        /// Hides a border until FinalizeCalculation has set the valid flag.
        /// </summary>
        private static LantavoMillimeterBorder GetBorder(bool valid, LantavoMillimeterBorder border)
        {
            return valid ? border : null;
        }

        private static LantavoMillimeterRectangle GetRectangle(bool valid, LantavoMillimeterRectangle rectangle)
        {
            return valid ? rectangle : null;
        }

        /// <summary>
        /// Left and right each move out by the threshold, and the top moves up by it. Height grows
        /// by twice the threshold only in cut sheet mode; otherwise the height stays the same and
        /// the bottom rises too. With threshold 2, left 10, top 5, width 100 and height 200 become
        /// left 8, top 3 and width 104, with height 204 in cut sheet mode.
        /// </summary>
        private void RectangleAddTolerance(LantavoMillimeterRectangle rectangle, double sizingThresholdInMM)
        {
            // increase rectangle size to ensure that the real printable rectangle is always covered
            rectangle.Position.Left -= sizingThresholdInMM;
            rectangle.Position.Top -= sizingThresholdInMM;
            rectangle.Size.Width += 2 * sizingThresholdInMM;
            if (IsCutSheetMode)
            {
                rectangle.Size.Height += 2 * sizingThresholdInMM;
            }
        }

        /// <summary>
        /// Works on the helper list so that the enlarged media never reaches the working
        /// rectangles. It copies the still unclipped working list, enlarges both media rectangles
        /// by the threshold, clips the copy and divides the clipped output page area by the raw
        /// one; for example, 8000 of 10000 mm² gives 0.8. With doCrop the printable media is
        /// skipped, so only the total media limits the output page.
        /// </summary>
        private double CalculateVisibleOutputPageRelation(bool doCrop, double sizingThresholdInMM)
        {
            CopyContentOfRectangleListToRectangleList(_rectanglesHelper);

            RectangleAddTolerance(_rectanglesHelper[TOTAL_MEDIA_RECTANGLE_INDEX], sizingThresholdInMM);
            RectangleAddTolerance(_rectanglesHelper[PRINTABLE_MEDIA_RECTANGLE_INDEX], sizingThresholdInMM);

            EmbossRectangles(_rectanglesHelper, ignorePrintableRectangle: doCrop);

            return GetRelation(_rectanglesHelper[OUTPUT_PAGE_RECTANGLE_INDEX].Area,
                _rectanglesRaw[OUTPUT_PAGE_RECTANGLE_INDEX].Area);
        }
    }
}
