using System.ComponentModel;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Common change notification of the mutable geometry values (millimeter and pixel sizes,
    /// positions, rectangles and borders).
    /// </summary>
    [DataContract]
    public abstract class LantavoGeometryBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised before a change made to the value as a whole (several properties at once).</summary>
        public event System.EventHandler ComplexPropertyChanging;

        protected void OnComplexPropertyChanging() => ComplexPropertyChanging?.Invoke(this, System.EventArgs.Empty);

        protected void Set<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
