using System;
using CommunityToolkit.Mvvm.Messaging.Messages;
using De.Lantavo.Client.Common;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    // Messages the view models exchange through the messenger.

    /// <summary>A job changed in a category (and range); view models of that job update themselves.</summary>
    public class LantavoUpdateViewModelJobMessageObject
    {
        public Guid JobId { get; }
        public LantavoJobChangeCategory UpdateCategory { get; }
        public LantavoJobChangeRange UpdateRange { get; }

        public LantavoUpdateViewModelJobMessageObject(Guid jobId, LantavoJobChangeCategory updateCategory)
            : this(jobId, updateCategory, default(LantavoJobChangeRange))
        {
        }

        public LantavoUpdateViewModelJobMessageObject(Guid jobId, LantavoJobChangeCategory updateCategory, LantavoJobChangeRange updateRange)
        {
            JobId = jobId;
            UpdateCategory = updateCategory;
            UpdateRange = updateRange;
        }
    }

    /// <summary>What a string is asked from the user for.</summary>
    public enum LantavoAskUserForStringRequestType
    {
        JobName,
        TemplateName,
        PrintingPin,
        AccountingField,
    }

    /// <summary>
    /// Asks the user for a string (sent as request) and carries the answer back (sent again with
    /// IsRequest false, IsValid and the RequestedString). Tag is the sender's context.
    /// </summary>
    public class LantavoAskUserForStringMessageObject
    {
        public LantavoAskUserForStringRequestType RequestType { get; }
        public object Tag { get; }
        public string RequestedString { get; set; }
        public bool IsRequest { get; set; } = true;
        public bool IsValid { get; set; }
        public bool IsHandled { get; set; }

        public LantavoAskUserForStringMessageObject(LantavoAskUserForStringRequestType requestType, object tag)
            : this(requestType, tag, null)
        {
        }

        public LantavoAskUserForStringMessageObject(LantavoAskUserForStringRequestType requestType, object tag, string requestedString)
        {
            RequestType = requestType;
            Tag = tag;
            RequestedString = requestedString;
        }
    }

    /// <summary>The job the active job view model works on.</summary>
    public class LantavoActiveJobKeyMessageObject
    {
        public Guid JobKey { get; }

        public LantavoActiveJobKeyMessageObject(Guid jobKey)
        {
            JobKey = jobKey;
        }
    }

    /// <summary>Asks the active job view model to send its <see cref="LantavoActiveJobKeyMessageObject"/>.</summary>
    public class LantavoQueryActiveJobKeyMessageObject
    {
    }

    /// <summary>A job of a type was opened (e.g. reopened from a queue).</summary>
    public class LantavoJobOpenedMessageObject
    {
        public Guid JobKey { get; }
        public LantavoJobTypes JobType { get; }

        public LantavoJobOpenedMessageObject(Guid jobKey, LantavoJobTypes jobType)
        {
            JobKey = jobKey;
            JobType = jobType;
        }
    }

    /// <summary>Asks whether a job of a type may be opened now; a recipient that objects clears AllowJobOpen.</summary>
    public class LantavoQueryJobOpenedMessageObject
    {
        public LantavoJobTypes JobType { get; }
        public bool AllowJobOpen { get; set; } = true;

        public LantavoQueryJobOpenedMessageObject(LantavoJobTypes jobType)
        {
            JobType = jobType;
        }
    }

    /// <summary>State of an authentication of an accounting item.</summary>
    public enum LantavoAuthenticationState
    {
        Request,
        Success,
        Failure,
    }

    /// <summary>Asks for (Request) or tells the result of (Success, Failure) the authentication of an accounting item of a field.</summary>
    public class LantavoAuthenticationMessageObject
    {
        public LantavoAccountingItem AccountingItem { get; }
        public LantavoAuthenticationState State { get; }
        public LantavoAccountingFieldContainer Container { get; }

        public LantavoAuthenticationMessageObject(LantavoAccountingItem accountingItem, LantavoAuthenticationState state, LantavoAccountingFieldContainer container)
        {
            AccountingItem = accountingItem;
            State = state;
            Container = container;
        }
    }

    /// <summary>Asks the open windows whether they have unsaved changes; a recipient that has sets HasDirtyIssues.</summary>
    public class LantavoCheckDirtyIssuesMessageObject
    {
        public bool HasDirtyIssues { get; set; }
    }

    /// <summary>Whether a connection setting is to be added or edited.</summary>
    public enum LantavoConnectionSettingMessageMode
    {
        Add,
        Edit,
    }

    /// <summary>Asks to add a connection setting or to edit the one given.</summary>
    public class LantavoConnectionSettingMessageObject
    {
        public LantavoConnectionSettingMessageMode Mode { get; }
        public ILantavoClientConnectionSettingReadOnly ConnectionSetting { get; }

        public LantavoConnectionSettingMessageObject(LantavoConnectionSettingMessageMode mode, ILantavoClientConnectionSettingReadOnly connectionSetting)
        {
            Mode = mode;
            ConnectionSetting = connectionSetting;
        }
    }

    /// <summary>Shows or hides the content pane of a name.</summary>
    public class LantavoContentPaneVisibilityMessageObject
    {
        public string PaneName { get; }
        public bool Visibility { get; }

        public LantavoContentPaneVisibilityMessageObject(string paneName, bool visibility)
        {
            PaneName = paneName;
            Visibility = visibility;
        }
    }

    /// <summary>The application was activated.</summary>
    public class LantavoApplicationActivatedMessageObject
    {
    }

    /// <summary>The application was deactivated.</summary>
    public class LantavoApplicationDeactivatedMessageObject
    {
    }

    /// <summary>Whether the server connection control is enabled.</summary>
    public class IsServerConnectionControlEnabledMessage : ValueChangedMessage<bool>
    {
        public IsServerConnectionControlEnabledMessage(bool value) : base(value)
        {
        }
    }

    /// <summary>Shows or hides the enhanced preview of a specifier.</summary>
    public class LantavoEnhancedPreviewVisibilityMessageObject
    {
        public string Specifier { get; }
        public bool IsVisible { get; }

        public LantavoEnhancedPreviewVisibilityMessageObject(string specifier, bool isVisible)
        {
            Specifier = specifier;
            IsVisible = isVisible;
        }
    }
}
