using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Preview of a job page image with its first job area as the selectable area. Rotation is kept
    /// in sync three ways: the page's user rotation, PageRotation and the viewer's rotation.
    /// </summary>
    public class LantavoJobPageViewerControl : UserControl
    {
        private LantavoViewer aoiViewer;

        #region dependency properties
        /// <summary>
        /// The job page dependency property.
        /// </summary>
        public static readonly DependencyProperty JobPageProperty = VelbeNia.RegisterDependencyProperty(
            (LantavoJobPageViewerControl x) => x.JobPage, null, false, JobPagePropertyChangedCallback);
        /// <summary>
        /// The page rotation dependency property.
        /// </summary>
        public static readonly DependencyProperty PageRotationProperty = VelbeNia.RegisterDependencyProperty(
            (LantavoJobPageViewerControl x) => x.PageRotation, LantavoRotation.DeviceDefault, true, PageRotationPropertyChangedCallback);
        /// <summary>
        /// The viewer rotation dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewerRotationProperty = VelbeNia.RegisterDependencyProperty(
            (LantavoJobPageViewerControl x) => x.ViewerRotation, LantavoRotation.Left, true, ViewerRotationPropertyChangedCallback);
        /// <summary>
        /// The zoom factor dependency property.
        /// </summary>
        public static readonly DependencyProperty ZoomFactorProperty = VelbeNia.RegisterDependencyProperty(
            (LantavoJobPageViewerControl x) => x.ZoomFactor, 1.0d, true, null);
        /// <summary>
        /// The aoi selectable dependency property.
        /// </summary>
        public static readonly DependencyProperty AoiSelectableProperty = VelbeNia.RegisterDependencyProperty(
            (LantavoJobPageViewerControl x) => x.AoiSelectable, true, true, null);

        public LantavoJobPage JobPage
        {
            get { return (LantavoJobPage)GetValue(JobPageProperty); }
            set { SetValue(JobPageProperty, value); }
        }

        public LantavoRotation PageRotation
        {
            get { return (LantavoRotation)GetValue(PageRotationProperty); }
            set { SetValue(PageRotationProperty, value); }
        }

        public LantavoRotation ViewerRotation
        {
            get { return (LantavoRotation)GetValue(ViewerRotationProperty); }
            set { SetValue(ViewerRotationProperty, value); }
        }

        public double ZoomFactor
        {
            get { return (double)GetValue(ZoomFactorProperty); }
            set { SetValue(ZoomFactorProperty, value); }
        }

        public bool AoiSelectable
        {
            get { return (bool)GetValue(AoiSelectableProperty); }
            set { SetValue(AoiSelectableProperty, value); }
        }
        #endregion

        /// <summary>
        /// Relative coordinates: origin 0,0 and size 1,1 cover the whole page.
        /// </summary>
        private static readonly LantavoRelativeRectangle _MaxAreaRectangle = new LantavoRelativeRectangle(0, 0, 1, 1);
        private static readonly Brush _ViewerAoiOuterBrush = VelbeNia.NewSolidColorBrush("#404092D9");

        /// <summary>
        /// Copy of the first area's rectangle, taken each time JobPage changes. RestoreAoi returns
        /// to it. Null when the page has no area, and then restore does nothing.
        /// </summary>
        private LantavoRelativeRectangle _backupAreaRectangle;
        /// <summary>
        /// Guards against the loop PageRotation → ViewerRotation → PageRotation, since each
        /// property's change callback sets the other.
        /// </summary>
        private bool _alreadyUpdatingRotation;

        public LantavoJobPageViewerControl()
            : base()
        {
            InitializeComponent();
            _backupAreaRectangle = null;
            _alreadyUpdatingRotation = false;
            AssignPropertiesAndSetBindings();
        }

        /// <summary>
        /// Zooms so that the full image is shown.
        /// </summary>
        public void ZoomFull()
        {
            //-1 == Always show full image.
            aoiViewer.ZoomLevel = -1;
        }

        /// <summary>
        /// Reapplies the viewer rotation. Use this after the page's effective rotation changes
        /// while user rotation is DeviceDefault, which no property callback here catches.
        /// </summary>
        public void RotateEffective()
        {
            UpdateViewerRotation();
        }

        /// <summary>
        /// Overwrites the first area in place with the full page. The backup is untouched, so
        /// RestoreAoi can undo this.
        /// </summary>
        public void MaximizeAoi()
        {
            SetAreaRectangle(_MaxAreaRectangle);
        }

        public void RestoreAoi()
        {
            SetAreaRectangle(_backupAreaRectangle);
        }

        private void InitializeComponent()
        {
            aoiViewer = new LantavoViewer();
            Content = aoiViewer;
        }

        private void AssignPropertiesAndSetBindings()
        {
            aoiViewer.AoiOuterBrush = _ViewerAoiOuterBrush;
            // All area bindings use JobAreas[0]. Only the first area is shown or edited. A page
            // without areas leaves the binding paths unresolved.
            aoiViewer.SetBinding(
                LantavoViewer.ImageSourceProperty, JobPageBinding("SimplePreviewPath", false));
            aoiViewer.SetBinding(
                LantavoViewer.RelativeXProperty, JobPageBinding("JobAreas[0].Rectangle.Position.Left", true));
            aoiViewer.SetBinding(
                LantavoViewer.RelativeYProperty, JobPageBinding("JobAreas[0].Rectangle.Position.Top", true));
            aoiViewer.SetBinding(
                LantavoViewer.RelativeWidthProperty, JobPageBinding("JobAreas[0].Rectangle.Size.Width", true));
            aoiViewer.SetBinding(
                LantavoViewer.RelativeHeightProperty, JobPageBinding("JobAreas[0].Rectangle.Size.Height", true));
            // Two-way, so a rotation made in the viewer flows back through ViewerRotation into
            // PageRotation and then to the job page.
            aoiViewer.SetBinding(
                LantavoViewer.RotationProperty, OwnBinding("ViewerRotation", true));
            aoiViewer.SetBinding(
                LantavoViewer.ZoomLevelProperty, OwnBinding("ZoomFactor", true));
            aoiViewer.SetBinding(
                LantavoViewer.ShowAoiProperty, OwnBinding("AoiSelectable", true));
        }

        ///<summary>The job page changed callback.</summary>
        private static void JobPagePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LantavoJobPageViewerControl item = d as LantavoJobPageViewerControl;
            if (item != null)
            {
                LantavoJobPage oldJobPage = e.OldValue as LantavoJobPage;
                if (oldJobPage != null)
                {
                    oldJobPage.PropertyChanged -= item.JobPage_PropertyChanged;
                }
                LantavoJobPage newJobPage = e.NewValue as LantavoJobPage;
                if (newJobPage != null)
                {
                    newJobPage.PropertyChanged += item.JobPage_PropertyChanged;
                }
                // Runs on every change, including to null, so the backup is reset when the page is
                // removed.
                item.HandleJobPageChanged();
            }
        }

        ///<summary>The page rotation changed callback.</summary>
        private static void PageRotationPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LantavoJobPageViewerControl item = d as LantavoJobPageViewerControl;
            if (item != null)
            {
                item.HandlePageRotationChanged();
            }
        }

        ///<summary>The viwer rotation changed callback.</summary>
        private static void ViewerRotationPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LantavoJobPageViewerControl item = d as LantavoJobPageViewerControl;
            if (item != null)
            {
                item.HandleViewerRotationChanged();
            }
        }

        private void JobPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            if (e.PropertyName == "UnitaryUserRotation")
            {
                HandleUserRotationChanged();
            }
        }

        /// <summary>
        /// Handles a change of JobPage.
        /// </summary>
        private void HandleJobPageChanged()
        {
            // The backup must come before rotation handling, so it holds the area as loaded,
            // before any edits.
            BackupAreaRectangle();
            HandleUserRotationChanged();
        }

        /// <summary>
        /// Handles a change of the job's user rotation.
        /// Updates the internal page rotation accordingly.
        /// </summary>
        private void HandleUserRotationChanged()
        {
            // The inequality check avoids setting PageRotation again to the same value and
            // re-running its callback.
            if ((JobPage != null) && (JobPage.UnitaryUserRotation != PageRotation))
            {
                PageRotation = JobPage.UnitaryUserRotation;
            }
            else if (JobPage != null)
            {
                UpdateViewerRotation();
            }
        }

        /// <summary>
        /// Handles a change of the internal internal page rotation.
        /// Sets the job's user rotation accordingly and adjusts the viewer's rotation.
        /// </summary>
        private void HandlePageRotationChanged()
        {
            if ((JobPage != null) && (JobPage.UnitaryUserRotation != PageRotation))
            {
                JobPage.UnitaryUserRotation = PageRotation;
            }
            UpdateViewerRotation();
        }

        /// <summary>
        /// Handles a change of viewer rotation.
        /// Updates page rotation, if it's different.
        /// </summary>
        private void HandleViewerRotationChanged()
        {
            UpdatePageRotation();
        }

        private void UpdatePageRotation()
        {
            if (!_alreadyUpdatingRotation)
            {
                _alreadyUpdatingRotation = true;
                PageRotation = ViewerRotation;
                _alreadyUpdatingRotation = false;
            }
        }

        /// <summary>
        /// Updates viewer rotation using page rotation.
        /// </summary>
        private void UpdateViewerRotation()
        {
            if (!_alreadyUpdatingRotation)
            {
                _alreadyUpdatingRotation = true;
                // With user rotation DeviceDefault, the viewer shows the page's effective rotation
                // rather than DeviceDefault itself. Any other value is shown as it is.
                ViewerRotation = (JobPage != null)
                    && (JobPage.UnitaryUserRotation == LantavoRotation.DeviceDefault)
                    ? JobPage.UnitaryEffectiveRotation : PageRotation;
                _alreadyUpdatingRotation = false;
            }
        }

        /// <summary>
        /// Backups the area rectangle.
        /// </summary>
        private void BackupAreaRectangle()
        {
            //Don't use area rectangle property to get rectangle here. The property doesn't
            //exist until the current job file has been edited. But for the following restore
            //we need existence. Use first area's rectangle instead.
            _backupAreaRectangle = null;
            if (JobPage != null)
            {
                // The first area's rectangle is copied, not referenced, so later edits through the
                // bindings do not change the backup.
                LantavoJobArea area = JobPage.JobAreas.FirstOrDefault();
                if ((area != null) && (area.Rectangle != null))
                {
                    _backupAreaRectangle = new LantavoRelativeRectangle(area.Rectangle);
                }
            }
        }

        /// <summary>
        /// Sets the area rectangle.
        /// </summary>
        /// <param name="rectangle">The rectangle.</param>
        private void SetAreaRectangle(LantavoRelativeRectangle rectangle)
        {
            if ((JobPage != null) && (rectangle != null))
            {
                LantavoJobArea area = JobPage.JobAreas.FirstOrDefault();
                //Property "AreaRectangle" doesn't exist until the current job file has been edited.
                //Don't use the property for restore.
                if ((area != null) && (area.Rectangle != null))
                {
                    // Values are copied into the existing rectangle object, so the viewer bindings
                    // on JobAreas[0].Rectangle stay attached and show the new values.
                    area.Rectangle.CopyContentFrom(rectangle);
                }
            }
        }

        /// <summary>
        /// Generates a data binding for a property in this class (the default data source).
        /// </summary>
        private Binding OwnBinding(string path, bool twoWay)
        {
            return new Binding(path)
            {
                Source = this,
                Mode = twoWay ? BindingMode.TwoWay : BindingMode.OneWay
            };
        }
        /// <summary>
        /// Generates a data binding for a property in a member of this class.
        /// </summary>
        private Binding JobPageBinding(string path, bool twoWay)
        {
            return JobPageBinding(path, twoWay, null, null);
        }
        /// <summary>
        /// Generates a data binding for a property in a member of this class,
        /// with converter and converter parameter.
        /// </summary>
        private Binding JobPageBinding(string path, bool twoWay, IValueConverter converter, object parameter)
        {
            // The path is rooted at this control's JobPage, so bindings follow page swaps without
            // rebinding.
            return new Binding("JobPage." + path)
            {
                Source = this,
                Mode = twoWay ? BindingMode.TwoWay : BindingMode.OneWay,
                Converter = converter,
                ConverterParameter = parameter
            };
        }
    }
}
