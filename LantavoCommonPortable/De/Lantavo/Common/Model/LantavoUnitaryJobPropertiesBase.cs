using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Base of the nodes of the job tree as it is created: job item, file, page, area, panel and object.
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class LantavoUnitaryJobPropertiesBase : LantavoParentChildrenBase<ILantavoJobCreationListItem, ILantavoJobCreationListItem>, ILantavoJobCreationListItem
    {
        private long _id;
        private string _displayName;
        private int _displayNumber;
        private bool _isSelected;

        protected LantavoUnitaryJobPropertiesBase() : base(true)
        {
        }

        /// <summary>The providers (presets, targets, media) the node resolves its settings with.</summary>
        public ILantavoProviders Providers { get; set; }

        [DataMember] public long Id { get => _id; set => SetField(ref _id, value); }
        [DataMember] public string DisplayName { get => _displayName; set => SetField(ref _displayName, value); }
        [DataMember] public int DisplayNumber { get => _displayNumber; set => SetField(ref _displayNumber, value); }

        public bool IsSelected { get => _isSelected; set => SetField(ref _isSelected, value); }

        /// <summary>Sets the providers on this node and all below it.</summary>
        public void SetProvidersRecursively(ILantavoProviders providers) => LantavoJobDefinitionExtensions.SetProvidersRecursively(this, providers);

        /// <summary>Initialization that needs the providers; runs on this node and all below it.</summary>
        public void InitializeManuallyRecursively()
        {
            InitializeManually();
            foreach (var child in Children.OfType<LantavoUnitaryJobPropertiesBase>())
            {
                child.InitializeManuallyRecursively();
            }
        }

        protected virtual void InitializeManually()
        {
        }

        protected override string ActualParentPropertyName => nameof(Parent);
        protected override string ActualChildrenPropertyName => nameof(Children);

        public event PropertyChangedEventHandler PropertyChanged;

        protected override void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Creates a child collection that sets the parent of each element added to it.
        /// </summary>
        protected LantavoTrackableCollection<T> CreateChildren<T>(Action<T> setParent)
        {
            var collection = new LantavoTrackableCollection<T>();
            ((INotifyCollectionChanged)collection).CollectionChanged += (sender, e) =>
            {
                if (e.NewItems == null) return;
                foreach (var item in e.NewItems.OfType<T>())
                {
                    setParent(item);
                }
            };
            return collection;
        }

        #region Unitary values (the value all areas of this node share)

        /// <summary>The areas this node stands for: all below it, or the area it belongs to.</summary>
        protected abstract IEnumerable<LantavoJobArea> UnitaryAreas { get; }

        public LantavoUnitaryPrintQualitySetting UnitaryPrintQualitySetting => UnitaryAreas.CalculateUnitaryPrintQualitySetting();

        public LantavoUnitaryPanelSetting UnitaryPanelSetting => LantavoJobItemHelperStatic.CalculateUnitaryPanelSetting(UnitaryAreas);

        public LantavoFeederType UnitaryFeederType => UnitaryAreas.CalculateUnitaryFeederType();

        public int UnitaryFeederMediaSizeId => UnitaryAreas.CalculateUnitaryFeederMediaSizeId();

        /// <summary>The scaling factor in percent the areas share; -1 when they differ.</summary>
        public double UnitaryScalingPercentage =>
            LantavoUnitaryPropertiesHelpers.UnitaryAggregator(UnitaryAreas, x => Math.Round((x.ScalingSetting?.ScalingFactor ?? 1.0) * 100, 2), -1d);

        public LantavoRotation UnitaryEffectiveRotation =>
            LantavoUnitaryPropertiesHelpers.UnitaryAggregator(UnitaryAreas, x => x.EffectiveScalingPlacement?.OutputRotation ?? LantavoRotation.Rotation0, LantavoRotation.ToBeDefined);

        public LantavoRotation UnitaryUserRotation
        {
            get => LantavoUnitaryPropertiesHelpers.UnitaryAggregator(UnitaryAreas, x => x.ScalingSetting?.UserRotation ?? LantavoRotation.NoRotation, LantavoRotation.ToBeDefined);
            set
            {
                // The rotation the viewer sets goes to every area, which then recalculates its placement.
                foreach (var jobArea in UnitaryAreas)
                {
                    (jobArea.ScalingSetting ??= new LantavoScalingSetting()).UserRotation = value;
                    jobArea.CalculateEffectiveScalingPlacement(true);
                }
                OnPropertyChanged(nameof(UnitaryUserRotation));
            }
        }

        public LantavoUnitaryStamp UnitaryStamp
        {
            get
            {
                var stampId = LantavoJobItemHelperStatic.CalculateUnitaryStampId(UnitaryAreas);
                return new LantavoUnitaryStamp(stampId, stampId < 0 ? null : UnitaryAreas.First().StampSetting);
            }
        }

        /// <summary>The target all areas print on; null when they differ or it is unknown.</summary>
        public ILantavoTarget UnitaryTarget => UnitaryAreas.CalculateUnitaryTarget(Providers?.TargetProvider);

        /// <summary>Sets the state of all objects below: Run clears an abort, Stop aborts them.</summary>
        public void PropagateUnitaryActive(LantavoProcessState state)
            => UnitaryAreas.SelectMany(x => x.AllJobObjects()).Where(x => this is not LantavoJobObject || x == (object)this).PropagateUnitaryActive(state);

        #endregion

        public override string ToString() => DisplayName ?? GetType().Name;
    }
}
