using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// The local graphics engine: a pool of engine processes started from
    /// LantavoGraphicsEngineFactoryFactory.GraphicsEngineFolder and fed through a graphics core
    /// command manager set up from the client setting. Each call becomes one engine command tagged
    /// with its custom or interaction id; the command manager's events hand the results to the
    /// callbacks and to the three file detail events.
    /// </summary>
    public sealed class LantavoGraphicsEngineProvider : ILantavoGraphicsEngineProvider
    {
        /// <summary>
        /// The version record that comes with the engine, beside it in the engine folder.
        /// </summary>
        private const string _versionFileName = "LantavoGraphicsEngineClient.version";

        /// <summary>
        /// The long side in pixels of each standard preview size.
        /// </summary>
        private static readonly Dictionary<LantavoStandardPreviewSize, int> _standardPreviewLongSides = new Dictionary<LantavoStandardPreviewSize, int>
        {
            { LantavoStandardPreviewSize.Small, 64 },
            { LantavoStandardPreviewSize.Middle, 256 },
            { LantavoStandardPreviewSize.Large, 1024 },
        };

        /// <summary>
        /// The files the local engine takes: PostScript and raster images. Every other file (PDF
        /// among them) is detected and rendered by the server.
        /// </summary>
        private static readonly LantavoFileType[] _clientFileTypes = { LantavoFileType.Ps, LantavoFileType.Raster, LantavoFileType.Bitmap };
        private static readonly string[] _clientFileExtensions = { ".ps", ".eps", ".bmp", ".ppm", ".pgm" };

        private readonly ILantavoGraphicsEngineClientSetting _setting;
        /// <summary>
        /// The commands on their way through the engine with the callback that gets their outcome
        /// (null for file detail commands, which report through the events).
        /// </summary>
        private readonly ConcurrentDictionary<LantavoGffCommandParameter, Action<bool>> _pendingCommands = new ConcurrentDictionary<LantavoGffCommandParameter, Action<bool>>();
        private readonly ConcurrentDictionary<Guid, bool> _canceledIds = new ConcurrentDictionary<Guid, bool>();
        private LantavoGraphicsCoreCommandManager _commandManager;

        public LantavoGraphicsEngineProvider(ILantavoGraphicsEngineClientSetting setting)
        {
            _setting = setting ?? throw new ArgumentNullException(nameof(setting));
        }

        public event EventHandler<LantavoGraphicsEngineProviderFileDetailEventArgs> FileDetailsInitialized;

        public event EventHandler<LantavoGraphicsEngineProviderFileDetailEventArgs> FileDetailsDone;

        public event EventHandler<LantavoGraphicsEngineProviderPageDetailEventArgs> PageDetailAvailable;

        public bool Initialized { get; private set; }

        /// <summary>
        /// The command manager of the started engine (null until Initialize); the client's filter
        /// chain manager computes the colour picker's histograms on it.
        /// </summary>
        public ILantavoGraphicsCoreCommandManager CommandManager => _commandManager;

        /// <summary>
        /// The version the installed engine came with; null when the engine folder holds no
        /// version record.
        /// </summary>
        public string GraphicsEngineVersion
        {
            get
            {
                var versionFilePath = VersionFilePath();
                return File.Exists(versionFilePath) ? File.ReadAllText(versionFilePath).Trim() : null;
            }
        }

        /// <summary>
        /// Starts the engine pool with the graphics engine options of the client setting. Throws
        /// InvalidOperationException when the engine folder holds no engine.
        /// </summary>
        public void Initialize()
        {
            // Every provider gets its own pipe prefix, so the engines of a replaced provider
            // never share pipe names with the new ones.
            var commandManager = new LantavoGraphicsCoreCommandManager("LantavoClient" + Guid.NewGuid().ToString("N"));
            commandManager.ExecutingCommandFinished += CommandManager_ExecutingCommandFinished;
            commandManager.ExecutingCommandError += CommandManager_ExecutingCommandError;
            commandManager.ExecutingCommandCanceled += CommandManager_ExecutingCommandCanceled;
            try
            {
                commandManager.Initialize(_setting.NumberOfGffThreads, _setting.GffKillIdleGraphicsEngines, _setting.GraphicsEngineDataPath, _setting.GraphicsEngineDebugPath,
                    _setting.GffVerboseMode, _setting.MaximumTextRenderSize, _setting.UseCheckGamutEx);
            }
            catch
            {
                commandManager.Dispose();
                throw;
            }
            _commandManager = commandManager;
            Initialized = true;
        }

        public void CreatePreview(Guid customId, LantavoFileDetail fileDetail, int pageIndex, string previewPath, LantavoStandardPreviewSize standardPreviewSize, Action<bool> previewCallback)
        {
            if (fileDetail == null)
            {
                throw new ArgumentNullException(nameof(fileDetail));
            }
            var pageSize = PageSize(fileDetail, pageIndex);
            // The page is fitted into the long side of the standard size.
            var scale = _standardPreviewLongSides[standardPreviewSize] / Math.Max(pageSize.Width, pageSize.Height);
            var previewWidth = Math.Max(1, (long)Math.Round(pageSize.Width * scale));
            var previewHeight = Math.Max(1, (long)Math.Round(pageSize.Height * scale));
            var parameter = new LantavoGffCommandParameterPreview(LantavoGffCommandPriority.High, LocalFilePath(fileDetail), fileDetail.FileType, fileDetail.ImageDataFormat, pageIndex,
                new LantavoMillimeterRectangle(0, 0, pageSize.Width, pageSize.Height), customId, previewWidth, previewHeight, previewPath,
                new LantavoResolution(previewWidth * 25.4 / pageSize.Width), CommandProgress);
            AddCommand(parameter, previewCallback);
        }

        /// <summary>
        /// The tiles are pixel rectangles of the preview in its target size at their scaling; the
        /// filter container gives the rendered area (the whole page when it names none) and the
        /// settings.
        /// </summary>
        public void CreateTilePreview(Guid customId, LantavoFileDetail fileDetail, int pageIndex, IEnumerable<LantavoGffPreviewTile> tiles, LantavoPixelSizeWithScaling previewSizeWithAoiAndScaling, LantavoTilePreviewFilterContainer filterContainer, Action<bool> previewCallback)
        {
            if (fileDetail == null)
            {
                throw new ArgumentNullException(nameof(fileDetail));
            }
            if (previewSizeWithAoiAndScaling == null)
            {
                throw new ArgumentNullException(nameof(previewSizeWithAoiAndScaling));
            }
            if (filterContainer == null)
            {
                throw new ArgumentNullException(nameof(filterContainer));
            }
            var pageSize = PageSize(fileDetail, pageIndex);
            var rectangle = filterContainer.Rectangle ?? new LantavoMillimeterRectangle(0, 0, pageSize.Width, pageSize.Height);
            var previewSize = previewSizeWithAoiAndScaling.TargetSize;
            var resolution = new LantavoResolution(previewSize.Width * 25.4 / rectangle.Size.Width);
            var parameter = new LantavoGffCommandParameterPreviewTiles(LantavoGffCommandPriority.Interactive, LocalFilePath(fileDetail), fileDetail.FileType, LantavoColorManagementColorSpace.Rgb,
                fileDetail.ImageDataFormat, pageIndex, rectangle, customId, previewSize.Width, previewSize.Height, tiles, resolution, CommandProgress, resolution,
                filterContainer.HpglSetting, filterContainer.PsSetting, null, filterContainer.StampSetting, null, filterContainer.ColorMode, null, null,
                filterContainer.ScanQualitySetting, filterContainer.PrintQualitySetting, previewSizeWithAoiAndScaling.OriginalSizeToTargetSizeRatio, filterContainer.ScalingFactor);
            AddCommand(parameter, previewCallback);
        }

        public void CancelPreviewCreation(IEnumerable<Guid> customIds)
        {
            Cancel(customIds);
        }

        /// <summary>
        /// The file is the local file the file info names; the engine's results are raised as
        /// FileDetailsInitialized, PageDetailAvailable for each page and FileDetailsDone.
        /// </summary>
        public void CalculateFileDetails(Guid interactionId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic, bool isExtended, bool detectColor)
        {
            if (fileInfoBasic == null)
            {
                throw new ArgumentNullException(nameof(fileInfoBasic));
            }
            var parameter = new LantavoGffCommandParameterSizeDetect(LantavoGffCommandPriority.Medium, fileInfoBasic.FullPath, isExtended, detectColor, interactionId,
                (s, e) => RaiseUnlessCanceled(interactionId, () => FileDetailsInitialized?.Invoke(this, new LantavoGraphicsEngineProviderFileDetailEventArgs(e.FileDetail, interactionId, customId))),
                (s, e) => RaiseUnlessCanceled(interactionId, () => FileDetailsDone?.Invoke(this, new LantavoGraphicsEngineProviderFileDetailEventArgs(e.FileDetail, interactionId, customId))),
                (s, e) => RaiseUnlessCanceled(interactionId, () => PageDetailAvailable?.Invoke(this, new LantavoGraphicsEngineProviderPageDetailEventArgs(e.PageDetail, e.IndexWithinPageDetails, interactionId, customId))))
            {
                // On the client the file the engine reads is the original file.
                OriginalFileName = fileInfoBasic.FullPath
            };
            AddCommand(parameter, null);
        }

        public void CancelFileDetailCalculation(IEnumerable<Guid> interactionIds)
        {
            Cancel(interactionIds);
        }

        /// <summary>
        /// Stops the engine and deletes its folder; false when there is no folder of its own to
        /// delete.
        /// </summary>
        public bool EraseGraphicsEngine()
        {
            StopGraphicsEngine();
            var graphicsEngineFolder = LantavoGraphicsEngineFactoryFactory.GraphicsEngineFolder;
            if (string.IsNullOrEmpty(graphicsEngineFolder) || !Path.IsPathRooted(graphicsEngineFolder) || !Directory.Exists(graphicsEngineFolder))
            {
                return false;
            }
            Directory.Delete(graphicsEngineFolder, true);
            return true;
        }

        /// <summary>
        /// Deletes the version record, so the next comparison with the server asks for the engine
        /// again.
        /// </summary>
        public void EraseGraphicsEngineVersion()
        {
            File.Delete(VersionFilePath());
        }

        public void StopGraphicsEngine()
        {
            var commandManager = _commandManager;
            _commandManager = null;
            Initialized = false;
            if (commandManager != null)
            {
                commandManager.StopEngine();
                commandManager.Dispose();
            }
        }

        public bool CanDoDetectionInClient(ILantavoFileInfoBasic fileInfo)
        {
            return Initialized && fileInfo != null && !string.IsNullOrEmpty(fileInfo.FullPath)
                && _clientFileExtensions.Contains(Path.GetExtension(fileInfo.FullPath).ToLowerInvariant()) && File.Exists(fileInfo.FullPath);
        }

        public bool CanDoDetectionInClient(LantavoFileDetail fileDetail)
        {
            return Initialized && fileDetail != null && _clientFileTypes.Contains(fileDetail.FileType) && LocalFilePath(fileDetail) != null;
        }

        public bool CanDoPreviewInClient(LantavoFileDetail fileDetail)
        {
            return CanDoDetectionInClient(fileDetail);
        }

        /// <summary>
        /// The file on this machine: the downloaded copy when there is one, else the original
        /// file the local engine detected; null when neither is here.
        /// </summary>
        private static string LocalFilePath(LantavoFileDetail fileDetail)
        {
            return new[] { fileDetail.DownloadFilePath, fileDetail.OriginalFileName }.FirstOrDefault(x => !string.IsNullOrEmpty(x) && File.Exists(x));
        }

        private static LantavoMillimeterSize PageSize(LantavoFileDetail fileDetail, int pageIndex)
        {
            LantavoPageDetail pageDetail;
            lock (fileDetail.PageDetails)
            {
                pageDetail = fileDetail.PageDetails.FirstOrDefault(x => x.PageIndex == pageIndex);
            }
            return pageDetail?.Size ?? throw new ArgumentOutOfRangeException(nameof(pageIndex), pageIndex, "The file detail has no such page.");
        }

        private static string VersionFilePath()
        {
            return Path.Combine(LantavoGraphicsEngineFactoryFactory.GraphicsEngineFolder ?? string.Empty, _versionFileName);
        }

        private void AddCommand(LantavoGffCommandParameter parameter, Action<bool> callback)
        {
            var commandManager = _commandManager ?? throw new InvalidOperationException("The graphics engine is not initialized.");
            _pendingCommands[parameter] = callback;
            try
            {
                commandManager.AddCommandFromParameter(parameter);
            }
            catch
            {
                _pendingCommands.TryRemove(parameter, out _);
                throw;
            }
        }

        /// <summary>
        /// Running commands of the ids are interrupted at their next progress report and report
        /// failure; queued ones are taken out of the queue.
        /// </summary>
        private void Cancel(IEnumerable<Guid> ids)
        {
            var idList = (ids ?? Enumerable.Empty<Guid>()).ToList();
            foreach (var id in idList.Where(id => _pendingCommands.Keys.Any(x => Equals(x.Tag, id))))
            {
                _canceledIds[id] = true;
            }
            _commandManager?.ClearAllCommands(x => x.CommandParameter.Tag is Guid id && idList.Contains(id));
        }

        private void RaiseUnlessCanceled(Guid id, Action raise)
        {
            if (!_canceledIds.ContainsKey(id))
            {
                raise();
            }
        }

        private void CommandProgress(object sender, LantavoExecutingCommandProgressEventArgs e)
        {
            e.DoInterrupt = e.CommandParameter.Tag is Guid id && _canceledIds.ContainsKey(id);
        }

        private void CommandManager_ExecutingCommandFinished(object sender, LantavoExecutingCommandEventArgs e)
        {
            EndCommand(e.CommandParameter, true);
        }

        private void CommandManager_ExecutingCommandError(object sender, LantavoExecutingCommandEventArgs e)
        {
            LantavoTracer.TraceWarning("The graphics engine command {0} failed: {1}", e.CommandParameter, e.Result);
            // A file the engine cannot read ends with no pages, as a file the server cannot read.
            (e.CommandParameter as LantavoGffCommandParameterSizeDetect)?.SizeDetectFinishedEventHandler(this, new LantavoFileDetailDetectEventArgs(new LantavoFileDetail { OriginalFileName = e.CommandParameter.OriginalFileName }, e.CommandParameter.Tag, null));
            EndCommand(e.CommandParameter, false);
        }

        /// <summary>
        /// Raised while the command manager holds its queue lock, so the callback runs on another
        /// thread and may queue new commands.
        /// </summary>
        private void CommandManager_ExecutingCommandCanceled(object sender, LantavoExecutingCommandEventArgs e)
        {
            Task.Run(() => EndCommand(e.CommandParameter, false));
        }

        private void EndCommand(LantavoGffCommandParameter parameter, bool success)
        {
            try
            {
                if (_pendingCommands.TryRemove(parameter, out var callback))
                {
                    var id = parameter.Tag;
                    var canceled = id is Guid guid && _canceledIds.ContainsKey(guid);
                    if (canceled && !_pendingCommands.Keys.Any(x => Equals(x.Tag, id)))
                    {
                        _canceledIds.TryRemove((Guid)id, out _);
                    }
                    callback?.Invoke(success && !canceled);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
    }
}
