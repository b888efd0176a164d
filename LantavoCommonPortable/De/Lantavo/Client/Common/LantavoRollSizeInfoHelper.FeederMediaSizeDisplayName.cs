using System.ComponentModel;

namespace De.Lantavo.Client.Common
{
    // Member the WPF client (018) uses on a feeder and media size choice.
    public sealed partial class LantavoRollSizeInfoHelper
    {
        /// <summary>The name of the choice as the media size menu shows it (<see cref="DisplayName"/>).</summary>
        public string FeederMediaSizeDisplayName
        {
            get => DisplayName;
            set
            {
                if (DisplayName != value)
                {
                    DisplayName = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayName)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FeederMediaSizeDisplayName)));
                }
            }
        }
    }
}
