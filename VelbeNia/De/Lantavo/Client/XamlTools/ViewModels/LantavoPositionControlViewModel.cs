/*
 * Holds the position settings of a stamp: four border distances, an anchor from a fixed set of
 * nine and a rotation angle. These are copied to and from a LantavoStampSetting and checked by
 * CheckDataOfViewModel. Whenever the anchor changes, the four border enabled flags are derived
 * from it again through the IsAnchorPage* extensions. The view model also keeps a job info holder
 * for the current job and builds SimpleJobPages from its non-placeholder job pages on the
 * dispatcher. Selecting a simple page maps it back to the holder's unitary job page, also on the
 * dispatcher. Cleanup releases the holder and the self subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

using CommunityToolkit.Mvvm.Input;

using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common.Helpers;
using De.Lantavo.Client.Common.Validation;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;

using Ninject;


namespace De.Lantavo.Client.XamlTools.ViewModels
{
    public class LantavoPositionControlViewModel : LantavoJobAwareViewModelBase
    {
        /// <summary>
        /// These defaults are used both by the constructor and when CopyDataToViewModelFromSetting
        /// receives null.
        /// </summary>
        private const double InitialBorder = 0;
        private const double InitialAngle = 0;
        private const LantavoAnchorPage InitialAnchor = LantavoAnchorPage.Center;


        #region StampImagePropertyName

        public const string StampImagePropertyName = nameof(StampImage);

        
        private ImageSource? _stampImage;

        #endregion

        #region BorderLeftPropertyName

        public const string BorderLeftPropertyName = nameof(BorderLeft);


        private double _borderLeft;

        #endregion

        #region BorderLeftIsEnabledPropertyName

        public const string BorderLeftIsEnabledPropertyName = nameof(BorderLeftIsEnabled);


        /// <summary>
        /// The enabled flags have private setters and change only in the constructor and in
        /// UpdateBorderEnabledFlags, so the UI cannot set them.
        /// </summary>
        private bool _borderLeftIsEnabled;

        #endregion

        #region BorderRightPropertyName

        public const string BorderRightPropertyName = nameof(BorderRight);


        private double _borderRight;

        #endregion

        #region BorderRightIsEnabledPropertyName

        public const string BorderRightIsEnabledPropertyName = nameof(BorderRightIsEnabled);


        private bool _borderRightIsEnabled;

        #endregion

        #region BorderBottomPropertyName

        public const string BorderBottomPropertyName = nameof(BorderBottom);


        private double _borderBottom;

        #endregion

        #region BorderBottomIsEnabledPropertyName

        public const string BorderBottomIsEnabledPropertyName = nameof(BorderBottomIsEnabled);


        private bool _borderBottomIsEnabled;

        #endregion

        #region BorderTopPropertyName

        public const string BorderTopPropertyName = nameof(BorderTop);


        private double _borderTop;

        #endregion

        #region BorderTopIsEnabledPropertyName

        public const string BorderTopIsEnabledPropertyName = nameof(BorderTopIsEnabled);

        
        private bool _borderTopIsEnabled;

        #endregion

        #region AnchorPropertyName

        public const string AnchorPropertyName = nameof(Anchor);


        private LantavoAnchorPage _anchor;

        #endregion

        #region AnglePropertyName

        public const string AnglePropertyName = nameof(Angle);

        
        private double _angle;

        #endregion

        #region JobInfoHolderPropertyName

        public const string JobInfoHolderPropertyName = nameof(JobInfoHolder);

        
        private LantavoJobInfoHolderWithSelectedJobPage _jobInfoHolder;

        #endregion


        /// <summary>
        /// Set once from the constructor argument; nothing else in this class reads it.
        /// </summary>
        public string PositionGroupName
        {
            get;
            private set;
        }


        public ImageSource? StampImage
        {
            get
            {
                return this._stampImage;
            }
            set
            {
                if (this._stampImage != value)
                {
                    this._stampImage = value;

                    OnPropertyChanged(StampImagePropertyName);
                }
            }
        }


        /// <summary>
        /// The setter accepts negative values; they are rejected only by CheckDataOfViewModel.
        /// </summary>
        public double BorderLeft
        {
            get => this._borderLeft;
            set
            {
                if (this._borderLeft == value)
                {
                    return;
                }

                this._borderLeft = value;

                OnPropertyChanged(BorderLeftPropertyName);
            }
        }


        public bool BorderLeftIsEnabled
        {
            get => this._borderLeftIsEnabled;
            private set
            {
                if (this._borderLeftIsEnabled != value)
                {
                    this._borderLeftIsEnabled = value;

                    OnPropertyChanged(BorderLeftIsEnabledPropertyName);
                }
            }
        }

        
        public double BorderRight
        {
            get => this._borderRight;
            set
            {
                if (this._borderRight == value)
                {
                    return;
                }

                this._borderRight = value;

                OnPropertyChanged(BorderRightPropertyName);
            }
        }


        public bool BorderRightIsEnabled
        {
            get => this._borderRightIsEnabled;
            private set
            {
                if (this._borderRightIsEnabled != value)
                {
                    this._borderRightIsEnabled = value;

                    OnPropertyChanged(BorderRightIsEnabledPropertyName);
                }
            }
        }


        public double BorderBottom
        {
            get => this._borderBottom;
            set
            {
                if (this._borderBottom == value)
                {
                    return;
                }

                this._borderBottom = value;

                OnPropertyChanged(BorderBottomPropertyName);
            }
        }


        public bool BorderBottomIsEnabled
        {
            get => this._borderBottomIsEnabled;
            private set
            {
                if (this._borderBottomIsEnabled != value)
                {
                    this._borderBottomIsEnabled = value;

                    OnPropertyChanged(BorderBottomIsEnabledPropertyName);
                }
            }
        }


        public double BorderTop
        {
            get => this._borderTop;
            set
            {
                if (this._borderTop == value)
                {
                    return;
                }

                this._borderTop = value;

                OnPropertyChanged(BorderTopPropertyName);
            }
        }


        public bool BorderTopIsEnabled
        {
            get => this._borderTopIsEnabled;
            private set
            {
                if (this._borderTopIsEnabled != value)
                {
                    this._borderTopIsEnabled = value;

                    OnPropertyChanged(BorderTopIsEnabledPropertyName);
                }
            }
        }


        /// <summary>
        /// Nine anchors listed row by row from TopLeft to BottomRight. None is not among them, and
        /// CheckDataOfViewModel rejects it.
        /// </summary>
        public IEnumerable<LantavoAnchorPage> Anchors
        {
            get;
        }


        /// <summary>
        /// The Anchor notification is raised first, then each enabled flag that changes raises its
        /// own.
        /// </summary>
        public LantavoAnchorPage Anchor
        {
            get => this._anchor;
            set
            {
                if (this._anchor != value)
                {
                    this._anchor = value;

                    OnPropertyChanged(AnchorPropertyName);

                    UpdateBorderEnabledFlags();
                }
            }
        }


        /// <summary>
        /// The setter neither clamps the value nor checks the 0 to 360 range, and
        /// CheckDataOfViewModel does not test Angle either.
        /// </summary>
        [LantavoResourceKey(typeof(LantavoStampPreset), "Setting.Angle")]
        [LantavoMinCountInclusive(0)]
        [LantavoMaxCountInclusive(360)]
        public double Angle
        {
            get => this._angle;
            set
            {
                if (this._angle != value)
                {
                    this._angle = value;

                    OnPropertyChanged(AnglePropertyName);
                }
            }
        }


        public LantavoJobInfoHolderWithSelectedJobPage JobInfoHolder
        {
            get => this._jobInfoHolder;
            protected set
            {
                if (this._jobInfoHolder == value)
                {
                    return;
                }

                this._jobInfoHolder = value;

                OnPropertyChanged(JobInfoHolderPropertyName);
            }
        }


        /// <summary>
        /// Filled on the dispatcher after construction, so it is empty right after the constructor
        /// returns.
        /// </summary>
        public ObservableCollection<LantavoSimpleJobPage> SimpleJobPages
        {
            get;
        }

        #region SelectedSimpleJobPagePropertyName

        /// <summary>
        /// This_PropertyChanged compares against nameof(SelectedSimpleJobPage), so this literal
        /// must stay equal to the property name.
        /// </summary>
        public static readonly string SelectedSimpleJobPagePropertyName = "SelectedSimpleJobPage";


        private LantavoSimpleJobPage? _selectedSimpleJobPage;

        public LantavoSimpleJobPage? SelectedSimpleJobPage
        {
            get
            {
                return _selectedSimpleJobPage;
            }
            set
            {
                if (_selectedSimpleJobPage != value)
                {
                    _selectedSimpleJobPage = value;
                    OnPropertyChanged(SelectedSimpleJobPagePropertyName);
                }
            }
        }

        #endregion

        #region SetAnchorCommand

        private RelayCommand<LantavoAnchorPage> _setAnchorCommand;


        public RelayCommand<LantavoAnchorPage> SetAnchorCommand
        {
            get
            {
                // Created once on first access. It routes through the Anchor setter, so the border
                // flags follow an anchor picked through the command too.
                return this._setAnchorCommand ?? (this._setAnchorCommand = new RelayCommand<LantavoAnchorPage>(x => Anchor = x));
            }
        }

        #endregion


        public LantavoPositionControlViewModel(ILantavoJobItemsController jobItemsController,
                                           string positionGroupName) : base(jobItemsController)
        {
            this.PositionGroupName = positionGroupName;

            this.SimpleJobPages = new ObservableCollection<LantavoSimpleJobPage>();

            this._borderTopIsEnabled = true;
            this._borderLeftIsEnabled = true;
            this._borderBottomIsEnabled = true;
            this._borderRightIsEnabled = true;

            this.Anchors = new List<LantavoAnchorPage>() { LantavoAnchorPage.TopLeft, LantavoAnchorPage.Top, LantavoAnchorPage.TopRight, LantavoAnchorPage.Left, LantavoAnchorPage.Center, LantavoAnchorPage.Right, LantavoAnchorPage.BottomLeft, LantavoAnchorPage.Bottom, LantavoAnchorPage.BottomRight };

            this._borderLeft = InitialBorder;
            this._borderTop = InitialBorder;
            this._borderRight = InitialBorder;
            this._borderBottom = InitialBorder;
            this._anchor = InitialAnchor;
            // Written to the fields directly, so construction raises no notifications for the
            // borders, anchor or flags.
            this._borderTopIsEnabled = this._anchor.IsAnchorPageTop();
            this._borderLeftIsEnabled = this._anchor.IsAnchorPageLeft();
            this._borderBottomIsEnabled = this._anchor.IsAnchorPageBottom();
            this._borderRightIsEnabled = this._anchor.IsAnchorPageRight();
            this._angle = InitialAngle;

            // The holder is built for the base class's controller and JobKey and updated before
            // the page list is built from it. Its notification is raised before the handler below
            // is attached.
            this.JobInfoHolder = new LantavoJobInfoHolderWithSelectedJobPage(this.JobItemsController, this.JobKey);
            this.JobInfoHolder.Update();

            // Attached only after the initial state is set.
            this.PropertyChanged += This_PropertyChanged;

            // Queues the only build of SimpleJobPages done in this class.
            UpdateSimpleJobPages();
        }


        /// <summary>
        /// All four borders must be zero or more and an anchor must be set. For example, BorderTop
        /// -1 or Anchor None makes this false.
        /// </summary>
        public bool CheckDataOfViewModel()
        {
            return
                this.BorderLeft >= 0 &&
                this.BorderTop >= 0 &&
                this.BorderRight >= 0 &&
                this.BorderBottom >= 0 &&
                this.Anchor != LantavoAnchorPage.None
                ;
        }


        /// <summary>
        /// Uses the property setters, so notifications fire and the border flags follow the new
        /// anchor; null restores the initial values.
        /// </summary>
        public void CopyDataToViewModelFromSetting(LantavoStampSetting? setting)
        {
            if (setting != null)
            {
                this.BorderLeft = setting.Border.Left;
                this.BorderTop = setting.Border.Top;
                this.BorderRight = setting.Border.Right;
                this.BorderBottom = setting.Border.Bottom;
                this.Anchor = setting.Anchor;
                this.Angle = setting.Angle;
            }
            else
            {
                this.BorderLeft = InitialBorder;
                this.BorderTop = InitialBorder;
                this.BorderRight = InitialBorder;
                this.BorderBottom = InitialBorder;
                this.Anchor = InitialAnchor;
                this.Angle = InitialAngle;
            }
        }


        /// <summary>
        /// A null setting is ignored without error; setting.Border is assumed to be non-null.
        /// </summary>
        public void CopyDataFromViewModelToSetting(LantavoStampSetting setting)
        {
            if (setting != null)
            {
                setting.Border.Left = this.BorderLeft;
                setting.Border.Top = this.BorderTop;
                setting.Border.Right = this.BorderRight;
                setting.Border.Bottom = this.BorderBottom;
                setting.Anchor = this.Anchor;
                setting.Angle = this.Angle;
            }
        }


        /// <summary>
        /// Only a change of SelectedSimpleJobPage is handled. The try block covers only scheduling;
        /// the lambda runs later on the dispatcher, outside it.
        /// </summary>
        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(SelectedSimpleJobPage))
                {
                    LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                    {
                        // Finds the unitary job page whose model page Id equals the selected
                        // JobPageId. No selection or no match leaves the holder's selection null.
                        var selected = this.SelectedSimpleJobPage?.JobPageId is null ? null : this.JobInfoHolder?.UnitaryJobPages?.FirstOrDefault(x => x.ModelJobPage.Id == this.SelectedSimpleJobPage!.JobPageId);
                        this.JobInfoHolder.SelectedUnitaryJobPage = selected;
                    });
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }


        private void UpdateSimpleJobPages()
        {
            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                // Placeholder pages are left out, and each remaining page becomes a simple page
                // with its display name and id. A missing holder or page list gives an empty list.
                var items = this.JobInfoHolder?.UnitaryJobPages?
                                .Where(y => y.ModelJobPage.IsPlaceholderItem == false)
                                .Select(x => new LantavoSimpleJobPage(LantavoSimpleJobPage.CreateSimpleJobPageDisplayName(x.ModelJobPage), x.ModelJobPage.Id))
                                .ToList() ?? new List<LantavoSimpleJobPage>()
                            ;

                // Syncs the existing collection instead of replacing it, matching entries with the
                // simple page comparer.
                this.SimpleJobPages.UpdateCollectionFrom(items, LantavoSimpleJobPage.SimpleJobPageComparer);
            });
        }


        /// <summary>
        /// Each setter raises a notification only when its flag actually changes.
        /// </summary>
        private void UpdateBorderEnabledFlags()
        {
            this.BorderTopIsEnabled = this.Anchor.IsAnchorPageTop();
            this.BorderLeftIsEnabled = this.Anchor.IsAnchorPageLeft();
            this.BorderBottomIsEnabled = this.Anchor.IsAnchorPageBottom();
            this.BorderRightIsEnabled = this.Anchor.IsAnchorPageRight();
        }


        /// <summary>
        /// Releases the job info holder and detaches the self subscription before the base cleanup.
        /// </summary>
        public override void Cleanup()
        {
            this.JobInfoHolder?.Cleanup();
            this.PropertyChanged -= This_PropertyChanged;

            base.Cleanup();
        }
    }
}
