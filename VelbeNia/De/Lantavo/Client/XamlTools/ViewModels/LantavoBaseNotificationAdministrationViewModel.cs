/*
 * Backs an editor for notification presets. It mirrors one LantavoNotificationEntry's subject,
 * text, recipients and trigger flags into bindable properties, and writes them back when the base
 * preset view model calls the copy methods. It also offers the placeholders that apply to the
 * notification types this instance was built for. Placeholders are rebuilt from the setting
 * controller's list at construction and after each change to that list, until Cleanup removes the
 * subscription. Clicking a placeholder inserts its variable text into whichever of subject or text
 * last had focus, at that field's stored selection.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;


using CommunityToolkit.Mvvm.Input;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// A subclass supplies the controller and the notification types, and those types decide both
    /// the predicate handed to the base and which placeholders appear. The predicate is true for an
    /// entry whose Notifications share no bit with the types: for example, types 0b011 and an entry
    /// with 0b100 give 0, so it is true.
    /// </summary>
    public abstract class LantavoBaseNotificationAdministrationViewModel : LantavoGenericPresetAdministrationViewModel<LantavoNotificationEntry>
    {
        #region Fields

        /// <summary>
        /// Source of the placeholder list and of test sends. It must not be null, and its
        /// NotificationPlaceholders event stays subscribed until Cleanup.
        /// </summary>
        readonly ILantavoSettingController _settingController;
        /// <summary>
        /// A placeholder is offered only if its NotificationEvents share at least one bit with
        /// these flags.
        /// </summary>
        readonly LantavoNotificationTypes _notificationTypes;

        #region Message

        public const string MessageTextPropertyName = @"MessageText";
        private string _messageText;
        public const string MessageTextSelectionStartPropertyName = @"MessageTextSelectionStart";
        /// <summary>
        /// Caret position and selection length within MessageText. InsertPlaceholder reads them as
        /// the span to replace and writes back the values the replace helper returns.
        /// </summary>
        private int _messageTextSelectionStart;
        public const string MessageTextSelectionLengthPropertyName = @"MessageTextSelectionLength";
        private int _messageTextSelectionLength;

        public const string MessageSubjectPropertyName = @"MessageSubject";
        private string _messageSubject;
        public const string MessageSubjectSelectionStartPropertyName = @"MessageSubjectSelectionStart";
        /// <summary>
        /// Same pair for MessageSubject, used when LastFocusedWasMessageText is false.
        /// </summary>
        private int _messageSubjectSelectionStart;
        public const string MessageSubjectSelectionLengthPropertyName = @"MessageSubjectSelectionLength";
        private int _messageSubjectSelectionLength;

        public const string RecipientsPropertyName = @"Recipients";
        /// <summary>
        /// Holds one recipient per line: the item's list is joined with Environment.NewLine on load
        /// and split on the same separator on save.
        /// </summary>
        private string _recipients;

        public const string LastFocusedWasMessageTextPropertyName = @"LastFocusedWasMessageText";
        /// <summary>
        /// Chooses the target of InsertPlaceholder: true means MessageText, and false (the default)
        /// means MessageSubject.
        /// </summary>
        private bool _lastFocusedWasMessageText;

        #endregion
        #endregion // Fields

        #region Properties
        #region Message

        /// <summary>
        /// Each setter below stores the value and raises PropertyChanged only when it differs, so
        /// writing the same value twice notifies once.
        /// </summary>
        public string MessageText
        {
            get
            {
                return this._messageText;
            }
            set
            {
                if (this._messageText != value)
                {
                    this._messageText = value;
                    this.OnPropertyChanged(MessageTextPropertyName);
                }
            }
        }

        public int MessageTextSelectionStart
        {
            get
            {
                return this._messageTextSelectionStart;
            }
            set
            {
                if (this._messageTextSelectionStart != value)
                {
                    this._messageTextSelectionStart = value;
                    this.OnPropertyChanged(MessageTextSelectionStartPropertyName);
                }
            }
        }

        public int MessageTextSelectionLength
        {
            get
            {
                return this._messageTextSelectionLength;
            }
            set
            {
                if (this._messageTextSelectionLength != value)
                {
                    this._messageTextSelectionLength = value;
                    this.OnPropertyChanged(MessageTextSelectionLengthPropertyName);
                }
            }
        }

        public string MessageSubject
        {
            get
            {
                return this._messageSubject;
            }
            set
            {
                if (this._messageSubject != value)
                {
                    this._messageSubject = value;
                    this.OnPropertyChanged(MessageSubjectPropertyName);
                }
            }
        }

        public int MessageSubjectSelectionStart
        {
            get
            {
                return this._messageSubjectSelectionStart;
            }
            set
            {
                if (this._messageSubjectSelectionStart != value)
                {
                    this._messageSubjectSelectionStart = value;
                    this.OnPropertyChanged(MessageSubjectSelectionStartPropertyName);
                }
            }
        }

        public int MessageSubjectSelectionLength
        {
            get
            {
                return this._messageSubjectSelectionLength;
            }
            set
            {
                if (this._messageSubjectSelectionLength != value)
                {
                    this._messageSubjectSelectionLength = value;
                    this.OnPropertyChanged(MessageSubjectSelectionLengthPropertyName);
                }
            }
        }

        public string Recipients
        {
            get
            {
                return this._recipients;
            }
            set
            {
                if (this._recipients != value)
                {
                    this._recipients = value;
                    this.OnPropertyChanged(RecipientsPropertyName);
                }
            }
        }

        public bool LastFocusedWasMessageText
        {
            get
            {
                return this._lastFocusedWasMessageText;
            }
            set
            {
                if (this._lastFocusedWasMessageText != value)
                {
                    this._lastFocusedWasMessageText = value;
                    this.OnPropertyChanged(LastFocusedWasMessageTextPropertyName);
                }
            }
        }
        #endregion // Message

        /// <summary>
        /// Nothing in this class adds to this list. When it is empty, CheckDataOfViewModel drops
        /// the trigger requirement and saving leaves Notifications at None.
        /// </summary>
        public ObservableCollection<LantavoCheckableValueWithDisplayName<LantavoNotificationTypes>> Triggers { get; }

        /// <summary>
        /// Filtered copy of the setting controller's placeholders, cleared and refilled in full by
        /// FillPlaceholders.
        /// </summary>
        public ObservableCollection<LantavoNotificationPlaceholder> Placeholders { get; }

        public const string TriggersPropertyName = @"Triggers";
        public const string PlaceholdersPropertyName = @"Placeholders";

        #endregion // Properties

        #region Commands

        RelayCommand<LantavoPlaceholder> _placeholderClickCommand;

        /// <summary>
        /// Returns the RelayCommand that is executed if the user clicks a placeholder.
        /// </summary>
        public RelayCommand<LantavoPlaceholder> PlaceholderClickCommand
        {
            get
            {
                // Created on first access and then cached. An exception from InsertPlaceholder is
                // traced rather than thrown out of the command.
                return this._placeholderClickCommand ?? (this._placeholderClickCommand = new RelayCommand<LantavoPlaceholder>(value =>
                {
                    try
                    {
                        this.InsertPlaceholder(value);
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                    }
                }));
            }
        }

        #endregion // Commands

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoBaseNotificationAdministrationViewModel" /> class.
        /// </summary>
        protected LantavoBaseNotificationAdministrationViewModel(ILantavoListEntryController<LantavoNotificationEntry> controller,
            ILantavoSettingController settingController, LantavoNotificationTypes notificationTypes,
            ILantavoUserAccountingController userAccountingController, ILantavoFeatureManager featureManager)
            : base(controller, entry => (entry.Notifications & notificationTypes) == 0, userAccountingController, featureManager)
        {
            // Both collections must exist before FillPlaceholders runs at the end of the
            // constructor, since it adds to Placeholders.
            this.Placeholders = new ObservableCollection<LantavoNotificationPlaceholder>();
            this.Triggers = new ObservableCollection<LantavoCheckableValueWithDisplayName<LantavoNotificationTypes>>();

            this._notificationTypes = notificationTypes;

            if (settingController == null)
                throw new ArgumentNullException("settingController");

            this._settingController = settingController;
            // After this line the controller's collection holds a reference to this instance.
            // Cleanup must run to detach it, or every later list change keeps refilling
            // Placeholders.
            this._settingController.NotificationPlaceholders.CollectionChanged += SettingController_NotificationPlaceholders_CollectionChanged;
            this.FillPlaceholders();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Drag and drop stays off no matter what the base would compute.
        /// </summary>
        protected override void UpdateAllowDragDrop()
        {
            this.AllowDragDrop = false;
        }

        public override void Cleanup()
        {
            // Undoes the constructor's subscription before the base cleanup runs.
            this._settingController.NotificationPlaceholders.CollectionChanged -= SettingController_NotificationPlaceholders_CollectionChanged;

            base.Cleanup();
        }

        protected override bool CheckDataOfViewModel()
        {
            // Valid only if the base checks pass and both subject and text are non-empty. A
            // subject of only spaces still passes, because only null and empty are rejected.
            var result = base.CheckDataOfViewModel();
            result = result && !string.IsNullOrEmpty(this.MessageSubject) && !string.IsNullOrEmpty(this.MessageText);
            // When triggers exist, at least one must be checked: three unchecked triggers give
            // false, while an empty list adds no condition.
            if (this.Triggers.Any())
            {
                result &= this.Triggers.Any(x => x.IsChecked);
            }

            return result;
        }

        protected override void CopyDataToViewModelFromItem(LantavoNotificationEntry item)
        {
            base.CopyDataToViewModelFromItem(item);

            // Starts at None, so a null item (a new preset) unchecks every trigger whose Value has
            // any bit set.
            var triggers = LantavoNotificationTypes.None;
            if (item != null)
            {
                this.MessageText = item.Text;
                this.MessageSubject = item.Subject;
                // A recipient list of "a" and "b" becomes "a", a newline, then "b".
                this.Recipients = string.Join(Environment.NewLine, item.Recipients);
                triggers = item.Notifications;
            }
            else
            {
                this.MessageText = string.Empty;
                this.MessageSubject = string.Empty;
                this.Recipients = string.Empty;
            }

            foreach (var trigger in this.Triggers)
            {
                // HasFlag is true only when every bit of trigger.Value is set, so a trigger with a
                // combined value is checked only if all its bits are present.
                trigger.IsChecked = triggers.HasFlag(trigger.Value);
            }
        }

        protected override void CopyDataFromViewModelToItem(LantavoNotificationEntry item)
        {
            base.CopyDataFromViewModelToItem(item);

            // The preset name also becomes the entry's display name.
            item.DisplayName = this.PresetName;
            item.Subject = this.MessageSubject;
            item.Text = this.MessageText;

            // ORs the Value of each checked trigger: checked values 1 and 4 give 5, and none
            // checked gives None.
            var triggers = LantavoNotificationTypes.None;
            foreach (var trigger in this.Triggers)
            {
                if (trigger.IsChecked)
                    triggers |= trigger.Value;
            }
            item.Notifications = triggers;

            // The item's list is cleared and refilled in place. The split keeps empty entries: an
            // empty Recipients string adds one empty recipient, and a trailing newline adds an
            // empty last one.
            item.Recipients.Clear();
            foreach (var recipient in this.Recipients.Split(new[] { Environment.NewLine }, StringSplitOptions.None))
            {
                item.Recipients.Add(recipient);
            }
        }

        protected override void DoTestEditorItem()
        {
            // A fresh entry takes the current, possibly unsaved, edits, so the test send does not
            // touch the edited item. Each send gets a new Guid.
            var item = new LantavoNotificationEntry();
            this.CopyDataFromViewModelToItem(item);
            this._settingController.SendTestNotificationEmail(Guid.NewGuid(), item);
        }

        void SettingController_NotificationPlaceholders_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Any kind of change rebuilds the whole list. Exceptions are traced here, because
                // otherwise they would propagate to the code that raised the collection event.
                this.FillPlaceholders();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        void FillPlaceholders()
        {
            this.Placeholders.Clear();
            // Keeps placeholders that are active, visible and share a flag with
            // _notificationTypes, in the controller's order.
            foreach (var placeholder in this._settingController.NotificationPlaceholders
                .Where(x => x.IsActive && x.IsVisible && (x.NotificationEvents & this._notificationTypes) != 0))
            {
                this.Placeholders.Add(placeholder);
            }
        }

        void InsertPlaceholder(LantavoPlaceholder value)
        {
            var selectionStart = 0;
            var selectionLength = 0;
            string fromString;
            // Takes the selection and content of the field that last had focus, or of the subject
            // when the flag is false.
            if (this.LastFocusedWasMessageText)
            {
                selectionStart = this.MessageTextSelectionStart;
                selectionLength = this.MessageTextSelectionLength;
                fromString = this.MessageText;
            }
            else
            {
                selectionStart = this.MessageSubjectSelectionStart;
                selectionLength = this.MessageSubjectSelectionLength;
                fromString = this.MessageSubject;
            }

            var toString = value.VariableText;
            // The helper returns the new text and updates selectionStart and selectionLength
            // through ref. Both are then written back to the same field.
            fromString = LantavoNewToolsPortable.ReplaceString(fromString, toString, ref selectionStart, ref selectionLength);

            // The text is assigned before its selection, so the selection values are applied
            // against the new content.
            if (this.LastFocusedWasMessageText)
            {
                this.MessageText = fromString;
                this.MessageTextSelectionStart = selectionStart;
                this.MessageTextSelectionLength = selectionLength;
            }
            else
            {
                this.MessageSubject = fromString;
                this.MessageSubjectSelectionStart = selectionStart;
                this.MessageSubjectSelectionLength = selectionLength;
            }
        }

        #endregion // Methods

    }
}
