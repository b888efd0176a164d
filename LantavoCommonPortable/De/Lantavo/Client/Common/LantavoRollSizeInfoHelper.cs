using System;
using System.ComponentModel;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// One choice of feeder and media size of the host printer, as offered to the user.
    /// </summary>
    public sealed partial class LantavoRollSizeInfoHelper : INotifyPropertyChanged, IComparable<LantavoRollSizeInfoHelper>
    {
        /// <summary>A feeder without a size of its own, such as the automatic selection.</summary>
        public LantavoRollSizeInfoHelper(LantavoFeederType feederType, string displayName)
            : this(feederType, -1, true, 0.0, 0.0, displayName)
        {
        }

        public LantavoRollSizeInfoHelper(LantavoFeederType feederType, int feederMediaSizeId, bool isAvailable, double feederMediaSizeWidth, double feederMediaSizeHeight, string displayName)
        {
            FeederType = feederType;
            FeederMediaSizeId = feederMediaSizeId;
            IsAvailable = isAvailable;
            FeederMediaSizeWidth = feederMediaSizeWidth;
            FeederMediaSizeHeight = feederMediaSizeHeight;
            DisplayName = displayName;
        }

        public LantavoFeederType FeederType { get; private set; }

        public int FeederMediaSizeId { get; private set; }

        /// <summary>Whether the size is among the sizes the loaded media allows.</summary>
        public bool IsAvailable { get; private set; }

        public double FeederMediaSizeWidth { get; private set; }

        public double FeederMediaSizeHeight { get; private set; }

        public string DisplayName { get; private set; }

        /// <summary>
        /// Takes the values of <paramref name="other"/>, raising a change for each that differs.
        /// </summary>
        public void CopyContentFrom(LantavoRollSizeInfoHelper other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }
            Set(FeederType, other.FeederType, v => FeederType = v, nameof(FeederType));
            Set(FeederMediaSizeId, other.FeederMediaSizeId, v => FeederMediaSizeId = v, nameof(FeederMediaSizeId));
            Set(IsAvailable, other.IsAvailable, v => IsAvailable = v, nameof(IsAvailable));
            Set(FeederMediaSizeWidth, other.FeederMediaSizeWidth, v => FeederMediaSizeWidth = v, nameof(FeederMediaSizeWidth));
            Set(FeederMediaSizeHeight, other.FeederMediaSizeHeight, v => FeederMediaSizeHeight = v, nameof(FeederMediaSizeHeight));
            Set(DisplayName, other.DisplayName, v => DisplayName = v, nameof(DisplayName));
        }

        public override string ToString() => DisplayName;

        /// <summary>
        /// The menu order (feeder, then width and height); equal only for the same size of the same
        /// feeder, which is how the sorted menu lists find the entry to update.
        /// </summary>
        public int CompareTo(LantavoRollSizeInfoHelper other)
        {
            if (other == null)
            {
                return 1;
            }
            int result = FeederType.CompareTo(other.FeederType);
            if (result == 0) result = FeederMediaSizeWidth.CompareTo(other.FeederMediaSizeWidth);
            if (result == 0) result = FeederMediaSizeHeight.CompareTo(other.FeederMediaSizeHeight);
            if (result == 0) result = FeederMediaSizeId.CompareTo(other.FeederMediaSizeId);
            return result;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Set<T>(T current, T value, Action<T> assign, string propertyName)
        {
            if (!Equals(current, value))
            {
                assign(value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// A feeder and media size choice with the check mark of the menu showing it.
    /// </summary>
    public sealed class LantavoCheckableRollSizeInfoHelper : INotifyPropertyChanged
    {
        private bool _isChecked;

        public LantavoCheckableRollSizeInfoHelper(LantavoRollSizeInfoHelper rollSizeInfo)
        {
            RollSizeInfo = rollSizeInfo ?? throw new ArgumentNullException(nameof(rollSizeInfo));
        }

        public LantavoRollSizeInfoHelper RollSizeInfo { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
