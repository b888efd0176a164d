/*
 * Turns connection state, file download events and the current job item's preparation progress
 * into localized status strings for binding. Property changes from the connection controller are
 * raised again on the dispatcher. Download start and end events keep a locked list of upload ids,
 * and its count drives the download text. PreparationCount changes on the registered job item
 * drive the upload text, and a culture change rebuilds every text. The constructor subscribes to
 * the controllers and to a static localization event, so Cleanup must run to detach them, because
 * the static event otherwise keeps this instance reachable.
 */
using De.Lantavo.Client.Common.Controllers;

using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace De.Lantavo.Client.XamlTools.ViewModels;

public abstract class LantavoServerStatusViewModelBase : LantavoJobAwareViewModelBase
{
    #region Constructors

    protected LantavoServerStatusViewModelBase(ILantavoConnectionController connectionController, ILantavoJobItemsController jobItemsController, ILantavoFileTransferController fileTransferController)
        : base(jobItemsController)
    {
        // Both arguments are checked before any handler is attached, so a null argument leaves no
        // subscription behind.
        _connectionController = connectionController ?? throw new ArgumentNullException(nameof(connectionController));
        _connectionController.PropertyChanged += ConnectionController_PropertyChanged;

        _fileTransferController = fileTransferController ?? throw new ArgumentNullException(nameof(fileTransferController));

        _fileTransferController.FileDownloadReceiverEvents.FileTransferInitiated += FileDownloadReceiverEvents_FileTransferInitiated;
        _fileTransferController.FileDownloadReceiverEvents.FileTransferEnded += FileDownloadReceiverEvents_FileTransferEnded;

        // This is a static event, so the delegate keeps this instance alive until Cleanup removes
        // it.
        LantavoLocalization.StaticPropertyChanged += Localization_StaticPropertyChanged;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Rebuilds both transfer texts in the new culture and raises ServerStatusText, whose getter
    /// localizes on every read. Unlike the connection handler, this runs on the thread that raised
    /// the event and does not go through the dispatcher.
    /// </summary>
    private void Localization_StaticPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        try
        {
            UpdateFileUploadStatusText();
            UpdateFileDownloadStatusText();
            OnPropertyChanged(ServerStatusTextPropertyName);
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    private void ConnectionController_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        try
        {
            // Only these two property names are forwarded, and all other controller changes are
            // ignored.
            switch (e.PropertyName)
            {
                case nameof(ILantavoConnectionController.ServerStatusTextTuple):
                    // The notification is queued on the dispatcher and not awaited, and WaitNot
                    // gets a label naming this handler and property.
                    LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                    {
                        OnPropertyChanged(ServerStatusTextPropertyName);
                    }).WaitNot($"{nameof(LantavoServerStatusViewModelBase)}.{nameof(ConnectionController_PropertyChanged)}({nameof(ServerStatusText)})");
                    break;

                // nameof(IsLoggedOn) yields the same string as the controller's property of that
                // name, so it matches the controller's event.
                case nameof(IsLoggedOn):
                    LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                    {
                        OnPropertyChanged(IsLoggedOnPropertyName);
                    }).WaitNot($"{nameof(LantavoServerStatusViewModelBase)}.{nameof(ConnectionController_PropertyChanged)}({nameof(IsLoggedOn)})");
                    break;
            }
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    private void FileDownloadReceiverEvents_FileTransferEnded(object? sender, LantavoFileTransferEndedEventArgs e)
    {
        try
        {
            // The list is shared with UpdateFileDownloadStatusText, which runs on the dispatcher.
            // List.Remove drops only the first matching id and does nothing for an id that is not
            // present.
            lock (_pendingDownloadsLock)
            {
                _ = _pendingDownloads.Remove(e.UploadId);
            }

            LantavoDispatcherHelper.RunNormalPriorityAsync(UpdateFileDownloadStatusText).WaitNot($"{nameof(FileDownloadReceiverEvents_FileTransferEnded)}()");
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    private void FileDownloadReceiverEvents_FileTransferInitiated(object? sender, LantavoFileTransferInitiatedEventArgs e)
    {
        try
        {
            lock (_pendingDownloadsLock)
            {
                // Duplicates are not filtered, so an id initiated twice counts twice and needs two
                // end events to clear.
                _pendingDownloads.Add(e.UploadId);
            }

            LantavoDispatcherHelper.RunNormalPriorityAsync(UpdateFileDownloadStatusText).WaitNot($"{nameof(FileDownloadReceiverEvents_FileTransferInitiated)}()");
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    private void JobItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        try
        {
            // Only PreparationCount matters here, and the text is rebuilt on the thread that
            // raised the job item's event.
            if (e.PropertyName == nameof(LantavoJobItem.PreparationCount))
            {
                UpdateFileUploadStatusText();
            }
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    /// <summary>
    /// PreparationCount is read as (prepared, total). For example, (3, 10) gives the processing
    /// text with 3 and 10, (10, 10) gives the finished text with 10, and (0, 0) or no job item
    /// gives an empty string.
    /// </summary>
    private void UpdateFileUploadStatusText()
    {
        int preparedCount = 0;
        int totalCount = 0;
        if (CurrentJobItem != null && CurrentJobItem.PreparationCount != null)
        {
            preparedCount = CurrentJobItem.PreparationCount.Item1;
            totalCount = CurrentJobItem.PreparationCount.Item2;
        }

        string fileUploadStatusText = string.Empty;

        if (preparedCount != totalCount)
        {
            fileUploadStatusText = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey("FileUpload_Processing_Format", preparedCount, totalCount);
        }
        else if (totalCount > 0)
        {
            fileUploadStatusText = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey("FileUpload_Finished_Format", totalCount);
        }

        FileUploadStatusText = fileUploadStatusText;
    }

    private void UpdateFileDownloadStatusText()
    {
        // The count is read and the text is set under the same lock, so the text matches the list
        // even while transfer events arrive. For example, two pending ids format the processing
        // text with 2.
        lock (_pendingDownloadsLock)
        {
            if (_pendingDownloads.Count != 0)
            {
                FileDownloadStatusText = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey("FileDownload_Processing_Format", _pendingDownloads.Count);
            }
            else
            {
                FileDownloadStatusText = string.Empty;
            }
        }
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Swapping the job item rebuilds the upload text from the new item's counts, or clears it when
    /// there is no item.
    /// </summary>
    protected override void HandleJobItemChanged()
    {
        base.HandleJobItemChanged();

        UpdateFileUploadStatusText();
    }

    protected override void UnregisterJobItem(LantavoJobItem? jobItem)
    {
        // The base registration runs first, then this class detaches its own PreparationCount
        // handler from the outgoing item.
        base.UnregisterJobItem(jobItem);

        if (jobItem != null)
        {
            jobItem.PropertyChanged -= JobItem_PropertyChanged;
        }
    }

    protected override void RegisterJobItem(LantavoJobItem? jobItem)
    {
        base.RegisterJobItem(jobItem);

        if (jobItem != null)
        {
            // Pairs with UnregisterJobItem, so each registered item has exactly one
            // JobItem_PropertyChanged subscription.
            jobItem.PropertyChanged += JobItem_PropertyChanged;
        }
    }

    public override void Cleanup()
    {
        // Detaches every handler the constructor attached, including the static localization one,
        // before the base cleanup runs.
        _connectionController.PropertyChanged -= ConnectionController_PropertyChanged;

        _fileTransferController.FileDownloadReceiverEvents.FileTransferInitiated -= FileDownloadReceiverEvents_FileTransferInitiated;
        _fileTransferController.FileDownloadReceiverEvents.FileTransferEnded -= FileDownloadReceiverEvents_FileTransferEnded;

        LantavoLocalization.StaticPropertyChanged -= Localization_StaticPropertyChanged;

        base.Cleanup();
    }

    #endregion

    #region Properties and Fields

    // Source objects
    private readonly ILantavoConnectionController _connectionController;
    private readonly ILantavoFileTransferController _fileTransferController;

    // Setup
    public static readonly string ServerStatusTextPropertyName = nameof(ServerStatusText);
    /// <summary>
    /// Has no backing field: the controller's key and argument tuple are localized on each read,
    /// and a null tuple gives an empty string. Change notifications come from the connection and
    /// localization handlers.
    /// </summary>
    public string ServerStatusText
    {
        get
        {
            Tuple<string, object[]?>? serverStatusTextTuple = _connectionController.ServerStatusTextTuple;

            if (serverStatusTextTuple != null)
            {
                return LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey(serverStatusTextTuple.Item1, serverStatusTextTuple.Item2);
            }

            return string.Empty;
        }
    }

    // File uploads and downloads
    public const string FileUploadStatusTextPropertyName = nameof(FileUploadStatusText);
    private string _fileUploadStatusText;
    public string FileUploadStatusText
    {
        get => _fileUploadStatusText;
        set
        {
            // Ordinal string comparison, so assigning the same text raises no notification.
            if (_fileUploadStatusText != value)
            {
                _fileUploadStatusText = value;
                OnPropertyChanged(FileUploadStatusTextPropertyName);
            }
        }
    }
    public const string FileDownloadStatusTextPropertyName = nameof(FileDownloadStatusText);
    private string _fileDownloadStatusText;
    private readonly object _pendingDownloadsLock = new();
    /// <summary>
    /// Ids of downloads that were initiated and have not yet ended. Access to it is guarded by
    /// _pendingDownloadsLock.
    /// </summary>
    private readonly List<Guid> _pendingDownloads = [];
    public string FileDownloadStatusText
    {
        get => _fileDownloadStatusText;
        set
        {
            if (_fileDownloadStatusText != value)
            {
                _fileDownloadStatusText = value;
                OnPropertyChanged(FileDownloadStatusTextPropertyName);
            }
        }
    }

    // Logged on
    public const string IsLoggedOnPropertyName = nameof(IsLoggedOn);
    /// <summary>
    /// Read live from the controller, and the change is announced by
    /// ConnectionController_PropertyChanged.
    /// </summary>
    public bool IsLoggedOn => _connectionController.IsLoggedOn;

    #endregion
}
