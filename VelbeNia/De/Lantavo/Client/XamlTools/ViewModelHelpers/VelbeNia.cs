/*
 * View-model helpers for browsing files and shortcut links and for showing a paper feeder's state.
 * Null-tolerant equality comparers defer to each wrapper's own Equals, and several small payload
 * classes carry data between components. The feeder view model listens to the feeder's state, its
 * remaining-paper object and culture changes, and turns them into a 0–1 fraction and a localized
 * text; its Cleanup must run to detach those handlers. The file wrapper compares files by full
 * path. The link wrapper resolves a shortcut's target and, when that target is a directory, owns a
 * wrapper for it, mirrors its contents and status, and forwards expansion and selection to it.
 */
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// Equals treats two nulls as equal and one null as unequal; GetHashCode rejects null with
    /// ArgumentNullException, so a null key can't go into a hashed set that uses this comparer.
    /// </summary>
    public class LantavoFileWrapperEqualityComparer : IEqualityComparer<ILantavoFileWrapper>
    {
        public bool Equals(ILantavoFileWrapper x, ILantavoFileWrapper y)
        {
            // Example: (null, null) gives true and (a, null) gives false; for two non-null
            // wrappers the result comes from x.Equals(y), such as a case-insensitive full-path
            // match for LantavoFileInfoWrapper.
            return y == null || x == null ? x == null && y == null : x.Equals(y);
        }

        public int GetHashCode(ILantavoFileWrapper obj)
        {
            return obj != null ? obj.GetHashCode() : throw new ArgumentNullException("obj");
        }
    }

    /// <summary>
    /// Same null handling as the file comparer, applied to directory wrappers; two non-null values
    /// are compared by the wrapper's own Equals.
    /// </summary>
    public class LantavoMailboxDirectoryWrapperEqualityComparer : IEqualityComparer<ILantavoDirectoryWrapper>
    {
        public bool Equals(ILantavoDirectoryWrapper x, ILantavoDirectoryWrapper y)
        {
            return y == null || x == null ? x == null && y == null : x.Equals(y);
        }

        public int GetHashCode(ILantavoDirectoryWrapper obj)
        {
            return obj != null ? obj.GetHashCode() : throw new ArgumentNullException("obj");
        }
    }

    /// <summary>
    /// Same logic as the mailbox directory comparer: null pairs are equal, a single null is
    /// unequal, and otherwise x.Equals(y) decides.
    /// </summary>
    public class LantavoDirectoryWrapperEqualityComparer : IEqualityComparer<ILantavoDirectoryWrapper>
    {
        public bool Equals(ILantavoDirectoryWrapper x, ILantavoDirectoryWrapper y)
        {
            return y == null || x == null ? x == null && y == null : x.Equals(y);
        }

        public int GetHashCode(ILantavoDirectoryWrapper obj)
        {
            return obj != null ? obj.GetHashCode() : throw new ArgumentNullException("obj");
        }
    }

    /// <summary>
    /// Payload that says whether a job file should be expanded or reduced. Both values are set only
    /// in the constructor and are not checked, so JobFile may be null.
    /// </summary>
    public class LantavoExpandReduceJobFileMessageObject
    {
        public bool Expand { get; private set; }

        public LantavoJobFile JobFile { get; private set; }

        public LantavoExpandReduceJobFileMessageObject(bool expand, LantavoJobFile jobFile)
        {
            Expand = expand;
            JobFile = jobFile;
        }
    }

    public class LantavoFeederInfoMainView : LantavoFeederInfo
    {
        /// <summary>
        /// The null checks below run only after the base constructor has already received these
        /// arguments. The base gets null as its third argument.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors"), SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Check is done in base constructor.")]
        public LantavoFeederInfoMainView(LantavoFeeder feeder, IList<LantavoMediaInfoSubset> availableMediaInfoSubsets, IEnumerable<LantavoMediaSize> mediaSizes) : base(feeder, availableMediaInfoSubsets, null, mediaSizes)
        {
            if (feeder == null)
                throw new ArgumentNullException("feeder");
            if (availableMediaInfoSubsets == null)
                throw new ArgumentNullException("availableMediaInfoSubsets");
            // The handler is attached to the RemainingPaper instance present now; if LoadedMedia
            // or RemainingPaper is later replaced, the new instance is not observed, and Cleanup
            // detaches from the instance attached here.
            var remainingPaper = Feeder.LoadedMedia?.RemainingPaper;
            if (remainingPaper != null)
            {
                remainingPaper.PropertyChanged += RemainingPaper_PropertyChanged;
                _detachRemainingPaper = () => remainingPaper.PropertyChanged -= RemainingPaper_PropertyChanged;
            }
            // Sets the initial fraction and text before any events arrive. RefreshRemainingPaper
            // already refreshes the text, so the next call computes the same string again, and the
            // setter's equality check stops a second notification.
            RefreshRemainingPaper();
            RefreshRemainingPaperDisplayText();
            // Both subscriptions must be removed in Cleanup. The static localization event keeps
            // this instance reachable until then.
            Feeder.State.PropertyChanged += State_PropertyChanged;
            LantavoLocalization.StaticPropertyChanged += Localization_StaticPropertyChanged;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303", Justification = " In Rahmen LantavoLocalization wird an KA entsprechend auch der CultureInfo rausgereicht.")]
        [SuppressMessage("Microsoft.Globalization", "CA1304", Justification = "In Rahmen LantavoLocalization wird an KA entsprechend auch der CultureInfo rausgereicht.")]
        [SuppressMessage("Microsoft.Security", "CA2109:ReviewVisibleEventHandlers", Justification = "Private method as handler visible")]
        private void State_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The exception is traced and swallowed so that a failed refresh does not propagate
            // into the code that raised the state event.
            try
            {
                RefreshRemainingPaper();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                return;
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2109:ReviewVisibleEventHandlers", Justification = "Private method as handler visible")]
        [SuppressMessage("Microsoft.Globalization", "CA1303", Justification = " In Rahmen LantavoLocalization wird an KA entsprechend auch der CultureInfo rausgereicht.")]
        [SuppressMessage("Microsoft.Globalization", "CA1304", Justification = "In Rahmen LantavoLocalization wird an KA entsprechend auch der CultureInfo rausgereicht.")]
        private void RemainingPaper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                RefreshRemainingPaper();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                return;
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2109:ReviewVisibleEventHandlers", Justification = "Private method as handler visible")]
        [SuppressMessage("Microsoft.Globalization", "CA1303", Justification = " In Rahmen LantavoLocalization wird an KA entsprechend auch der CultureInfo rausgereicht.")]
        [SuppressMessage("Microsoft.Globalization", "CA1304", Justification = "In Rahmen LantavoLocalization wird an KA entsprechend auch der CultureInfo rausgereicht.")]
        private void Localization_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                RefreshRemainingPaperDisplayText();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                return;
            }
        }

        /// <summary>
        /// Removes the handler from the exact RemainingPaper instance subscribed in the
        /// constructor; it stays null when there was none. Cleanup invokes it once and then clears
        /// it.
        /// </summary>
        private Action _detachRemainingPaper;

        public const string RemainingPaperDisplayTextPropertyName = "RemainingPaperDisplayText";

        private string _remainingPaperDisplayText;

        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "GetDisplayText macht Sinn.")]
        public string RemainingPaperDisplayText
        {
            get
            {
                return _remainingPaperDisplayText;
            }
            set
            {
                // The comparison ignores case, so a new text that differs only in letter case
                // raises no notification and the old casing stays.
                if (string.Equals(_remainingPaperDisplayText, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _remainingPaperDisplayText = value;
                OnPropertyChanged(RemainingPaperDisplayTextPropertyName);
            }
        }

        public const string RemainingPaperFractionPropertyName = "RemainingPaperFraction";

        private double _remainingPaperFraction;

        public double RemainingPaperFraction
        {
            get
            {
                return _remainingPaperFraction;
            }
            set
            {
                // Exact double comparison: any change in value, however small, raises
                // PropertyChanged.
                if (_remainingPaperFraction == value)
                    return;
                _remainingPaperFraction = value;
                OnPropertyChanged(RemainingPaperFractionPropertyName);
            }
        }

        /// <summary>
        /// Text first, then fraction. No media or the NoPaperLoaded error gives 0.0, a reported
        /// value of -1.0 is shown as 1.0, and any other value passes through unchanged, such as
        /// 0.25 giving 0.25.
        /// </summary>
        private void RefreshRemainingPaper()
        {
            RefreshRemainingPaperDisplayText();
            // The null test short-circuits, so LoadedMedia is known to be non-null when
            // RemainingPaper is read below.
            if (Feeder.LoadedMedia == null || Feeder.State.Errors.HasFlag(LantavoFeederErrors.NoPaperLoaded))
            {
                RemainingPaperFraction = 0.0;
                return;
            }
            if (Feeder.LoadedMedia.RemainingPaper.RemainingPaperFraction == -1.0)
            {
                RemainingPaperFraction = 1.0;
                return;
            }
            RemainingPaperFraction = Feeder.LoadedMedia.RemainingPaper.RemainingPaperFraction;
        }

        private void RefreshRemainingPaperDisplayText()
        {
            string remainingPaperDisplayText;
            // Priority order: any error flags, then any warning flags, then missing media, then
            // the remaining amount. The flags-enum lookup handles combined flags in a single call.
            if (Feeder.State.Errors != LantavoFeederErrors.None)
                remainingPaperDisplayText = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFlagsEnum(Feeder.State.Errors, LantavoLocalizationPurpose.Ui, LantavoLocalizationContext.Neutral);
            else if (Feeder.State.Warnings != LantavoFeederWarnings.None)
                remainingPaperDisplayText = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFlagsEnum(Feeder.State.Warnings, LantavoLocalizationPurpose.Ui, LantavoLocalizationContext.Neutral);
            else if (Feeder.LoadedMedia == null || Feeder.State.Errors.HasFlag(LantavoFeederErrors.NoPaperLoaded))
                remainingPaperDisplayText = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForEnum(LantavoFeederErrors.NoPaperLoaded, LantavoLocalizationPurpose.Ui, LantavoLocalizationContext.Neutral);
            else
                switch (Feeder.LoadedMedia.RemainingPaper.Unit)
                {
                    // The value is divided by 1000 before formatting, so 12500 millimeters is
                    // passed as 12.5.
                    case LantavoFeederUnit.Millimeter:
                        remainingPaperDisplayText = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey("_EditorString_RemainingLength", new object[1]
                        {
                            Feeder.LoadedMedia.RemainingPaper.Value / 1000.0
                        });
                        break;
                    // The sheet count is passed to the format as it stands, with no scaling.
                    case LantavoFeederUnit.Sheets:
                        remainingPaperDisplayText = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey("_EditorString_RemainingSheets", new object[1]
                        {
                            Feeder.LoadedMedia.RemainingPaper.Value
                        });
                        break;
                    // The value is divided by 100, so a reported 40 is passed to the format as
                    // 0.4.
                    case LantavoFeederUnit.Percentage:
                        remainingPaperDisplayText = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey("_EditorString_RemainingPercentage", new object[1]
                        {
                            Feeder.LoadedMedia.RemainingPaper.Value / 100.0
                        });
                        break;
                    // Any other unit value gets a fixed text that contains no number.
                    default:
                        remainingPaperDisplayText = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_RemainingUnknown");
                        break;
                }
            RemainingPaperDisplayText = remainingPaperDisplayText;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303", Justification = " In Rahmen LantavoLocalization wird an KA entsprechend auch der CultureInfo rausgereicht.")]
        [SuppressMessage("Microsoft.Globalization", "CA1304", Justification = "In Rahmen LantavoLocalization wird an KA entsprechend auch der CultureInfo rausgereicht.")]
        public override bool Cleanup(bool applyChanges)
        {
            // Base cleanup runs first and its result is returned after the handlers are detached.
            // Clearing the delegate makes a second Cleanup skip the RemainingPaper detach.
            bool flag = base.Cleanup(applyChanges);
            _detachRemainingPaper?.Invoke();
            _detachRemainingPaper = null;
            Feeder.State.PropertyChanged -= State_PropertyChanged;
            LantavoLocalization.StaticPropertyChanged -= Localization_StaticPropertyChanged;
            return flag;
        }
    }

    /// <summary>
    /// Wraps a FileInfo and takes its date, size, name and extension once, at construction.
    /// </summary>
    public class LantavoFileInfoWrapper : LantavoFileWrapperBase
    {
        public LantavoFileInfoWrapper(FileInfo fileInfo)
        {
            OriginalFileInfo = fileInfo ?? throw new ArgumentNullException("fileInfo");
            LastModified = OriginalFileInfo.LastWriteTime;
            try
            {
                // Length throws for a missing or unreadable file; in that case Size keeps its
                // previous value.
                Size = OriginalFileInfo.Length;
            }
            catch (FileNotFoundException)
            {
            }
            catch (IOException)
            {
            }
            DisplayName = OriginalFileInfo.Name;
            try
            {
                // GetExtension includes the leading dot, so "report.pdf" gives ".pdf". A name it
                // rejects with ArgumentException gets an empty extension and a trace entry.
                Extension = Path.GetExtension(OriginalFileInfo.Name);
            }
            catch (ArgumentException ex)
            {
                Extension = string.Empty;
                LantavoTracer.TraceException(ex, "Invalid file name extension. File name: {0}", OriginalFileInfo.Name);
            }
        }

        public override string FullName
        {
            get
            {
                return OriginalFileInfo.FullName;
            }
        }

        public FileInfo OriginalFileInfo { get; private set; }

        public override object OriginalItem
        {
            get
            {
                return OriginalFileInfo;
            }
        }

        /// <summary>
        /// Copies the name, date, size and FileInfo from another file wrapper; Extension is not
        /// copied. Any other wrapper type raises ArgumentException.
        /// </summary>
        public override void UpdatePartialDataFrom(ILantavoFileWrapper other)
        {
            if (other == null)
                throw new ArgumentNullException("other");
            if (other is LantavoFileInfoWrapper lantavoFileInfoWrapper)
            {
                DisplayName = lantavoFileInfoWrapper.DisplayName;
                LastModified = lantavoFileInfoWrapper.LastModified;
                Size = lantavoFileInfoWrapper.Size;
                OriginalFileInfo = lantavoFileInfoWrapper.OriginalFileInfo;
            }
            else
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Can't update object of type {0} with an object of type {1}", GetType().ToString(), other.GetType().ToString()));
            }
        }

        /// <summary>
        /// Two wrappers are equal when their FileInfo full names match ignoring case, so C:\A\b.txt
        /// equals c:\a\B.TXT. Two wrappers with no FileInfo are also equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            LantavoFileInfoWrapper lantavoFileInfoWrapper1 = obj as LantavoFileInfoWrapper;
            if (lantavoFileInfoWrapper1 == null)
                return false;
            FileInfo originalFileInfo1 = OriginalFileInfo;
            FileInfo originalFileInfo2 = lantavoFileInfoWrapper1.OriginalFileInfo;
            return originalFileInfo1 == null || originalFileInfo2 == null ? originalFileInfo1 == null && originalFileInfo2 == null : string.Equals(originalFileInfo1.FullName, originalFileInfo2.FullName, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(LantavoFileInfoWrapper left, LantavoFileInfoWrapper right)
        {
            // Null-safe: a null left side is equal only to a null right side; otherwise the Equals
            // override decides.
            return !ReferenceEquals(left, null) ? left.Equals(right) : ReferenceEquals(right, null);
        }

        public static bool operator !=(LantavoFileInfoWrapper left, LantavoFileInfoWrapper right)
        {
            return !(left == right);
        }
    }

    /// <summary>
    /// Payload carrying the selected job-creation items and an untyped target. Neither value is
    /// checked.
    /// </summary>
    public class LantavoJobCreationListItemReplacedMessageObject
    {
        public LantavoObservableCollection<ILantavoJobCreationListItem> SelectedItems { get; private set; }

        public object Target { get; private set; }

        public LantavoJobCreationListItemReplacedMessageObject(LantavoObservableCollection<ILantavoJobCreationListItem> selectedItems, object target)
        {
            SelectedItems = selectedItems;
            Target = target;
        }
    }

    /// <summary>
    /// Empty marker type with no members, kept only for its obsolete notice.
    /// </summary>
    [Obsolete("Use LantavoUserInterfaceModeWriteableMessage(Of parameterObject.ViewModelType is OrganizationViewModelBase) instead.")]
    public class LantavoJoiningAndLeavingDomainSettingMessageObject
    {
    }

    /// <summary>
    /// Wraps a shortcut file. When the shortcut's target is a directory, this wrapper shows that
    /// directory's files and subdirectories as its own.
    /// </summary>
    public class LantavoLinkWrapper : LantavoDirectoryWrapperBase
    {
        /// <summary>
        /// Set to true when a directory target is adopted and to false when the target does not
        /// resolve to a directory.
        /// </summary>
        public bool IsDirectoryLink { get; private set; }

        /// <summary>
        /// Owned target wrapper: it is disposed when replaced by a different target and in Dispose.
        /// </summary>
        private LantavoDirectoryInfoWrapper _linkDirectory;
        private readonly ILantavoIsActiveProvider _isActiveProvider;

        public const string IsFavoritePropertyName = "IsFavorite";

        private bool _isFavorite;

        public bool IsFavorite
        {
            get
            {
                return _isFavorite;
            }

            private set
            {
                if (_isFavorite == value)
                    return;
                _isFavorite = value;
                OnPropertyChanged(IsFavoritePropertyName);
            }
        }

        public FileInfo Link { get; private set; }

        public LantavoLinkWrapper(FileInfo link, bool isFavorite, IEnumerable<Regex> regexesForExcludedFileExtensions, IEnumerable<Regex> regexesForLinks, ILantavoDirectoryWrapper parent, ILantavoIsActiveProvider isActiveProvider, bool isExpanded) : base(regexesForExcludedFileExtensions, regexesForLinks, parent, isExpanded)
        {
            if (link == null)
                throw new ArgumentNullException("link");
            // The provider is stored before UpdateLink, which passes it on to the target directory
            // wrapper.
            _isActiveProvider = isActiveProvider ?? throw new ArgumentNullException("isActiveProvider");
            // Set before This_PropertyChanged is attached, so the initial favorite state is not
            // forwarded.
            IsFavorite = isFavorite;
            // Attached before UpdateLink, so changes to IsExpanded or IsSelected are forwarded to
            // a target adopted afterwards.
            PropertyChanged += This_PropertyChanged;
            UpdateLink(link, RegexesForExcludedFileExtensions, RegexesForLinks);
        }


        /// <summary>
        /// Refreshes only the target directory wrapper; for a link to a file this does nothing.
        /// </summary>
        public override void Update()
        {
            UpdateFilesAndDirectories();
        }

        /// <summary>
        /// Takes only the other wrapper's Link and resolves it again, using this instance's own
        /// regex sets.
        /// </summary>
        public override void UpdatePartialDataFrom(ILantavoDirectoryWrapper other)
        {
            if (other == null)
                throw new ArgumentNullException("other");
            if (other is LantavoLinkWrapper lantavoLinkWrapper)
            {
                UpdateLink(lantavoLinkWrapper.Link, RegexesForExcludedFileExtensions, RegexesForLinks);
            }
            else
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Can't update an LantavoLinkWrapper with an object of a different type: (Type: {0})", other.GetType().ToString()));
            }
        }

        /// <summary>
        /// Forwards IsExpanded and IsSelected to the target directory wrapper. This needs
        /// _linkDirectory to be set; for a link to a file it is null, and nothing is forwarded.
        /// </summary>
        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e == null || _linkDirectory == null)
                return;
            if (e.PropertyName == IsExpandedPropertyName)
                _linkDirectory.IsExpanded = IsExpanded;
            if (e.PropertyName != IsSelectedPropertyName)
                return;
            _linkDirectory.IsSelected = IsSelected;
        }

        private void LinkDirectory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Mirrors the target directory's UpdateStatus onto this wrapper; other property
            // changes are ignored.
            if (e == null || e.PropertyName != UpdateStatusPropertyName)
                return;
            UpdateStatus = _linkDirectory.UpdateStatus;
        }

        private void UpdateLink(FileInfo link, IEnumerable<Regex> regexesForExcludedFileExtensions, IEnumerable<Regex> regexesForLinks)
        {
            // Link and Name are updated even when the target later turns out not to be a
            // directory.
            Link = link;



            // The name drops the shortcut's extension, so "Scans.lnk" gives "Scans".
            Name = Path.GetFileNameWithoutExtension(Link.Name);
            LantavoDirectoryInfoWrapper directoryInfoWrapperFromLink = null;
            try
            {
                LantavoTracer.TraceInfo("Creating directory info wrapper from link.");
                // Null means the target path is blank, is not a directory, or could not be
                // wrapped.
                directoryInfoWrapperFromLink = CreateDirectoryInfoWrapperFromLink(link, regexesForExcludedFileExtensions, regexesForLinks, Parent, _isActiveProvider);
                LantavoTracer.TraceInfo("Created directory info wrapper from link.");

                if (directoryInfoWrapperFromLink == null)
                {
                    LantavoTracer.TraceInfo("Link points to a file.");
                    IsDirectoryLink = false;
                    return;
                }
                // A new target is adopted only when there is none yet or it differs from the
                // current one. An equal target keeps the existing wrapper, and the new one is
                // disposed in finally.
                if (_linkDirectory == null || _linkDirectory != null && !_linkDirectory.Equals(directoryInfoWrapperFromLink))
                {
                    LantavoTracer.TraceInfo("Link points to a directory.");
                    if (_linkDirectory != null)
                    {
                        _linkDirectory.PropertyChanged -= LinkDirectory_PropertyChanged;
                        _linkDirectory.Dispose();
                    }
                    // Contents are copied from the new target before it becomes _linkDirectory.
                    SetFiles(directoryInfoWrapperFromLink.Files);
                    SetDirectories(directoryInfoWrapperFromLink.Directories);
                    SetFilesAndDirectories(directoryInfoWrapperFromLink.FilesAndDirectories);
                    directoryInfoWrapperFromLink.PropertyChanged += LinkDirectory_PropertyChanged;
                    IsDirectoryLink = true;
                    FullName = directoryInfoWrapperFromLink.FullName;
                    _linkDirectory = directoryInfoWrapperFromLink;
                    // Clearing the local hands ownership to _linkDirectory, so the finally block
                    // does not dispose the adopted wrapper.
                    directoryInfoWrapperFromLink = null;
                }
            }
            finally
            {
                // Disposes a wrapper that was created but not adopted, including when an exception
                // propagates.
                if (directoryInfoWrapperFromLink != null)
                    directoryInfoWrapperFromLink.Dispose();
            }
        }

        /// <summary>
        /// Returns null for a blank path or a non-directory target. It also returns null when the
        /// constructor throws one of the four caught types, which are traced; any other exception
        /// propagates.
        /// </summary>
        private static LantavoDirectoryInfoWrapper CreateDirectoryInfoWrapperFromLink(FileInfo link, IEnumerable<Regex> regexesForExcludedFileExtensions, IEnumerable<Regex> regexesForLinks, ILantavoDirectoryWrapper parent, ILantavoIsActiveProvider isActiveProvider)
        {
            string path = RetrieveLinkPath(link);
            if (!string.IsNullOrWhiteSpace(path) && IsDirectoryPath(path))
            {
                try
                {
                    return new LantavoDirectoryInfoWrapper(new DirectoryInfo(path), false, regexesForExcludedFileExtensions, regexesForLinks, parent, isActiveProvider, false);
                }
                catch (ArgumentNullException ex)
                {
                    LantavoTracer.TraceException(ex);
                }
                catch (ArgumentException ex)
                {
                    LantavoTracer.TraceException(ex);
                }
                catch (PathTooLongException ex)
                {
                    LantavoTracer.TraceException(ex);
                }
                catch (SecurityException ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the path's attributes and checks the Directory bit. Any of the caught exceptions,
        /// such as a missing path or denied access, gives false.
        /// </summary>
        private static bool IsDirectoryPath(string path)
        {
            var result = false;
            try
            {
                return (File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory;
            }
            catch (PathTooLongException)
            {
            }
            catch (NotSupportedException)
            {
            }
            catch (FileNotFoundException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (DirectoryNotFoundException)
            {
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return result;
        }

        private void UpdateFilesAndDirectories()
        {
            // Nothing to refresh when the link does not point to a directory.
            if (_linkDirectory == null)
                return;
            _linkDirectory.Update();
        }

        /// <summary>
        /// Creates a COM object from a fixed CLSID through late binding, opens the shortcut at the
        /// file's full path and returns its TargetPath. Exceptions raised here are not caught and
        /// propagate through UpdateLink.
        /// </summary>
        private static string RetrieveLinkPath(FileInfo fileInfo)
        {
            LantavoTracer.TraceInfo("Retrieving the target path of the link {0}.", fileInfo.Name);
            return ((dynamic)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")))).CreateShortcut(fileInfo.FullName).TargetPath;
        }

        /// <summary>
        /// Compares the shortcut files' own full paths ignoring case, not their targets. A null or
        /// a different type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            LantavoLinkWrapper lantavoLinkWrapper1 = obj as LantavoLinkWrapper;
            if (lantavoLinkWrapper1 == null)
                return false;
            FileInfo link1 = Link;
            FileInfo link2 = lantavoLinkWrapper1.Link;
            return link1 == null || link2 == null ? link1 == null && link2 == null : string.Equals(link1.FullName, link2.FullName, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(LantavoLinkWrapper left, LantavoLinkWrapper right)
        {
            // Null-safe: a null left side matches only a null right side; otherwise Equals
            // compares the link paths.
            return !ReferenceEquals(left, null) ? left.Equals(right) : ReferenceEquals(right, null);
        }

        public static bool operator !=(LantavoLinkWrapper left, LantavoLinkWrapper right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Unsubscribes from and disposes the owned target before base disposal. The Disposed check
        /// keeps a repeated call from disposing the target a second time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing && _linkDirectory != null)
                {
                    _linkDirectory.PropertyChanged -= LinkDirectory_PropertyChanged;
                    _linkDirectory.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Payload for a drag-and-drop move that carries the entries to move and the entry they are
    /// dropped on. Neither value is checked.
    /// </summary>
    public class LantavoListEntryDragDropMessageObject
    {
        public IEnumerable<ILantavoListEntry> ItemsToMove { get; private set; }

        public ILantavoListEntry TargetItem { get; private set; }

        public LantavoListEntryDragDropMessageObject(IEnumerable<ILantavoListEntry> itemsToMove, ILantavoListEntry targetItem)
        {
            ItemsToMove = itemsToMove;
            TargetItem = targetItem;
        }
    }

    /// <summary>
    /// Empty type with no data; only its type carries meaning.
    /// </summary>
    public class LantavoLoadStoredJobMessageObject
    {
    }
}
