/*
 * Queues histogram calculations for job areas on the graphics command manager, and turns finished
 * histograms into black point, white point, grey correction and Lab color exchange entries of
 * print quality or scan filter chains. Each Enqueue method records a queue item under the
 * reader-writer lock. InitiateHistogram then builds a histogram command whose Tag is that item and
 * hands it to the command manager. The finished and error events, subscribed in the constructor,
 * find the item again through that Tag, run its callback on a successful CdCalculate and drop it
 * from the queue. The static Apply methods do not use the queue: they need only a histogram and a
 * setting, such as the ones delivered to a callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using Ninject;

namespace De.Lantavo.Common.Components
{
    /// <summary>
    /// Manager for interactions with filter chains
    /// </summary>
    public sealed class LantavoFilterChainManager : ILantavoFilterChainManager, IDisposable
    {
        #region Fields

        /// <summary>
        ///     Resolution if no area is picked
        /// </summary>
        private const double LOW_RESOLUTION = 75;

        /// <summary>
        ///     Resolution if an area is picked
        /// </summary>
        private const double HIGH_RESOLUTION = 600;

        /// <summary>
        /// Command Manager
        /// </summary>
        private readonly ILantavoGraphicsCoreCommandManager _commandManager;

        /// <summary>
        /// Color profile provider
        /// </summary>
        private readonly ILantavoColorProfileProvider _colorProfileProvider;

        /// <summary>
        /// Internal disposed flag
        /// </summary>
        private bool _disposed;

        /// <summary>
        ///     Queue of manager items
        /// </summary>
        private readonly List<LantavoFilterChainManagerQueueItem> _queue = new List<LantavoFilterChainManagerQueueItem>();

        /// <summary>
        /// Lock for queue operation
        /// </summary>
        private readonly System.Threading.ReaderWriterLockSlim _workingTemplatesLock = new System.Threading.ReaderWriterLockSlim();
        #endregion

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoFilterChainManager"/> class.
        /// </summary>
        /// <param name="commandManager">The command manager.</param>
        /// <param name="colorProfileProvider">The color profile provider.</param>
        /// <exception cref="System.ArgumentNullException">
        /// commandManager
        /// or
        /// colorProfileProvider
        /// </exception>
        [Inject]
        public LantavoFilterChainManager(ILantavoGraphicsCoreCommandManager commandManager, ILantavoColorProfileProvider colorProfileProvider)
        {
            // The null checks run before any event subscription, so a constructor that throws
            // leaves no handler attached to the command manager.
            _commandManager = commandManager ?? throw new ArgumentNullException(nameof(commandManager));
            _colorProfileProvider = colorProfileProvider ?? throw new ArgumentNullException(nameof(colorProfileProvider));
            // The handlers receive every command the command manager finishes or fails, not only
            // the ones queued here. They pick out their own work by the queue item stored in the
            // command Tag. Dispose removes both subscriptions again.
            _commandManager.ExecutingCommandFinished += CommandManagerFinished;
            _commandManager.ExecutingCommandError += CommandManagerError;
        }

        #endregion

        #region Command Result

        /// <summary>
        /// Commands the manager finished.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LantavoExecutingCommandEventArgs" /> instance containing the event data.</param>
        private void CommandManagerFinished(object sender, LantavoExecutingCommandEventArgs e)
        {
            // Any exception here, including a failing cast or a throwing callback, is traced and
            // not rethrown, so it does not propagate into the command manager's event raise.
            try
            {
                // Only CdCalculate commands are handled on success. The error handler below
                // removes a tagged item whatever the command type.
                if (e.CommandParameter.CommandType == LantavoGffCommandType.CdCalculate)
                {
                    // The Tag is the queue item that InitiateHistogram put into the command
                    // parameter. A Tag of any other type gives null, and the event is ignored.
                    var queueItem = e.CommandParameter.Tag as LantavoFilterChainManagerQueueItem;
                    if (queueItem != null)
                    {
                        LantavoTracer.TraceInfo("Finished GffCommand '{0}'.", e.CommandParameter.CommandType);
                        // The result is cast directly. A result that is not a LantavoHistogram
                        // throws InvalidCastException, which the catch traces. A null result
                        // reaches the callback as null, and the Apply methods treat that as no
                        // change.
                        var histogram = (LantavoHistogram)e.Result;
                        // The callback runs before the item is removed and outside the lock. While
                        // it runs, the area still counts as queued for the duplicate check in
                        // EnqueueAdaptiveBlackWhitePointCalculation, and the callback can enqueue
                        // new work without waiting on a held lock.
                        queueItem.FinishCallback(histogram, queueItem.JobArea);
                        // Removal takes the write lock, like every other change to the queue, so
                        // it cannot overlap an Enqueue adding to the list or the adaptive
                        // duplicate scan reading it.
                        _workingTemplatesLock.EnterWriteLock();
                        try
                        {
                            // List.Remove takes out the first entry equal to this item and returns
                            // false, without an error, if the item is already gone.
                            _queue.Remove(queueItem);
                        }
                        finally
                        {
                            // The lock is released in finally, so a throwing Remove cannot leave
                            // it held and block later Enqueue calls.
                            _workingTemplatesLock.ExitWriteLock();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Tracing is the only reaction here: the requester's callback is not told about
                // the failure.
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Runs when the command manager reports a failed command. It only drops the queue item,
        /// which unblocks later adaptive requests for the same area. No callback is invoked, so the
        /// requester receives no histogram for that command.
        /// </summary>
        private void CommandManagerError(object sender, LantavoExecutingCommandEventArgs e)
        {
            try
            {
                // Null-conditional access tolerates missing event args, parameter or Tag, unlike
                // the finished handler. There is no command type filter: any failed command tagged
                // with a queue item releases that item.
                var queueItem = e?.CommandParameter?.Tag as LantavoFilterChainManagerQueueItem;
                if (queueItem != null)
                {
                    // This is the same write-locked removal as in the finished handler, with the
                    // lock released in finally.
                    _workingTemplatesLock.EnterWriteLock();
                    try
                    {
                        _queue.Remove(queueItem);
                    }
                    finally
                    {
                        _workingTemplatesLock.ExitWriteLock();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are traced and swallowed here as well, so a failure during cleanup
                // does not propagate into the command manager.
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion

        #region Create Histogram

        /// <inheritdoc cref="EnqueueColorPickerCalculation"/>
        /// <summary>
        /// Initiates the histogram.
        /// </summary>
        /// <param name="queueItem">The queue item.</param>
        /// <param name="printQualitySetting">The print quality setting.</param>
        /// <param name="colorSpace">The color space.</param>
        /// <param name="isPicked">if set to <c>true</c> [is rectangle].</param>
        private void InitiateHistogram(LantavoFilterChainManagerQueueItem queueItem, LantavoPrintQualitySetting printQualitySetting, LantavoColorManagementColorSpace colorSpace, bool isPicked)
        {
            // If no print quality setting is given -> take currently in job queue
            if (printQualitySetting == null)
            {
                // Only EnqueueLabColorPickerCalculation passes a setting. The RGB picker and
                // adaptive paths pass null and use the setting attached to the job area, whose
                // IccSetting then feeds the ICC container below.
                printQualitySetting = queueItem.JobArea.PrintQualitySetting;
            }
            LantavoResolution resolution;
            // Raster pages carry their own resolution, and the histogram is computed at that
            // resolution. For other page kinds, a fixed resolution is chosen by isPicked.
            var rastPageDetail = queueItem.JobArea.JobPage.PageDetail as LantavoRasterPageDetail;
            if (rastPageDetail != null)
            {
                resolution = rastPageDetail.Resolution;
            }
            else
            {
                // Example on a non-raster page: a color picker request, where isPicked is true,
                // gets 600 dpi. An adaptive request, where isPicked is false, gets 75 dpi.
                resolution = new LantavoResolution(isPicked ? HIGH_RESOLUTION : LOW_RESOLUTION);
            }
            var fileDetails = queueItem.JobArea.JobPage.JobFile.FileDetail;
            // The area sent to the command is the job area's source rectangle, narrowed by the
            // requested relative rectangle.
            var area = queueItem.JobArea.SourceRectangle;
            // Each of the three Enqueue methods, the only callers, supplies a non-null rectangle,
            // so in practice the relative rectangle is always applied.
            if (queueItem.Rectangle != null)
                area.ApplyRelativeRectangle(queueItem.Rectangle);
            // Ensure minimum size of histogram calculation depending on resolution
            if (area.Size.Area == 0)
            {
                // A region with zero area is widened on each side so the calculation has something
                // to sample. Math.Max keeps whichever side was already larger, so a region that is
                // only zero in width keeps its height.
                if (rastPageDetail != null)
                {
                    // For raster pages, the minimum is one pixel converted to the rectangle's
                    // millimeter units at the page's dpi for that axis. A page with different
                    // horizontal and vertical dpi therefore gets a different minimum width and
                    // height.
                    area.Size.Width = Math.Max(1L.FromPixelToMillimeter(resolution.HorizontalDpi), area.Size.Width);
                    area.Size.Height = Math.Max(1L.FromPixelToMillimeter(resolution.VerticalDpi), area.Size.Height);
                }
                else
                {
                    // Without a raster resolution, the minimum is simply 1 on each side.
                    area.Size.Width = Math.Max(1, area.Size.Width);
                    area.Size.Height = Math.Max(1, area.Size.Height);
                }
            }
            // A downloaded copy is preferred. When DownloadFilePath is null, empty or whitespace,
            // the original file name is used instead.
            var file = string.IsNullOrWhiteSpace(fileDetails.DownloadFilePath) ? fileDetails.OriginalFileName : fileDetails.DownloadFilePath;

            // Each histogram command gets its own ICC container. It is filled from the chosen
            // setting's ICC settings and the color profile provider, together with a temporary
            // file name from LantavoNewTools.
            var iccContainer = new LantavoIccContainer();
            iccContainer.SetValuesFrom(printQualitySetting.IccSetting, _colorProfileProvider, LantavoNewTools.GetTempFileName());
            iccContainer.ColorSpace = colorSpace;
            // ICC use is switched on only for Lab requests. RGB picker and adaptive histograms
            // still carry the container, but with UseIcc false.
            iccContainer.UseIcc = colorSpace == LantavoColorManagementColorSpace.Lab;
            // The display profile name is fixed here for every request, independent of the print
            // quality setting.
            iccContainer.DisplayProfileName = "sRGB_IEC61966-2-1_noBPC.icc";

            // The queue item is passed as the command's Tag, which is how the finished and error
            // handlers find it again. Every command built here uses Interactive priority, adaptive
            // requests included.
            var commandParameter = new LantavoGffCommandParameterHistogram(LantavoGffCommandPriority.Interactive, file, fileDetails.FileType,
                fileDetails.ImageDataFormat, queueItem.JobArea.JobPage.PageIndex, area, queueItem, resolution, colorSpace, iccContainer, null);

            // A relative rectangle of exactly 1 by 1 is the whole area, as the adaptive pass gives.
            // The command then gets a border so the histogram leaves out the image edges.
            if (queueItem != null && queueItem.Rectangle.Size.Width == 1 && queueItem.Rectangle.Size.Height == 1)
            {
                commandParameter.AddBorderForRectangle();
            }
            // The trace names the area by JobArea.Id, the same key that the adaptive duplicate
            // check compares.
            LantavoTracer.TraceInfo("Enqueuing histogram calculation for area {0}", queueItem.JobArea.Id);
            // No result comes back from this call. The histogram, or the failure, arrives through
            // CommandManagerFinished or CommandManagerError.
            _commandManager.AddCommandFromParameter(commandParameter);
        }

        /// <inheritdoc cref="ILantavoFilterChainManager"/>
        /// <summary>
        /// Enqueues the color picker calculation.
        /// </summary>
        /// <param name="jobArea">The job area.</param>
        /// <param name="rectangle">The rectangle.</param>
        /// <param name="finishCallback">The finish callback.</param>
        /// <exception cref="System.ArgumentNullException">
        /// jobArea
        /// or
        /// rectangle
        /// or
        /// finishCallback
        /// </exception>
        public void EnqueueColorPickerCalculation(LantavoJobArea jobArea, LantavoRelativeRectangle rectangle, Action<LantavoHistogram, LantavoJobArea> finishCallback)
        {
            // All arguments are checked before anything is queued, so a rejected call leaves the
            // queue unchanged.
            if (jobArea == null)
                throw new ArgumentNullException(nameof(jobArea));
            if (rectangle == null)
                throw new ArgumentNullException(nameof(rectangle));
            if (finishCallback == null)
                throw new ArgumentNullException(nameof(finishCallback));

            // Unlike the adaptive path, picker requests have no duplicate check. Two picks on the
            // same area give two queue items and two commands, each with its own callback.
            var queueItem = new LantavoFilterChainManagerQueueItem(jobArea, rectangle, finishCallback);
            // Only the list addition is under the lock. The command is built and sent after the
            // lock is released, so other Enqueue calls are not held up by that work.
            _workingTemplatesLock.EnterWriteLock();
            try
            {
                _queue.Add(queueItem);
            }
            finally
            {
                _workingTemplatesLock.ExitWriteLock();
            }
            // RGB picker requests use the job area's own print quality setting, passed here as
            // null, the RGB color space and the picked resolution.
            InitiateHistogram(queueItem, null, LantavoColorManagementColorSpace.Rgb, true);
        }

        /// <inheritdoc cref="ILantavoFilterChainManager"/>
        /// <summary>
        /// Enqueues the lab color picker calculation.
        /// </summary>
        /// <param name="jobArea">The job area.</param>
        /// <param name="printQualitySetting">The print quality setting.</param>
        /// <param name="rectangle">The rectangle.</param>
        /// <param name="finishCallback">The finish callback.</param>
        /// <exception cref="System.ArgumentNullException">
        /// jobArea
        /// or
        /// rectangle
        /// or
        /// printQualitySetting
        /// or
        /// finishCallback
        /// </exception>
        public void EnqueueLabColorPickerCalculation(LantavoJobArea jobArea, LantavoPrintQualitySetting printQualitySetting, LantavoRelativeRectangle rectangle, Action<LantavoHistogram, LantavoJobArea> finishCallback)
        {
            // The Lab picker also requires a print quality setting. Its ICC settings feed the
            // histogram's ICC container in place of the job area's setting.
            if (jobArea == null)
                throw new ArgumentNullException(nameof(jobArea));
            if (rectangle == null)
                throw new ArgumentNullException(nameof(rectangle));
            if (printQualitySetting == null)
                throw new ArgumentNullException(nameof(printQualitySetting));
            if (finishCallback == null)
                throw new ArgumentNullException(nameof(finishCallback));

            // Queued without a duplicate check, like the RGB picker.
            var queueItem = new LantavoFilterChainManagerQueueItem(jobArea, rectangle, finishCallback);
            _workingTemplatesLock.EnterWriteLock();
            try
            {
                _queue.Add(queueItem);
            }
            finally
            {
                _workingTemplatesLock.ExitWriteLock();
            }
            // The Lab color space makes InitiateHistogram turn UseIcc on for this command.
            InitiateHistogram(queueItem, printQualitySetting, LantavoColorManagementColorSpace.Lab, true);
        }

        /// <inheritdoc cref="ILantavoFilterChainManager"/>
        /// <summary>
        /// Enqueues the black and white point calculation.
        /// </summary>
        /// <param name="jobArea">The job area.</param>
        /// <param name="finishCallback">The finish callback.</param>
        /// <exception cref="System.ArgumentNullException">
        /// jobArea
        /// or
        /// finishCallback
        /// </exception>
        public void EnqueueAdaptiveBlackWhitePointCalculation(LantavoJobArea jobArea, Action<LantavoHistogram, LantavoJobArea> finishCallback)
        {
            // Both arguments are checked before any lock is taken.
            if (jobArea == null)
                throw new ArgumentNullException(nameof(jobArea));
            if (finishCallback == null)
                throw new ArgumentNullException(nameof(finishCallback));

            // The upgradeable read lock makes the duplicate scan and the insert one step. Only one
            // thread can hold it at a time, so two concurrent adaptive requests for the same area
            // cannot both pass the check.
            _workingTemplatesLock.EnterUpgradeableReadLock();
            try
            {
                // An area with any queued item, picker or adaptive, gets no new request, and the
                // new callback is dropped without being called. Example: two adaptive requests for
                // area 7 in a row give one command and one callback until the first command
                // finishes or fails.
                if (_queue.Any(x => x.JobArea.Id == jobArea.Id)) return;
                // A width and height of 1 meet the border condition in InitiateHistogram, so
                // adaptive commands get the border.
                var queueItem = new LantavoFilterChainManagerQueueItem(jobArea, new LantavoRelativeRectangle(0, 0, 1, 1), finishCallback);
                // Entering the write lock from the upgradeable lock is allowed, and it waits until
                // current readers have left.
                _workingTemplatesLock.EnterWriteLock();
                try
                {
                    _queue.Add(queueItem);
                }
                finally
                {
                    _workingTemplatesLock.ExitWriteLock();
                }
                // The command is sent while the upgradeable lock is still held, so a competing
                // adaptive request waits until this one is enqueued. An isPicked of false selects
                // the low resolution for non-raster pages.
                InitiateHistogram(queueItem, null, LantavoColorManagementColorSpace.Rgb, false);
            }
            finally
            {
                // Released in finally, so the early return for a duplicate area and any exception
                // from InitiateHistogram both free the lock.
                _workingTemplatesLock.ExitUpgradeableReadLock();
            }
        }
        #endregion

        #region Apply Histogram

        /// <inheritdoc cref="ILantavoFilterChainManager"/>
        /// <summary>
        /// Applies the color picker rgb black point.
        /// </summary>
        /// <param name="histogram">The histogram.</param>
        /// <param name="printQualitySetting">The print quality setting.</param>
        public static void ApplyColorPickerRgbBlackPoint(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
        {
            // Only RGB histograms are used. Any other histogram type, a null histogram or a null
            // setting leaves the setting untouched.
            var histRgb = histogram as LantavoHistogramRgb;
            if (histRgb != null && printQualitySetting != null)
            {
                // The picker variant of the black and white point calculation is used, and only
                // its black point is read here.
                var blackWhitePoint = histRgb.CalculateBlackWhitePointsForPicker();
                // Changes go into the object returned by DeepClone, which is assigned to
                // FilterChainRgb only at the end. A throw midway therefore leaves the previously
                // assigned chain in place.
                var rgbFilter = LantavoNewTools.DeepClone(printQualitySetting.FilterChainRgb);
                // Clearing IsAdaptive makes a later ApplyAdaptiveBlackWhitePoint, which writes
                // only points still flagged adaptive, leave this picked value alone.
                rgbFilter.BlackWhitePoint.BlackPoint.IsAdaptive = false;
                // When the black point is marked colorized, all three channels get one averaged
                // value. Otherwise each channel gets its own picked value.
                if (rgbFilter.BlackWhitePoint.BlackPoint.IsColorized)
                {
                    // Integer division truncates: picked channels 10, 20 and 31 sum to 61 and give
                    // 20 for each channel.
                    int r = (blackWhitePoint.BlackPoint.ValueR + blackWhitePoint.BlackPoint.ValueG + blackWhitePoint.BlackPoint.ValueB) / 3;
                    // Convert.ToByte throws OverflowException for values outside 0 to 255. A
                    // stored channel is therefore within byte range, or the method throws before
                    // FilterChainRgb is assigned.
                    rgbFilter.BlackWhitePoint.BlackPoint.Value.Value0 = (short)Convert.ToByte(r);
                    rgbFilter.BlackWhitePoint.BlackPoint.Value.Value1 = (short)Convert.ToByte(r);
                    rgbFilter.BlackWhitePoint.BlackPoint.Value.Value2 = (short)Convert.ToByte(r);
                }
                else
                {
                    // Each channel is stored separately, with the same byte range rule.
                    rgbFilter.BlackWhitePoint.BlackPoint.Value.Value0 = (short)Convert.ToByte(blackWhitePoint.BlackPoint.ValueR);
                    rgbFilter.BlackWhitePoint.BlackPoint.Value.Value1 = (short)Convert.ToByte(blackWhitePoint.BlackPoint.ValueG);
                    rgbFilter.BlackWhitePoint.BlackPoint.Value.Value2 = (short)Convert.ToByte(blackWhitePoint.BlackPoint.ValueB);
                }
                printQualitySetting.FilterChainRgb = rgbFilter;
            }
        }

        /// <inheritdoc cref="ILantavoFilterChainManager"/>
        /// <summary>
        /// Applies the color picker rgb white point.
        /// </summary>
        /// <param name="histogram">The histogram.</param>
        /// <param name="printQualitySetting">The print quality setting.</param>
        public static void ApplyColorPickerRgbWhitePoint(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
        {
            // Mirrors the black point method for the white point: the same type check, clone,
            // cleared adaptive flag and byte range rule.
            var histRgb = histogram as LantavoHistogramRgb;
            if (histRgb != null && printQualitySetting != null)
            {
                var blackWhitePoint = histRgb.CalculateBlackWhitePointsForPicker();
                var rgbFilter = LantavoNewTools.DeepClone(printQualitySetting.FilterChainRgb);
                rgbFilter.BlackWhitePoint.WhitePoint.IsAdaptive = false;
                if (rgbFilter.BlackWhitePoint.WhitePoint.IsColorized)
                {
                    // Example for a colorized white point: picked channels 250, 240 and 245 sum to
                    // 735, giving 245 on every channel.
                    int r = (blackWhitePoint.WhitePoint.ValueR + blackWhitePoint.WhitePoint.ValueG + blackWhitePoint.WhitePoint.ValueB) / 3;
                    rgbFilter.BlackWhitePoint.WhitePoint.Value.Value0 = (short)Convert.ToByte(r);
                    rgbFilter.BlackWhitePoint.WhitePoint.Value.Value1 = (short)Convert.ToByte(r);
                    rgbFilter.BlackWhitePoint.WhitePoint.Value.Value2 = (short)Convert.ToByte(r);
                }
                else
                {
                    rgbFilter.BlackWhitePoint.WhitePoint.Value.Value0 = (short)Convert.ToByte(blackWhitePoint.WhitePoint.ValueR);
                    rgbFilter.BlackWhitePoint.WhitePoint.Value.Value1 = (short)Convert.ToByte(blackWhitePoint.WhitePoint.ValueG);
                    rgbFilter.BlackWhitePoint.WhitePoint.Value.Value2 = (short)Convert.ToByte(blackWhitePoint.WhitePoint.ValueB);
                }
                printQualitySetting.FilterChainRgb = rgbFilter;
            }
        }

        /// <inheritdoc cref="ILantavoFilterChainManager"/>
        /// <summary>
        /// Applies the color picker rgb black point.
        /// </summary>
        /// <param name="histogram">The histogram.</param>
        /// <param name="scanSetting">The scan setting.</param>
        public static void ApplyColorPickerRgbBlackPoint(LantavoHistogram histogram, LantavoScanSetting scanSetting)
        {
            // The scan version writes into FilterChainColor and has no colorized branch. Each
            // channel always takes its own picked value, whatever IsColorized says.
            var histRgb = histogram as LantavoHistogramRgb;
            if (histRgb != null && scanSetting != null)
            {
                var blackWhitePoint = histRgb.CalculateBlackWhitePointsForPicker();
                var rgbFilter = LantavoNewTools.DeepClone(scanSetting.FilterChainColor);
                // Cleared so that an adaptive pass on the scan setting keeps this picked value.
                rgbFilter.BlackWhitePoint.BlackPoint.IsAdaptive = false;
                rgbFilter.BlackWhitePoint.BlackPoint.Value.Value0 = (short)Convert.ToByte(blackWhitePoint.BlackPoint.ValueR);
                rgbFilter.BlackWhitePoint.BlackPoint.Value.Value1 = (short)Convert.ToByte(blackWhitePoint.BlackPoint.ValueG);
                rgbFilter.BlackWhitePoint.BlackPoint.Value.Value2 = (short)Convert.ToByte(blackWhitePoint.BlackPoint.ValueB);
                scanSetting.FilterChainColor = rgbFilter;
            }
        }

        /// <inheritdoc cref="ILantavoFilterChainManager"/>
        /// <summary>
        /// Applies the color picker rgb white point.
        /// </summary>
        /// <param name="histogram">The histogram.</param>
        /// <param name="scanSetting">The scan setting.</param>
        public static void ApplyColorPickerRgbWhitePoint(LantavoHistogram histogram, LantavoScanSetting scanSetting)
        {
            // Same as the scan black point method, applied to the white point of FilterChainColor.
            var histRgb = histogram as LantavoHistogramRgb;
            if (histRgb != null && scanSetting != null)
            {
                var blackWhitePoint = histRgb.CalculateBlackWhitePointsForPicker();
                var rgbFilter = LantavoNewTools.DeepClone(scanSetting.FilterChainColor);
                rgbFilter.BlackWhitePoint.WhitePoint.IsAdaptive = false;
                rgbFilter.BlackWhitePoint.WhitePoint.Value.Value0 = (short)Convert.ToByte(blackWhitePoint.WhitePoint.ValueR);
                rgbFilter.BlackWhitePoint.WhitePoint.Value.Value1 = (short)Convert.ToByte(blackWhitePoint.WhitePoint.ValueG);
                rgbFilter.BlackWhitePoint.WhitePoint.Value.Value2 = (short)Convert.ToByte(blackWhitePoint.WhitePoint.ValueB);
                scanSetting.FilterChainColor = rgbFilter;
            }
        }

        /// <inheritdoc cref="ILantavoFilterChainManager"/>
        /// <summary>
        /// Applies the color picker gray black point.
        /// </summary>
        /// <param name="histogram">The histogram.</param>
        /// <param name="printQualitySetting">The print quality setting.</param>
        public static void ApplyColorPickerGrayBlackPoint(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
        {
            // Gray chains are also fed from an RGB histogram. The picked R, G and B values go into
            // all three channels of the FilterChainGray black point, whereas the adaptive gray
            // path fills only the first channel.
            var histRgb = histogram as LantavoHistogramRgb;
            if (histRgb != null && printQualitySetting != null)
            {
                var blackWhitePoint = histRgb.CalculateBlackWhitePointsForPicker();
                var grayFilter = LantavoNewTools.DeepClone(printQualitySetting.FilterChainGray);
                // Cleared so the adaptive gray pass keeps this picked black point.
                grayFilter.BlackWhitePoint.BlackPoint.IsAdaptive = false;
                grayFilter.BlackWhitePoint.BlackPoint.Value.Value0 = (short)Convert.ToByte(blackWhitePoint.BlackPoint.ValueR);
                grayFilter.BlackWhitePoint.BlackPoint.Value.Value1 = (short)Convert.ToByte(blackWhitePoint.BlackPoint.ValueG);
                grayFilter.BlackWhitePoint.BlackPoint.Value.Value2 = (short)Convert.ToByte(blackWhitePoint.BlackPoint.ValueB);
                printQualitySetting.FilterChainGray = grayFilter;
            }
        }

        /// <inheritdoc cref="ILantavoFilterChainManager"/>
        /// <summary>
        /// Applies the color picker gray white point.
        /// </summary>
        /// <param name="histogram">The histogram.</param>
        /// <param name="printQualitySetting">The print quality setting.</param>
        public static void ApplyColorPickerGrayWhitePoint(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
        {
            // Same as the gray black point method, applied to the white point of FilterChainGray.
            var histRgb = histogram as LantavoHistogramRgb;
            if (histRgb != null && printQualitySetting != null)
            {
                var blackWhitePoint = histRgb.CalculateBlackWhitePointsForPicker();
                var grayFilter = LantavoNewTools.DeepClone(printQualitySetting.FilterChainGray);
                grayFilter.BlackWhitePoint.WhitePoint.IsAdaptive = false;
                grayFilter.BlackWhitePoint.WhitePoint.Value.Value0 = (short)Convert.ToByte(blackWhitePoint.WhitePoint.ValueR);
                grayFilter.BlackWhitePoint.WhitePoint.Value.Value1 = (short)Convert.ToByte(blackWhitePoint.WhitePoint.ValueG);
                grayFilter.BlackWhitePoint.WhitePoint.Value.Value2 = (short)Convert.ToByte(blackWhitePoint.WhitePoint.ValueB);
                printQualitySetting.FilterChainGray = grayFilter;
            }
        }

        /// <inheritdoc cref="ILantavoFilterChainManager"/>
        /// <summary>
        /// Applies the color picker gray black point.
        /// </summary>
        /// <param name="histogram">The histogram.</param>
        /// <param name="scanSetting">The scan setting.</param>
        public static void ApplyColorPickerGrayBlackPoint(LantavoHistogram histogram, LantavoScanSetting scanSetting)
        {
            // Scan counterpart of the gray black point method, working on FilterChainMono.
            var histRgb = histogram as LantavoHistogramRgb;
            if (histRgb != null && scanSetting != null)
            {
                var blackWhitePoint = histRgb.CalculateBlackWhitePointsForPicker();
                var grayFilter = LantavoNewTools.DeepClone(scanSetting.FilterChainMono);
                grayFilter.BlackWhitePoint.BlackPoint.IsAdaptive = false;
                grayFilter.BlackWhitePoint.BlackPoint.Value.Value0 = (short)Convert.ToByte(blackWhitePoint.BlackPoint.ValueR);
                grayFilter.BlackWhitePoint.BlackPoint.Value.Value1 = (short)Convert.ToByte(blackWhitePoint.BlackPoint.ValueG);
                grayFilter.BlackWhitePoint.BlackPoint.Value.Value2 = (short)Convert.ToByte(blackWhitePoint.BlackPoint.ValueB);
                scanSetting.FilterChainMono = grayFilter;
            }
        }

        /// <inheritdoc cref="ILantavoFilterChainManager"/>
        /// <summary>
        /// Applies the color picker gray white point.
        /// </summary>
        /// <param name="histogram">The histogram.</param>
        /// <param name="scanSetting">The scan setting.</param>
        public static void ApplyColorPickerGrayWhitePoint(LantavoHistogram histogram, LantavoScanSetting scanSetting)
        {
            // Scan counterpart of the gray white point method, also working on FilterChainMono.
            var histRgb = histogram as LantavoHistogramRgb;
            if (histRgb != null && scanSetting != null)
            {
                var blackWhitePoint = histRgb.CalculateBlackWhitePointsForPicker();
                var rgbFilter = LantavoNewTools.DeepClone(scanSetting.FilterChainMono);
                rgbFilter.BlackWhitePoint.WhitePoint.IsAdaptive = false;
                rgbFilter.BlackWhitePoint.WhitePoint.Value.Value0 = (short)Convert.ToByte(blackWhitePoint.WhitePoint.ValueR);
                rgbFilter.BlackWhitePoint.WhitePoint.Value.Value1 = (short)Convert.ToByte(blackWhitePoint.WhitePoint.ValueG);
                rgbFilter.BlackWhitePoint.WhitePoint.Value.Value2 = (short)Convert.ToByte(blackWhitePoint.WhitePoint.ValueB);
                scanSetting.FilterChainMono = rgbFilter;
            }
        }

        /// <inheritdoc cref="ILantavoFilterChainManager"/>
        /// <summary>
        /// Applies the adaptive black and white point.
        /// </summary>
        /// <param name="histogram">The histogram.</param>
        /// <param name="printQualitySetting">The print quality setting.</param>
        /// <param name="colorMode">The color mode.</param>
        public static void ApplyAdaptiveBlackWhitePoint(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting, LantavoColorMode colorMode)
        {
            // Only RGB histograms are used. A null histogram, a non-RGB histogram or a null
            // setting changes nothing.
            var histRgb = histogram as LantavoHistogramRgb;
            if (histRgb != null && printQualitySetting != null)
            {
                // Color modes other than BlackWhite and Colored match no case and leave the
                // setting unchanged.
                switch (colorMode)
                {
                    case LantavoColorMode.BlackWhite:
                        var grayFilter = LantavoNewTools.DeepClone(printQualitySetting.FilterChainGray);
                        // Gray uses the non-colorized calculation for both points, independent of
                        // the filter's flags.
                        var grayBlackWhitePoint = histRgb.CalculateBlackWhitePoints(false, false);
                        // Only points still flagged adaptive are overwritten, so a point fixed by
                        // a color picker call keeps its value.
                        if(grayFilter.BlackWhitePoint.BlackPoint.IsAdaptive)
                        {
                            // Gray stores one value, taken from the histogram's R channel, in the
                            // first channel and sets the other two channels to -1.
                            grayFilter.BlackWhitePoint.BlackPoint.Value.Value0 = (short)Convert.ToByte(grayBlackWhitePoint.BlackPoint.ValueR);
                            grayFilter.BlackWhitePoint.BlackPoint.Value.Value1 = -1;
                            grayFilter.BlackWhitePoint.BlackPoint.Value.Value2 = -1;
                        }
                        if(grayFilter.BlackWhitePoint.WhitePoint.IsAdaptive)
                        {
                            grayFilter.BlackWhitePoint.WhitePoint.Value.Value0 = (short)Convert.ToByte(grayBlackWhitePoint.WhitePoint.ValueR);
                            grayFilter.BlackWhitePoint.WhitePoint.Value.Value1 = -1;
                            grayFilter.BlackWhitePoint.WhitePoint.Value.Value2 = -1;
                        }
                        // The DeepClone result is assigned even when neither point was adaptive
                        // and nothing was changed.
                        printQualitySetting.FilterChainGray = grayFilter;
                        break;
                    // For Colored, only the RGB color management space is handled. With Lab or any
                    // other space, the RGB chain stays as it is.
                    case LantavoColorMode.Colored:
                        if (printQualitySetting.ColorManagementColorSpace == LantavoColorManagementColorSpace.Rgb)
                        {
                            var rgbFilter = LantavoNewTools.DeepClone(printQualitySetting.FilterChainRgb);
                            // The filter's colorized flags, one for the black point and one for
                            // the white point, are passed to the calculation. The gray path passes
                            // false for both.
                            var rgbBlackWhitePoint = histRgb.CalculateBlackWhitePoints(rgbFilter.BlackWhitePoint.BlackPoint.IsColorized, rgbFilter.BlackWhitePoint.WhitePoint.IsColorized);
                            // As in the gray path, only adaptive points receive the calculated
                            // channels, and each channel must fit 0 to 255 or Convert.ToByte
                            // throws.
                            if(rgbFilter.BlackWhitePoint.BlackPoint.IsAdaptive)
                            {
                                rgbFilter.BlackWhitePoint.BlackPoint.Value.Value0 = (short)Convert.ToByte(rgbBlackWhitePoint.BlackPoint.ValueR);
                                rgbFilter.BlackWhitePoint.BlackPoint.Value.Value1 = (short)Convert.ToByte(rgbBlackWhitePoint.BlackPoint.ValueG);
                                rgbFilter.BlackWhitePoint.BlackPoint.Value.Value2 = (short)Convert.ToByte(rgbBlackWhitePoint.BlackPoint.ValueB);
                            }
                            if(rgbFilter.BlackWhitePoint.WhitePoint.IsAdaptive)
                            {
                                rgbFilter.BlackWhitePoint.WhitePoint.Value.Value0 = (short)Convert.ToByte(rgbBlackWhitePoint.WhitePoint.ValueR);
                                rgbFilter.BlackWhitePoint.WhitePoint.Value.Value1 = (short)Convert.ToByte(rgbBlackWhitePoint.WhitePoint.ValueG);
                                rgbFilter.BlackWhitePoint.WhitePoint.Value.Value2 = (short)Convert.ToByte(rgbBlackWhitePoint.WhitePoint.ValueB);
                            }
                            printQualitySetting.FilterChainRgb = rgbFilter;
                        }
                        break;
                }
            }
        }

        /// <inheritdoc cref="ILantavoFilterChainManager"/>
        /// <summary>
        /// Applies the adaptive black and white point.
        /// </summary>
        /// <param name="histogram">The histogram.</param>
        /// <param name="scanSetting">The scan setting.</param>
        /// <param name="colorMode">The color mode.</param>
        public static void ApplyAdaptiveBlackWhitePoint(LantavoHistogram histogram, LantavoScanSetting scanSetting, LantavoColorMode colorMode)
        {
            // Same rules as the print quality version, but working on FilterChainMono and
            // FilterChainColor.
            var histRgb = histogram as LantavoHistogramRgb;
            if (histRgb != null && scanSetting != null)
            {
                switch (colorMode)
                {
                    case LantavoColorMode.BlackWhite:
                        var grayFilter = LantavoNewTools.DeepClone(scanSetting.FilterChainMono);
                        var grayBlackWhitePoint = histRgb.CalculateBlackWhitePoints(false, false);
                        if(grayFilter.BlackWhitePoint.BlackPoint.IsAdaptive)
                        {
                            grayFilter.BlackWhitePoint.BlackPoint.Value.Value0 = (short)Convert.ToByte(grayBlackWhitePoint.BlackPoint.ValueR);
                            grayFilter.BlackWhitePoint.BlackPoint.Value.Value1 = -1;
                            grayFilter.BlackWhitePoint.BlackPoint.Value.Value2 = -1;
                        }
                        if(grayFilter.BlackWhitePoint.WhitePoint.IsAdaptive)
                        {
                            grayFilter.BlackWhitePoint.WhitePoint.Value.Value0 = (short)Convert.ToByte(grayBlackWhitePoint.WhitePoint.ValueR);
                            grayFilter.BlackWhitePoint.WhitePoint.Value.Value1 = -1;
                            grayFilter.BlackWhitePoint.WhitePoint.Value.Value2 = -1;
                        }
                        scanSetting.FilterChainMono = grayFilter;
                        break;
                    // Unlike the print quality version, Colored has no color space check here: the
                    // scan color chain is updated whenever one of its points is adaptive.
                    case LantavoColorMode.Colored:
                        {
                            var rgbFilter = LantavoNewTools.DeepClone(scanSetting.FilterChainColor);
                            var rgbBlackWhitePoint = histRgb.CalculateBlackWhitePoints(rgbFilter.BlackWhitePoint.BlackPoint.IsColorized, rgbFilter.BlackWhitePoint.WhitePoint.IsColorized);
                            if(rgbFilter.BlackWhitePoint.BlackPoint.IsAdaptive)
                            {
                                rgbFilter.BlackWhitePoint.BlackPoint.Value.Value0 = (short)Convert.ToByte(rgbBlackWhitePoint.BlackPoint.ValueR);
                                rgbFilter.BlackWhitePoint.BlackPoint.Value.Value1 = (short)Convert.ToByte(rgbBlackWhitePoint.BlackPoint.ValueG);
                                rgbFilter.BlackWhitePoint.BlackPoint.Value.Value2 = (short)Convert.ToByte(rgbBlackWhitePoint.BlackPoint.ValueB);
                            }
                            if(rgbFilter.BlackWhitePoint.WhitePoint.IsAdaptive)
                            {
                                rgbFilter.BlackWhitePoint.WhitePoint.Value.Value0 = (short)Convert.ToByte(rgbBlackWhitePoint.WhitePoint.ValueR);
                                rgbFilter.BlackWhitePoint.WhitePoint.Value.Value1 = (short)Convert.ToByte(rgbBlackWhitePoint.WhitePoint.ValueG);
                                rgbFilter.BlackWhitePoint.WhitePoint.Value.Value2 = (short)Convert.ToByte(rgbBlackWhitePoint.WhitePoint.ValueB);
                            }
                            scanSetting.FilterChainColor = rgbFilter;
                        }
                        break;
                }
            }
        }

        /// <inheritdoc cref="ILantavoFilterChainManager"/>
        /// <summary>
        /// Applies the color picker gray correction.
        /// </summary>
        /// <param name="histogram">The histogram.</param>
        /// <param name="printQualitySetting">The print quality setting.</param>
        public static void ApplyColorPickerGrayCorrection(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
        {
            var histRgb = histogram as LantavoHistogramRgb;
            if (histRgb != null && printQualitySetting != null)
            {
                // The histogram's median color becomes the value of a new grey correction.
                var color = histRgb.CalculateMedianColor();
                var rgbFilter = LantavoNewTools.DeepClone(printQualitySetting.FilterChainRgb);
                // Add to filter chain
                var gamma = new LantavoGreyCorrection();
                // Convert.ToByte bounds each median channel to 0 to 255, throwing otherwise,
                // before the value is widened to short.
                gamma.Value.Value0 = Convert.ToInt16(Convert.ToByte(color.ValueR));
                gamma.Value.Value1 = Convert.ToInt16(Convert.ToByte(color.ValueG));
                gamma.Value.Value2 = Convert.ToInt16(Convert.ToByte(color.ValueB));
                // Each call appends another entry rather than replacing one, so picking twice
                // leaves two grey corrections in the chain.
                rgbFilter.GreyCorrection.GreyCorrections.Add(gamma);
                printQualitySetting.FilterChainRgb = rgbFilter;
            }
        }

        /// <inheritdoc cref="ILantavoFilterChainManager"/>
        /// <summary>
        /// Applies the color picker gray correction.
        /// </summary>
        /// <param name="histogram">The histogram.</param>
        /// <param name="scanSetting">The scan setting.</param>
        public static void ApplyColorPickerGrayCorrection(LantavoHistogram histogram, LantavoScanSetting scanSetting)
        {
            var histRgb = histogram as LantavoHistogramRgb;
            if (histRgb != null && scanSetting != null)
            {
                // Same as the print version, but the correction is appended to a clone of
                // FilterChainColor.
                var color = histRgb.CalculateMedianColor();
                var filter = LantavoNewTools.DeepClone(scanSetting.FilterChainColor);
                // Add to filter chain
                var gamma = new LantavoGreyCorrection();
                gamma.Value.Value0 = Convert.ToInt16(Convert.ToByte(color.ValueR));
                gamma.Value.Value1 = Convert.ToInt16(Convert.ToByte(color.ValueG));
                gamma.Value.Value2 = Convert.ToInt16(Convert.ToByte(color.ValueB));
                filter.GreyCorrection.GreyCorrections.Add(gamma);
                scanSetting.FilterChainColor = filter;
            }
        }

        /// <inheritdoc cref="ILantavoFilterChainManager"/>
        /// <summary>
        /// Applies the color picker lab color exchange.
        /// </summary>
        /// <param name="histogram">The histogram.</param>
        /// <param name="printQualitySetting">The print quality setting.</param>
        public static void ApplyColorPickerLabColorExchange(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
        {
            // Requires a Lab histogram. An RGB histogram, a null histogram or a null setting
            // leaves the setting unchanged.
            var histLab = histogram as LantavoHistogramLab;
            if (histLab != null && printQualitySetting != null)
            {
                var medianColor = histLab.CalculateMedianColor();
                var radius = histLab.CalculateRadius(); 
                var newLabFilter = LantavoNewTools.DeepClone(printQualitySetting.FilterChainLab);
                // Add to filter chain
                var colorExchange = new LantavoColorExchange();
                // Only L goes through Convert.ToByte, so L must lie within 0 to 255 or the method
                // throws. A and B are stored as returned.
                colorExchange.SourceColor.ValueL = Convert.ToByte(medianColor.ValueL);
                colorExchange.SourceColor.ValueA = medianColor.ValueA;
                colorExchange.SourceColor.ValueB = medianColor.ValueB;
                // As added, the exchange's target color equals its source color.
                colorExchange.TargetColor.CopyContent(colorExchange.SourceColor);
                // The radius is rounded and capped at 100: 42.6 gives 43, and 137.2 gives 100.
                // Math.Round rounds halves to even, so 42.5 gives 42.
                colorExchange.ExchangeRadius = Convert.ToInt16(Math.Min(100, Math.Round(radius)));
                // Appended, so each Lab pick adds one more exchange entry to the clone before it
                // replaces FilterChainLab.
                newLabFilter.ColorExchange.ColorExchanges.Add(colorExchange);
                printQualitySetting.FilterChainLab = newLabFilter;
            }
        }

        

        #endregion

        #region Dispose

        /// <summary>
        /// The flag makes repeated calls do nothing. With disposing false, only the flag is set.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_workingTemplatesLock != null)
                    {
                        try
                        {
                            // After this, any Enqueue call throws ObjectDisposedException when it
                            // takes the lock. A finished or error event that arrives before the
                            // unsubscribe below has its lock exception traced by that handler's
                            // catch.
                            _workingTemplatesLock.Dispose();
                        }
                        catch (Exception ex)
                        {
                            // A failure here is traced, so the unsubscribing below still runs.
                            LantavoTracer.TraceException(ex);
                        }
                    }
                    if (_commandManager != null)
                    {
                        // Unsubscribing stops the command manager from calling into this disposed
                        // instance and from keeping it reachable through its event delegates.
                        _commandManager.ExecutingCommandFinished -= CommandManagerFinished;
                        _commandManager.ExecutingCommandError -= CommandManagerError;
                    }
                }
                // Set even when disposing is false, so a later Dispose(true) skips the cleanup.
                _disposed = true;
            }
        }

        /// <inheritdoc cref="IDisposable"/>
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
