/*
 * Builds a bindable view of one feeder's media choices: the compatible media info subsets and the
 * chosen one, the selectable sizes and the chosen size, whether media and sizes may be changed,
 * and the feeder's error and warning text. The constructor takes the feeder, the candidate
 * subsets, optional restorables and the candidate sizes, computes every derived property, then
 * subscribes to change events on the feeder's loaded media and state, so each outside change
 * re-runs only the matching update. Selections made through the public setters stay local until
 * Cleanup(true) writes them back to the loaded media. Cleanup also detaches every handler, which
 * ends the object's live phase. Restorables captures the selection and the comply flag so a later
 * instance can be built with the same choices.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using De.Lantavo.Common;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Contains information and relevant functions for a specific feeder regarding media and more.
    /// </summary>
    public class LantavoFeederInfo : INotifyPropertyChanged
    {
        #region Private/Protected Variables

        private const bool _defaultComplyWithMediaType = true;
        /// <summary>
        /// Full candidate list, kept read-only; FindCompatibleMedia filters it into
        /// SelectableMediaInfoSubsets and UpdateSelectedMediaInfoSubset searches it. It stays null
        /// until the constructor calls SetAvailableMediaInfoSubsets.
        /// </summary>
        private ReadOnlyCollection<LantavoMediaInfoSubset> _availableMediaInfoSubsets;

        private LantavoFeeder _feeder;
        /// <summary>
        /// Each name constant matches its property and is the exact string raised in
        /// PropertyChanged, so listeners can compare e.PropertyName against it.
        /// </summary>
        public const string FeederPropertyName = "Feeder";

        private bool _complyWithMediaType;
        public const string ComplyWithMediaTypePropertyName = "ComplyWithMediaType";

        private bool _isMediaChangeable;
        public const string IsMediaChangeablePropertyName = "IsMediaChangeable";

        private ObservableCollection<LantavoMediaInfoSubset> _selectableMediaInfoSubsets;
        public const string SelectableMediaInfoSubsetsPropertyName = "SelectableMediaInfoSubsets";

        private LantavoMediaInfoSubset _selectedMediaInfoSubset;
        public const string SelectedMediaInfoSubsetPropertyName = "SelectedMediaInfoSubset";

        private LantavoMediaSize _selectedSize;
        public const string SelectedSizePropertyName = "SelectedSize";

        public const string SelectableSizesPropertyName = "SelectableSizes";

        private bool _sizesEditable;
        public const string SizesEditablePropertyName = "SizesEditable";

        private bool _sizesVisible;
        /// <summary>
        /// The SizesStatic property reads and writes _sizesVisible and raises this name.
        /// </summary>
        public const string SizesStaticPropertyName = "SizesStatic";

        private string _errors;
        public const string ErrorsPropertyName = "Errors";

        private string _warnings;
        public const string WarningsPropertyName = "Warnings";

        #endregion Private/Protected Variables

        #region Public Functionality

        /// <summary>
        /// Assigned once by the constructor; every update method and handler reads the loaded media
        /// and state through it, so it must be set before any of them runs.
        /// </summary>
        public LantavoFeeder Feeder
        {
            get { return _feeder; }
            private set
            {
                if (_feeder != value)
                {
                    _feeder = value;
                    OnPropertyChanged(FeederPropertyName);
                }
            }
        }

        /// <summary>
        /// A change raises ComplyWithMediaTypePropertyName, which This_PropertyChanged answers by
        /// recomputing the selectable and selected media subsets.
        /// </summary>
        public bool ComplyWithMediaType
        {
            get { return _complyWithMediaType; }
            private set
            {
                if (_complyWithMediaType != value)
                {
                    _complyWithMediaType = value;
                    OnPropertyChanged(ComplyWithMediaTypePropertyName);
                }
            }
        }

        /// <summary>
        /// True only while the media id bidi's UpdateMode is ReadWrite; UpdateIsMediaChangeable
        /// recomputes it when that mode changes.
        /// </summary>
        public bool IsMediaChangeable
        {
            get { return _isMediaChangeable; }
            private set
            {
                if (_isMediaChangeable != value)
                {
                    _isMediaChangeable = value;
                    OnPropertyChanged(IsMediaChangeablePropertyName);
                }
            }
        }

        /// <summary>
        /// Represents the collection of selectable media type infos for a feeder.
        /// </summary>
        public ObservableCollection<LantavoMediaInfoSubset> SelectableMediaInfoSubsets
        {
            get { return _selectableMediaInfoSubsets; }
            // Each update assigns a fresh collection, so listeners see a property change for the
            // whole list rather than item changes.
            private set
            {
                if (_selectableMediaInfoSubsets != value)
                {
                    _selectableMediaInfoSubsets = value;
                    OnPropertyChanged(SelectableMediaInfoSubsetsPropertyName);
                }
            }
        }

        /// <summary>
        /// Represents the selected available media type infos for a feeder.
        /// </summary>
        public LantavoMediaInfoSubset SelectedMediaInfoSubset
        {
            get { return _selectedMediaInfoSubset; }
            // Public so a view can pick another subset; the pick reaches the feeder's media id
            // only through Cleanup(true). A later media id change on the feeder replaces it
            // through UpdateSelectedMediaInfoSubset.
            set
            {
                if (_selectedMediaInfoSubset != value)
                {
                    _selectedMediaInfoSubset = value;
                    OnPropertyChanged(SelectedMediaInfoSubsetPropertyName);
                }
            }
        }

        /// <summary>
        /// Holds either an entry of SelectableSizes or, when the loaded size Id is -3, a separate
        /// instance filled from the loaded size. It is null when the loaded Id matches neither
        /// case.
        /// </summary>
        public LantavoMediaSize SelectedSize
        {
            get { return _selectedSize; }
            set
            {
                if (_selectedSize != value)
                {
                    _selectedSize = value;
                    OnPropertyChanged(SelectedSizePropertyName);
                }
            }
        }

        /// <summary>
        /// NOTE: Do not change the observableCollection itself, instead work on its instance!
        /// </summary>
        public LantavoObservableCollection<LantavoMediaSize> SelectableSizes { get; private set; }

        public bool SizesEditable
        {
            get { return _sizesEditable; }
            private set
            {
                if (_sizesEditable != value)
                {
                    _sizesEditable = value;
                    OnPropertyChanged(SizesEditablePropertyName);
                }
            }
        }

        public bool SizesStatic
        {
            get { return _sizesVisible; }
            private set
            {
                if (_sizesVisible != value)
                {
                    _sizesVisible = value;
                    OnPropertyChanged(SizesStaticPropertyName);
                }
            }
        }

        /// <summary>
        /// Text of the feeder state's errors, "None" when there are none; it is recomputed on every
        /// state property change, as is Warnings.
        /// </summary>
        public string Errors
        {
            get { return _errors; }
            private set
            {
                if (_errors != value)
                {
                    _errors = value;
                    OnPropertyChanged(ErrorsPropertyName);
                }
            }
        }

        public string Warnings
        {
            get { return _warnings; }
            private set
            {
                if (_warnings != value)
                {
                    _warnings = value;
                    OnPropertyChanged(WarningsPropertyName);
                }
            }
        }

        /// <summary>
        /// Throws ArgumentNullException only for a null feeder; null subsets or sizes become empty
        /// lists. Order matters: Feeder is assigned before any update reads it, and the handlers
        /// are attached last.
        /// </summary>
        public LantavoFeederInfo(LantavoFeeder feeder, IList<LantavoMediaInfoSubset> availableMediaInfoSubsets, LantavoFeederInfoMediaRestorables restorables, IEnumerable<LantavoMediaSize> mediaSizes)
        {
            if (feeder == null)
            {
                throw new ArgumentNullException(nameof(feeder));
            }
            

            bool complyWithMediaType;
            string selectedMediaId;

            // Restorables take precedence over defaults, and a restored media id becomes the
            // preferred id for the first selection.
            if (restorables != null)
            {
                complyWithMediaType = restorables.ComplyWithMediaType;
                selectedMediaId = restorables.SelectedMediaId;
            }
            else
            {
                // Without restorables, comply defaults to false when the media type bidi is
                // ReadWrite and to true for any other mode, and no preferred id is given.
                if (feeder.LoadedMedia.MediaTypeBidi.UpdateMode == LantavoUpdateMode.ReadWrite)
                {
                    complyWithMediaType = false;
                }
                else
                {
                    complyWithMediaType = true;
                }
                selectedMediaId = null;
            }

            this.Feeder = feeder;
            this.ComplyWithMediaType = complyWithMediaType;

            this.UpdateIsMediaChangeable();
            this.SetAvailableMediaInfoSubsets(availableMediaInfoSubsets, selectedMediaId);

            this.SetAvailableMediaSizes(mediaSizes);
            this.UpdateMediaSizeEditableAndVisible();

            this.UpdateStateRelatedProperties();

            // Subscribing to its own event only now keeps the ComplyWithMediaType assignment above
            // from starting a media selection while _availableMediaInfoSubsets is still null.
            this.PropertyChanged += This_PropertyChanged;

            // These subscriptions let the loaded media and state objects hold references to this
            // instance until Cleanup removes them.
            this.Feeder.LoadedMedia.MediaIdBidi.PropertyChanged += MediaIdBidi_PropertyChanged;
            this.Feeder.LoadedMedia.MediaTypeBidi.PropertyChanged += MediaTypeBidi_PropertyChanged;
            this.Feeder.LoadedMedia.MediaSize.PropertyChanged += MediaSize_PropertyChanged;

            this.Feeder.State.PropertyChanged += State_PropertyChanged;
        }


        /// <summary>
        /// The snapshot holds the selected subset's media id string, or null when nothing is
        /// selected, plus the comply flag, ready for a later constructor call.
        /// </summary>
        public LantavoFeederInfoMediaRestorables Restorables()
        {
            return new LantavoFeederInfoMediaRestorables(
                selectedMediaId: this.SelectedMediaInfoSubset?.Identifier.GetMediaIdAsString(),
                complyWithMediaType: this.ComplyWithMediaType
                );
        }

        /// <summary>
        /// Replaces the candidate subsets without a preferred id, so FindCompatibleMedia receives
        /// the current selection's id as mediaId1 instead.
        /// </summary>
        public void SetAvailableMediaInfoSubsets(IList<LantavoMediaInfoSubset> availableMediaInfoSubsets)
        {
            this.SetAvailableMediaInfoSubsets(availableMediaInfoSubsets, mediaId: null);
        }

        /// <summary>
        /// Applies the selected media and size to the bidis if requested and
        /// detaches all change events.
        /// </summary>
        /// <returns>true if the media type or the media size has been changed</returns>
        public virtual bool Cleanup(bool applyChanges)
        {
            // With applyChanges false nothing is written and the result is false; only the
            // handlers are detached.
            bool changed = false;

            // The media id is written whenever a subset is selected, but the type fields only when
            // the type bidi accepts writes. The handlers are still attached here, so each write
            // also reaches the matching handler of this instance.
            if (applyChanges && this.SelectedMediaInfoSubset != null)
            {
                this.Feeder.LoadedMedia.MediaIdBidi.MediaId = this.SelectedMediaInfoSubset.Identifier.GetMediaIdAsString();

                if (this.Feeder.LoadedMedia.MediaTypeBidi.UpdateMode == LantavoUpdateMode.ReadWrite)
                {
                    // Only the type parameter decides changed. Both null, or the same text by
                    // ordinal comparison, means no change; null against empty, or any differing
                    // text, sets it.
                    if ((string.IsNullOrEmpty(this.Feeder.LoadedMedia.MediaTypeBidi.MediaTypeParameter) && !string.IsNullOrEmpty(this.SelectedMediaInfoSubset.MediaType.MediaTypeParameter)) ||
                        !string.Equals(this.Feeder.LoadedMedia.MediaTypeBidi.MediaTypeParameter, this.SelectedMediaInfoSubset.MediaType.MediaTypeParameter, StringComparison.Ordinal))
                    {
                        changed = true;
                    }

                    this.Feeder.LoadedMedia.MediaTypeBidi.MediaTypeParameter = this.SelectedMediaInfoSubset.MediaType.MediaTypeParameter;
                    this.Feeder.LoadedMedia.MediaTypeBidi.MediaSubTypeParameter = this.SelectedMediaInfoSubset.MediaType.MediaSubTypeParameter;

                    this.Feeder.LoadedMedia.MediaTypeBidi.MediaTypeName = this.SelectedMediaInfoSubset.MediaType.MediaTypeName;
                    this.Feeder.LoadedMedia.MediaTypeBidi.MediaTypeDisplayName = this.SelectedMediaInfoSubset.MediaType.MediaTypeDisplayName;
                }
            }

            // Size fields are copied one by one into the existing loaded size object instead of
            // replacing it, so the MediaSize_PropertyChanged subscription on that object stays in
            // effect.
            if (applyChanges && this.SelectedSize != null)
            {
                this.Feeder.LoadedMedia.MediaSize.CutType = this.SelectedSize.CutType;
                this.Feeder.LoadedMedia.MediaSize.DisplayName = this.SelectedSize.DisplayName;
                this.Feeder.LoadedMedia.MediaSize.X = this.SelectedSize.X;
                this.Feeder.LoadedMedia.MediaSize.Y = this.SelectedSize.Y;
                // changed is set when the printer specific ids differ ordinally, and always when
                // the loaded id is null.
                if (this.Feeder.LoadedMedia.MediaSize.PrinterSpecificId == null || !this.Feeder.LoadedMedia.MediaSize.PrinterSpecificId.Equals(this.SelectedSize.PrinterSpecificId, StringComparison.Ordinal))
                {
                    changed = true;
                }
                this.Feeder.LoadedMedia.MediaSize.PrinterSpecificId = this.SelectedSize.PrinterSpecificId;
                // Writing Id triggers MediaSize_PropertyChanged, which re-runs UpdateSelectedSize.
                // It comes last, so a custom selection merges the values just written, not the old ones.
                this.Feeder.LoadedMedia.MediaSize.Id = this.SelectedSize.Id;
            }

            // Removes every handler the constructor attached; after this the instance no longer
            // follows the feeder.
            this.PropertyChanged -= This_PropertyChanged;

            this.Feeder.LoadedMedia.MediaIdBidi.PropertyChanged -= MediaIdBidi_PropertyChanged;
            this.Feeder.LoadedMedia.MediaTypeBidi.PropertyChanged -= MediaTypeBidi_PropertyChanged;
            this.Feeder.LoadedMedia.MediaSize.PropertyChanged -= MediaSize_PropertyChanged;

            this.Feeder.State.PropertyChanged -= State_PropertyChanged;

            return changed;
        }

        #endregion Public Functionality

        #region Private/Protected Functionality

        /// <summary>
        /// Wraps the list, turning null into an empty array, and then recomputes the selection with
        /// mediaId as the preferred id when one is given.
        /// </summary>
        private void SetAvailableMediaInfoSubsets(IList<LantavoMediaInfoSubset> availableMediaInfoSubsets, string mediaId)
        {
            this._availableMediaInfoSubsets = new ReadOnlyCollection<LantavoMediaInfoSubset>(availableMediaInfoSubsets ?? Array.Empty<LantavoMediaInfoSubset>());
            this.UpdateMediaSelectionRelatedProperties(mediaId: mediaId);
        }

        /// <summary>
        /// Updates the selected mediaInfo after mediaId was changed
        /// </summary>
        private void UpdateSelectedMediaInfoSubset()
        {
            // Searches the full candidate list, not the filtered SelectableMediaInfoSubsets, by
            // the loaded media id.
            this.SelectedMediaInfoSubset = this._availableMediaInfoSubsets.FirstWithMediaIdOrDefault(mediaId: this.Feeder.LoadedMedia.MediaIdBidi.MediaId);
        }

        /// <summary>
        /// Updates the entire media info set depending on current mediaId and their options,
        /// e.g. after mediaType change or complyWithMediaType change etc.
        /// </summary>
        /// <param name="mediaId">if supplied, update the media info set concerning that input mediaId (e.g. recovery)</param>
        private void UpdateMediaSelectionRelatedProperties(string mediaId)
        {
            // The preferred id falls back from the given mediaId to the current selection's id.
            // The loaded media id, the comply flag and the loaded type and subtype parameters are
            // the other inputs, and both outputs replace the current properties.
            this._availableMediaInfoSubsets.FindCompatibleMedia(
                mediaId1: mediaId ?? this.SelectedMediaInfoSubset?.Identifier.GetMediaIdAsString(),
                mediaId2: this.Feeder.LoadedMedia.MediaIdBidi.MediaId,
                complyWithMediaType: this.ComplyWithMediaType,
                mediaTypeParameter: this.Feeder.LoadedMedia.MediaTypeBidi.MediaTypeParameter,
                mediaSubtypeParameter: this.Feeder.LoadedMedia.MediaTypeBidi.MediaSubTypeParameter,
                compatibleMediaInfoSubsets: out var selectableMediaInfoSubsets,
                chosenMediaInfoSubset: out var selectedMediaInfoSubset);

            this.SelectableMediaInfoSubsets = new ObservableCollection<LantavoMediaInfoSubset>(selectableMediaInfoSubsets);
            this.SelectedMediaInfoSubset = selectedMediaInfoSubset;
        }

        private void UpdateIsMediaChangeable()
        {
            this.IsMediaChangeable = this.Feeder.LoadedMedia.MediaIdBidi.UpdateMode == LantavoUpdateMode.ReadWrite;
        }

        /// <summary>
        /// Sets the available media sizes the feeder supports and updates the selected size.
        /// </summary>
        private void SetAvailableMediaSizes(IEnumerable<LantavoMediaSize> availableMediaSizes)
        {
            // SelectableSizes is an auto property that raises no PropertyChanged, so listeners
            // bound to the old collection are not told of this replacement.
            this.SelectableSizes = new LantavoObservableCollection<LantavoMediaSize>();

            if (availableMediaSizes != null)
            {
                // Keeps only the sizes for which the feeder's MediaSizePossible returns true.
                this.SelectableSizes.AddRange(availableMediaSizes.Where(this.Feeder.MediaSizePossible));
            }

            this.UpdateSelectedSize();
        }


        private void UpdateSelectedSize()
        {
            // The match is by Id alone, against the loaded size's Id.
            LantavoMediaSize result = this.SelectableSizes.FirstOrDefault(x => x.Id == Feeder.LoadedMedia.MediaSize.Id);

            if (result == null)
            {
                // Unknown size: take over the values of the loaded media size.
                if (this.Feeder.LoadedMedia.MediaSize.Id == -3)
                {
                    // A new instance is made when none exists or the current one is a list entry,
                    // so Merge never writes into an entry of SelectableSizes. An existing custom
                    // instance is reused and merged in place, without calling the setter again.
                    if (this.SelectedSize == null || this.SelectableSizes.Contains(this.SelectedSize))
                    {
                        this.SelectedSize = new LantavoMediaSize();
                    }
                    this.SelectedSize.Merge(this.Feeder.LoadedMedia.MediaSize);
                }
                else
                {
                    // Any other unmatched Id clears the selection.
                    this.SelectedSize = null;
                }
            }
            else
            {
                this.SelectedSize = result;
            }
        }

        private void UpdateMediaSizeEditableAndVisible()
        {
            // Both flags need an installed feeder. ReadWrite makes sizes editable, and
            // Construction or ReadOnly makes them static; any other mode, or an uninstalled
            // feeder, leaves both false.
            this.SizesEditable = this.Feeder.LoadedMedia.MediaSize.UpdateMode == LantavoUpdateMode.ReadWrite && this.Feeder.Installed.Installed;
            this.SizesStatic = (this.Feeder.LoadedMedia.MediaSize.UpdateMode == LantavoUpdateMode.Construction ||
                                this.Feeder.LoadedMedia.MediaSize.UpdateMode == LantavoUpdateMode.ReadOnly) && this.Feeder.Installed.Installed;
        }

        private void UpdateStateRelatedProperties()
        {
            // The None value gives the text "None"; any other value gives the enum's ToString
            // text. Errors follows the same rule below.
            if (this.Feeder.State.Warnings == LantavoFeederWarnings.None)
            {
                this.Warnings = "None";
            }
            else
            {
                this.Warnings = this.Feeder.State.Warnings.ToString();
            }

            if (this.Feeder.State.Errors == LantavoFeederErrors.None)
            {
                this.Errors = "None";
            }
            else
            {
                this.Errors = this.Feeder.State.Errors.ToString();
            }
        }

        #endregion Private/Protected Functionality

        #region Event Handling

        /// <summary>
        /// Virtual so a derived class can extend it. Only a ComplyWithMediaType change is acted on,
        /// and exceptions are traced and swallowed so they do not escape the event raise.
        /// </summary>
        protected virtual void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //checks if event has some null reference and if so traces an error
            if (e == null)
            {
                LantavoTracer.TraceError("{0} is null", nameof(e));
                return;
            }

            try
            {
                if (e.PropertyName == ComplyWithMediaTypePropertyName)
                {
                    this.UpdateMediaSelectionRelatedProperties(null);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// A MediaId change re-picks the selected subset by id, and an UpdateMode change
        /// re-evaluates IsMediaChangeable; other properties are ignored.
        /// </summary>
        private void MediaIdBidi_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(LantavoMediaIdBidi.MediaId))
                {
                    this.UpdateSelectedMediaInfoSubset();
                }
                else if (e.PropertyName == nameof(LantavoMediaIdBidi.UpdateMode))
                {
                    this.UpdateIsMediaChangeable();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// An Id change re-picks the selected size, and an UpdateMode change recomputes the two
        /// size flags; changes to X, Y or other fields are ignored.
        /// </summary>
        private void MediaSize_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(LantavoMediaSize.Id))
                {
                    this.UpdateSelectedSize();
                }
                else if (e.PropertyName == nameof(LantavoMediaSize.UpdateMode))
                {
                    this.UpdateMediaSizeEditableAndVisible();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// A change to either parameter refilters the selectable subsets; changes to the type name
        /// fields are ignored.
        /// </summary>
        private void MediaTypeBidi_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(LantavoMediaTypeBidi.MediaTypeParameter) ||
                    e.PropertyName == nameof(LantavoMediaTypeBidi.MediaSubTypeParameter))
                {
                    this.UpdateMediaSelectionRelatedProperties(null);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Any state property change, whatever its name, recomputes both texts.
        /// </summary>
        private void State_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                this.UpdateStateRelatedProperties();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raise is called on the event delegate, and both overloads pass this instance as sender.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged.Raise(this, e);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion Event Handling
    }

    /// <summary>
    /// Immutable carrier between Restorables() and the constructor; SelectedMediaId may be null.
    /// </summary>
    public sealed class LantavoFeederInfoMediaRestorables
    {
        public string SelectedMediaId { get; private set; }

        public bool ComplyWithMediaType { get; private set; }

        public LantavoFeederInfoMediaRestorables(string selectedMediaId, bool complyWithMediaType)
        {
            this.SelectedMediaId = selectedMediaId;
            this.ComplyWithMediaType = complyWithMediaType;
        }
    }
}
