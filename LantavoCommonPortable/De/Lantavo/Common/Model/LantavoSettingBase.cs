using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>Change notification shared by the job settings written for the model.</summary>
    [DataContract(IsReference = true)]
    public abstract class LantavoSettingBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The providers the setting resolves presets with (client side).</summary>
        public ILantavoProviders Providers { get; set; }

        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>A shallow copy: for settings made of values only.</summary>
        protected T CloneValues<T>() where T : LantavoSettingBase
        {
            var copy = (T)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }
    }
}
