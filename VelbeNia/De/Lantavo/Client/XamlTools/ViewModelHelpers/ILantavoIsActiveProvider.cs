using System.ComponentModel;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>Tells (and notifies) whether its owner is active, e.g. a file picker that is shown.</summary>
    public interface ILantavoIsActiveProvider : INotifyPropertyChanged
    {
        bool IsProviderActive { get; }
    }
}
