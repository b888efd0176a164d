/*
 * Wraps an image entry so views can observe its stamp-image usage status, raising PropertyChanged
 * under the UsageStatusPropertyName constant whenever the status actually changes.
 */
using System;
using System.ComponentModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools
{
    public class LantavoStampImageWrapper : INotifyPropertyChanged
    {
        #region Properties

        public LantavoImageEntry ImageEntry { get; private set; }
        public const string UsageStatusPropertyName = "UsageStatus";
        private LantavoStampImageUsageState _usageStatus;
        public LantavoStampImageUsageState UsageStatus { get { return _usageStatus; } set { if (value != _usageStatus) { _usageStatus = value; OnPropertyChanged(UsageStatusPropertyName); } } }

        #endregion


        public LantavoStampImageWrapper(LantavoImageEntry image)
        {
            // A null image throws, so ImageEntry is never null after construction.
            ImageEntry = image ?? throw new ArgumentNullException("image");
        }

        #region INotifyPropertyChanged Member

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Raise(this, e);
        }
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Raise(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

    }
}
