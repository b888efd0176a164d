using System;
using System.ComponentModel;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// A preset offered in a list with a check mark; it is checked while it is the selected preset
    /// (the same instance, an equal value or a list entry of the same id).
    /// </summary>
    public class LantavoCheckablePreset<T> : INotifyPropertyChanged where T : class
    {
        private bool _isChecked;

        public LantavoCheckablePreset(T value, T selectedValue)
        {
            Value = value;
            _isChecked = Matches(value, selectedValue);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public T Value { get; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }

        /// <summary>Checks this item if it is <paramref name="selectedValue"/>, unchecks it otherwise.</summary>
        public void AdjustIsChecked(T selectedValue)
        {
            IsChecked = Matches(Value, selectedValue);
        }

        private static bool Matches(T value, T selectedValue)
        {
            if (value == null || selectedValue == null)
                return false;
            if (ReferenceEquals(value, selectedValue) || value.Equals(selectedValue))
                return true;
            return value is ILantavoListEntry entry && selectedValue is ILantavoListEntry selectedEntry && entry.Id == selectedEntry.Id;
        }
    }

    /// <summary>A printer media offered in a list with a check mark.</summary>
    public class LantavoCheckablePrinterMedia : LantavoCheckablePreset<LantavoMediaInfoSubset>
    {
        public LantavoCheckablePrinterMedia(LantavoMediaInfoSubset value, LantavoMediaInfoSubset selectedValue)
            : base(value, selectedValue)
        {
        }
    }

    /// <summary>A value offered with a check mark and its display name (the localized name of an enum value).</summary>
    public class LantavoCheckableValueWithDisplayName<T> : INotifyPropertyChanged
    {
        private bool _isChecked;

        public LantavoCheckableValueWithDisplayName(T value)
        {
            Value = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public T Value { get; }

        public string DisplayName => Value is Enum enumValue
            ? PurposeForEnumBinding.LocalizedStringForEnum(enumValue, LantavoLocalizationPurpose.Name, LantavoLocalizationContext.General)
            : Value?.ToString();

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }
    }
}
