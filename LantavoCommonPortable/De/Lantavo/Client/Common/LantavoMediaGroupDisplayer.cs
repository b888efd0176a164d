using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// A class to provide information about a <see cref="LantavoMediaGroup" /> through simple fields.
    /// </summary>
    /// <remarks>
    /// The class is used in context with the media group combobox which should be filled based on the 
    /// printer information. Additionally to the media group itself which should be set when the combo box
    /// value is changed, this entity will be used to display the combo box entry itself.
    /// </remarks>
    public class LantavoMediaGroupDisplayer : INotifyPropertyChanged
    {
        /// <summary>
        /// Null is stored as an empty string. The check is ordinal, so a case-only change such as
        /// "a" to "A" still counts as a change and raises PropertyChanged.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (value == null) { value = string.Empty; }
                if (!value.Equals(_displayName, StringComparison.Ordinal))
                {
                    _displayName = value;
                    OnPropertyChanged(DisplayNamePropertyName);
                }
            }
        }
        public const string DisplayNamePropertyName = "DisplayName";

        public long MediaGroupId
        {
            get { return _mediaGroupId; }
            set
            {
                // An equal id raises no PropertyChanged.
                if (value != _mediaGroupId)
                {
                    _mediaGroupId = value;
                    OnPropertyChanged(MediaGroupIdPropertyName);
                }
            }
        }
        public const string MediaGroupIdPropertyName = "MediaGroupId";

        private string _displayName = "";
        private long _mediaGroupId = -1;

        private LantavoMediaGroupDisplayer() { }
        /// <summary>
        /// The fields are set directly, so constructing an instance raises no PropertyChanged.
        /// </summary>
        public LantavoMediaGroupDisplayer(long mediaGroupId, string displayName)
        {
            _mediaGroupId = mediaGroupId;
            _displayName = displayName;
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, e);
        }
        protected virtual void OnPropertyChanged(string propertyName)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion // INotifyPropertyChanged implementation

        /// <summary>
        /// Creates a <see cref="ObservableCollection{T}" /> from a <see cref="ObservableCollection{T}" /> of
        /// <see cref="printerInfo" />.
        /// </summary>
        /// <param name="availablePrinterInfos">
        /// The <see cref="printerInfo" />s to retrieve the <see cref="LantavoMediaGroupDisplayer" />'s from.
        /// </param>
        /// <returns>
        /// A list of <see cref="LantavoMediaGroupDisplayer" />'s generated from the passed
        /// <see cref="availablePrinterInfos" />.
        /// </returns>
        public static ObservableCollection<LantavoMediaGroupDisplayer> CreateMediaGroupCollection(ObservableCollection<LantavoPrinterInfo> availablePrinterInfos)
        {
            // A null list is rejected here, while MergeMediaGroups below ignores null arguments
            // without error.
            if (availablePrinterInfos is null) { throw new ArgumentNullException(nameof(availablePrinterInfos)); }

            ObservableCollection<LantavoMediaGroupDisplayer> newMediaGroups = new ObservableCollection<LantavoMediaGroupDisplayer>();
            foreach (LantavoPrinterInfo printerInfo in availablePrinterInfos)
            {
                long mediaGroupId = printerInfo.Template.MediaGroupId;
                string printerName = printerInfo.PrinterDescription.DisplayName;
                try
                {
                    // Each media group id gets one entry. Printers that share a group are joined
                    // into its display name in input order: printers "A" then "B" on group 7 give
                    // one entry 7 shown as "A/B".
                    LantavoMediaGroupDisplayer newMediaGroup = newMediaGroups.SingleOrDefault((mediaGroup) => mediaGroup.MediaGroupId == mediaGroupId);
                    if (newMediaGroup != null)
                    {
                        // Each append goes through the DisplayName setter, so listeners get one
                        // PropertyChanged per extra printer.
                        newMediaGroup.DisplayName += "/" + printerName;
                    }
                    else
                    {
                        newMediaGroups.Add(new LantavoMediaGroupDisplayer(mediaGroupId, printerName));
                    }
                }
                catch (ArgumentNullException e)
                {
                    LantavoTracer.TraceExceptionMessageAndType(e);
                }
                catch (InvalidOperationException e)
                {
                    LantavoTracer.TraceExceptionMessageAndType(e, "There are more than one MediaGroups with the same Id.");
                }
            }

            return newMediaGroups;
        }

        /// <summary>
        /// Merges a new <see cref="ObservableCollection{T}" /> of <see cref="LantavoMediaGroupDisplayer" />'s into an
        /// existing <see cref="ObservableCollection{T}" /> of <see cref="LantavoMediaGroupDisplayer" />'s
        /// </summary>
        /// <param name="oldMediaGroups">The old <see cref="ObservableCollection{T}" />.</param>
        /// <param name="newMediaGroups">The new <see cref="ObservableCollection{T}" />.</param>
        /// <remarks>
        /// <para>
        /// Every <see cref="LantavoMediaGroupDisplayer" /> which is part of the
        /// <see cref="ObservableCollection{T}" /> <see cref="oldMediaGroups" /> but is not also part of the new
        /// <see cref="ObservableCollection{T}" /> <see cref="newMediaGroups" /> will be removed from
        /// <see cref="oldMediaGroups" />.
        /// </para>
        /// <para>
        /// Every <see cref="LantavoMediaGroupDisplayer" /> which is part of the new
        /// <see cref="ObservableCollection{T}" /> <see cref="newMediaGroups" />, but is not part of the old
        /// <see cref="ObservableCollection{T}" /> <see cref="oldMediaGroups" /> the <see name="LantavoMediaGroupDisplayer" />
        /// will be added to <see cref="oldMediaGroups" />.
        /// </para>
        /// <para>
        /// Every <see cref="LantavoMediaGroupDisplayer" /> which is part of <see cref="oldMediaGroups" /> and part of
        /// <see cref="newMediaGroups" /> keeps its place and takes over the display name of the new entry.
        /// </para>
        /// </remarks>
        public static void MergeMediaGroups(ObservableCollection<LantavoMediaGroupDisplayer> oldMediaGroups, ObservableCollection<LantavoMediaGroupDisplayer> newMediaGroups)
        {
            // If either collection is null, nothing is changed and no error is raised.
            if (oldMediaGroups != null && newMediaGroups != null)
            {
                // This copy holds the removal candidates. Working on a copy lets oldMediaGroups be
                // edited afterwards without changing a collection that is being enumerated.
                ObservableCollection<LantavoMediaGroupDisplayer> mediaGroupsToDelete = new ObservableCollection<LantavoMediaGroupDisplayer>(oldMediaGroups);
                foreach (LantavoMediaGroupDisplayer mediaGroup in newMediaGroups)
                {
                    try
                    {
                        // Each new entry strikes off at most one old entry with its id. Old
                        // entries left over after this loop have no counterpart and are removed.
                        LantavoMediaGroupDisplayer matchingMediaGroup = mediaGroupsToDelete.FirstOrDefault((mg) => mg.MediaGroupId == mediaGroup.MediaGroupId);
                        if (matchingMediaGroup != null)
                        {
                            mediaGroupsToDelete.Remove(matchingMediaGroup);
                        }
                    }
                    catch (ArgumentNullException e) { LantavoTracer.TraceExceptionMessageAndType(e); }
                }
                // Removal runs before the add loop, so the lookup below only sees surviving
                // entries.
                foreach (LantavoMediaGroupDisplayer mediaGroup in mediaGroupsToDelete)
                {
                    oldMediaGroups.Remove(mediaGroup);
                }

                foreach (LantavoMediaGroupDisplayer mediaGroup in newMediaGroups)
                {
                    try
                    {
                        // A surviving entry keeps its instance and position and only takes over
                        // the new display name, so bindings that hold that instance keep it.
                        // Unmatched new entries are appended at the end. If oldMediaGroups holds
                        // an id twice, SingleOrDefault throws; the error is traced and this new
                        // entry is skipped.
                        LantavoMediaGroupDisplayer matchingMediaGroup = oldMediaGroups.SingleOrDefault((mg) => mg.MediaGroupId == mediaGroup.MediaGroupId);
                        if (matchingMediaGroup == null) { oldMediaGroups.Add(mediaGroup); }
                        else { matchingMediaGroup.DisplayName = mediaGroup.DisplayName; }
                    }
                    catch (ArgumentNullException e) { LantavoTracer.TraceExceptionMessageAndType(e); }
                    catch (InvalidOperationException e)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(e, "There are more than one MediaGroups with the same Id.");
                    }
                }
            }
        }
    }
}
