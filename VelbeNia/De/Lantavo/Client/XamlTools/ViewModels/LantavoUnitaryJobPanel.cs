/*
 * A view model that mirrors one LantavoJobPanel model object and its LantavoUnitaryJobPage as
 * bindable properties: copies, unitary-active state, output rotation and the panel rectangle. The
 * constructor takes a snapshot of these values from the model. Later, UpdateAsync recomputes only
 * the values for the given change category and assigns them through
 * LantavoDispatcherHelper.RunNormalPriorityAsync. The class also listens to its own
 * PropertyChanged event, so edits to Copies or UnitaryActive are written back to the model on a
 * background task. The _updating flags mark assignments that came from the model, so those are not
 * echoed back.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using CommunityToolkit.Mvvm.Messaging;

namespace De.Lantavo.Client.XamlTools.ViewModels {
    public class LantavoUnitaryJobPanel : INotifyPropertyChanged, IDisposable {
        #region Properties

        #region UnitaryActive

        /// <summary>
        /// Set only by UpdateUnitaryActive, and only while it assigns UnitaryActive. While it is
        /// set, the PropertyChanged handler does not propagate the model-derived value back into
        /// ModelJobPanel.
        /// </summary>
        private bool _updatingUnitaryActive;
        public static readonly string UnitaryActivePropertyName = nameof(UnitaryActive);
        private LantavoProcessState _unitaryActive;

        public LantavoProcessState UnitaryActive {
            get => _unitaryActive;
            set {
                if (_unitaryActive != value) {
                    _unitaryActive = value;

                    OnPropertyChanged(UnitaryActivePropertyName);
                }
            }
        }

        #endregion

        #region Left

        public static readonly string LeftPropertyName = nameof(Left);
        private double _left;

        public double Left {
            get => _left;
            private set {
                if (_left != value) {
                    _left = value;

                    OnPropertyChanged(LeftPropertyName);
                }
            }
        }

        #endregion

        #region Top

        public static readonly string TopPropertyName = nameof(Top);
        private double _top;

        public double Top {
            get => _top;
            private set {
                if (_top != value) {
                    _top = value;

                    OnPropertyChanged(TopPropertyName);
                }
            }
        }

        #endregion

        #region Height

        public static readonly string HeightPropertyName = nameof(Height);
        private double _height;

        public double Height {
            get => _height;
            private set {
                if (_height != value) {
                    _height = value;

                    OnPropertyChanged(HeightPropertyName);
                }
            }
        }

        #endregion

        #region Width

        public static readonly string WidthPropertyName = nameof(Width);
        private double _width;

        public double Width {
            get => _width;
            private set {
                if (_width != value) {
                    _width = value;

                    OnPropertyChanged(WidthPropertyName);
                }
            }
        }

        #endregion

        #region OutputRotation

        public static readonly string OutputRotationPropertyName = nameof(OutputRotation);
        private LantavoRotation _outputRotation;

        public LantavoRotation OutputRotation {
            get => _outputRotation;
            private set {
                if (_outputRotation != value) {
                    _outputRotation = value;

                    OnPropertyChanged(OutputRotationPropertyName);
                }
            }
        }

        #endregion

        #region Copies

        public static readonly string CopiesPropertyName = nameof(Copies);
        /// <summary>
        /// Set only by UpdateUnitaryCopies while it copies ModelJobPanel.Copies in. While it is
        /// set, the handler does not write that value back to the model.
        /// </summary>
        private bool _updatingCopies;
        private int _copies;

        public int Copies {
            get => _copies;
            set {
                if (_copies != value) {
                    _copies = value;
                    OnPropertyChanged(CopiesPropertyName);
                }
            }
        }

        #endregion

        #region UnitaryJobPage

        public LantavoUnitaryJobPage UnitaryJobPage { get; private set; }

        #endregion

        #region ModelJobPanel

        public LantavoJobPanel ModelJobPanel { get; private set; }

        #endregion

        private bool _disposed;
        #endregion

        public LantavoUnitaryJobPanel(LantavoJobPanel jobPanel, LantavoUnitaryJobPage unitaryJobPage) {
            ModelJobPanel = jobPanel ?? throw new ArgumentNullException(nameof(jobPanel));
            UnitaryJobPage = unitaryJobPage ?? throw new ArgumentNullException(nameof(unitaryJobPage));

            Copies = ModelJobPanel?.Copies ?? -1;
            UnitaryActive = CalculateUnitaryActive();
            OutputRotation = CalculateOutputRotation();

            // A null result, when the instance is disposed or the model has no Rectangle, yields
            // zeros for all four coordinates.
            var p = CalculatePanelSizeAndPosition();
            Left = p?.Left ?? 0;
            Top = p?.Top ?? 0;
            Width = p?.Width ?? 0;
            Height = p?.Height ?? 0;

            // The handler is attached only after the initial values are set, so the assignments
            // above never write back into the model.
            PropertyChanged += LantavoUnitaryJobPanel_PropertyChanged;
        }

        private void LantavoUnitaryJobPanel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            try {
                switch (e.PropertyName) {
                    case nameof(Copies):
                        // Only positive counts reach the model, so 0 or the -1 fallback is never
                        // stored. The inequality check skips writes when the value already came
                        // from the model.
                        if (!_disposed && (ModelJobPanel != null) && !_updatingCopies && Copies > 0) {
                            if (ModelJobPanel.Copies != Copies) {
                                // The model write and the page update run in order inside the same
                                // task, so the page is updated after the new copy count is stored.
                                Task.Run(() => {
                                    ModelJobPanel.Copies = Copies;
                                    UnitaryJobPage.UpdateAsync(LantavoJobChangeCategory.UnitaryCopies).WaitNot();
                                });
                            }
                        }
                        break;
                    case nameof(UnitaryActive):
                        if (!_disposed && (ModelJobPanel != null) && !_updatingUnitaryActive) {
                            // Only concrete states are pushed to the panel's job objects. Mixed,
                            // which CalculateUnitaryActive returns for a missing or empty
                            // collection, and None are ignored.
                            if ((UnitaryActive != LantavoProcessState.Mixed) && (UnitaryActive != LantavoProcessState.None)) {
                                Task.Run(() => {
                                    ModelJobPanel.PropagateUnitaryActive(UnitaryActive);

                                    UnitaryJobPage.UpdateAsync(LantavoJobChangeCategory.UnitaryActive).WaitNot();
                                    // The message key falls back to Guid.Empty when any link from
                                    // panel to job item is null.
                                    WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(ModelJobPanel?.JobArea?.JobPage?.JobFile?.JobItem?.JobKey ?? Guid.Empty, LantavoJobChangeCategory.UnitaryActive, LantavoJobChangeRange.Any));
                                });
                            }
                        }
                        break;
                }
            }
            catch (Exception exc) {
                // This catch covers only the synchronous part of the handler. Exceptions thrown
                // inside the Task.Run bodies are not traced here.
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// With no category given, this does a full refresh of every property.
        /// </summary>
        public async Task UpdateAsync() {
            await UpdateUnitaryJobPanel(LantavoJobChangeCategory.UnitaryJobPage).ConfigureAwait(false);
        }

        public async Task UpdateAsync(LantavoJobChangeCategory updateCategory) {
            await UpdateUnitaryJobPanel(updateCategory).ConfigureAwait(false);
        }

        /// <summary>
        /// Any category not listed below falls through and changes nothing.
        /// </summary>
        private async Task UpdateUnitaryJobPanel(LantavoJobChangeCategory updateCategory) {
            switch (updateCategory) {
                case LantavoJobChangeCategory.UnitaryCopies:
                    await UpdateUnitaryCopies().ConfigureAwait(false);
                    break;
                case LantavoJobChangeCategory.UnitaryJobPage:
                    // All values are computed on the calling thread before dispatch, and only the
                    // assignments run on the dispatcher. This Copies assignment is not guarded by
                    // _updatingCopies. The handler still skips it because the value equals
                    // ModelJobPanel.Copies.
                    var copies = ModelJobPanel?.Copies ?? -1;
                    var unitaryActive = CalculateUnitaryActive();
                    var outputRotation = CalculateOutputRotation();
                    var panelSizeAndPosition = CalculatePanelSizeAndPosition();

                    await LantavoDispatcherHelper.RunNormalPriorityAsync(() => {
                        Copies = copies;
                        UnitaryActive = unitaryActive;
                        OutputRotation = outputRotation;
                        Left = panelSizeAndPosition?.Left ?? 0;
                        Top = panelSizeAndPosition?.Top ?? 0;
                        Width = panelSizeAndPosition?.Width ?? 0;
                        Height = panelSizeAndPosition?.Height ?? 0;
                    }).ConfigureAwait(false);
                    break;
                case LantavoJobChangeCategory.UnitaryOutputRotation:
                    await UpdateOutputRotation().ConfigureAwait(false);
                    break;
                case LantavoJobChangeCategory.UnitarySizeAndPosition:
                    await UpdatePanelSize().ConfigureAwait(false);
                    break;
                case LantavoJobChangeCategory.UnitaryActive:
                    await UpdateUnitaryActive().ConfigureAwait(false);
                    break;
            }
        }

        /// <summary>
        /// Returns Mixed when there is no panel or the JobObjects collection is null or empty. It
        /// also returns Mixed when the collection extension throws ArgumentNullException.
        /// </summary>
        private LantavoProcessState CalculateUnitaryActive() {
            var result = LantavoProcessState.Mixed;

            try {
                var collection = ModelJobPanel?.JobObjects;

                if ((collection != null) && collection.Any()) {
                    result = collection.CalculateUnitaryActive();
                }
            }
            catch (ArgumentNullException) { }

            return result;
        }

        private async Task UpdateUnitaryActive() {
            var unitaryActive = CalculateUnitaryActive();

            await LantavoDispatcherHelper.RunNormalPriorityAsync(() => {
                // Setting the property raises PropertyChanged, which runs the handler
                // synchronously within this lambda. The handler therefore sees the flag as true,
                // and it is reset right after.
                _updatingUnitaryActive = true;

                UnitaryActive = unitaryActive;

                _updatingUnitaryActive = false;
            }).ConfigureAwait(false);
        }

        private async Task UpdateUnitaryCopies() {
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() => {
                // Dispose sets ModelJobPanel to null, so this check keeps a queued dispatcher call
                // from reading it afterwards.
                if (!_disposed) {
                    _updatingCopies = true;

                    // This assignment is the reverse of the handler's Copies path: model to view
                    // model instead of view model to model.
                    Copies = ModelJobPanel.Copies;

                    _updatingCopies = false;
                }
            }).ConfigureAwait(false);
        }

        private async Task UpdateOutputRotation() {
            // The rotation is read before dispatch. It comes from the job area's effective scaling
            // placement, not from the panel itself.
            var outputRotation = CalculateOutputRotation();

            await LantavoDispatcherHelper.RunNormalPriorityAsync(() => OutputRotation = outputRotation).ConfigureAwait(false);
        }

        private LantavoRotation CalculateOutputRotation() {
            // Returns the default rotation when the panel, area or placement is missing.
            return ModelJobPanel?.JobArea?.EffectiveScalingPlacement?.OutputRotation ?? default(LantavoRotation);
        }

        /// <summary>
        /// Returns null when there is no Rectangle or the instance is disposed. Otherwise it
        /// returns a tuple, so a rectangle at position (10, 20) with size 100×50 gives (10, 20,
        /// 100, 50).
        /// </summary>
        private (double Left, double Top, double Width, double Height)? CalculatePanelSizeAndPosition() {
            var rec = ModelJobPanel?.Rectangle;

            return ((rec != null) && !_disposed) ? (rec.Position.Left, rec.Position.Top, rec.Size.Width, rec.Size.Height) : ((double, double, double, double)?)null;
        }

        private async Task UpdatePanelSize() {
            // Every caller maps a null result to zeros, so a disposed panel collapses to an empty
            // rectangle at the origin.
            var panelSizeAndPosition = CalculatePanelSizeAndPosition();

            await LantavoDispatcherHelper.RunNormalPriorityAsync(() => {
                Left = panelSizeAndPosition?.Left ?? 0;
                Top = panelSizeAndPosition?.Top ?? 0;
                Width = panelSizeAndPosition?.Width ?? 0;
                Height = panelSizeAndPosition?.Height ?? 0;
            }).ConfigureAwait(false);
        }

        #region Property Changed

        /// <summary>
        /// Raised by every property setter below, and only when the value changes. This class also
        /// subscribes to it for the write-back logic.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs e) {
            PropertyChanged.Raise(this, e);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// The flag is set whether or not disposing is true. Only the disposing path unhooks the
        /// handler and releases the model references. Calling it again has no effect.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!_disposed) {
                if (disposing) {
                    PropertyChanged -= LantavoUnitaryJobPanel_PropertyChanged;

                    // After these are cleared, the Calculate methods fall back to their defaults
                    // and the handler's null checks stop any further writes to the model.
                    ModelJobPanel = null;
                    UnitaryJobPage = null;
                }

                _disposed = true;
            }
        }

        public void Dispose() {
            // The public entry point always takes the managed path, which detaches the
            // self-subscription before the references are dropped.
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
