using CommunityToolkit.Mvvm.ComponentModel;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
  /// <summary>
  /// Base class for all control view models.
  /// </summary>
  public abstract class LantavoControlViewModelBase : ObservableRecipientWithCleanup, ILantavoFeaturePart
  {
    /// <summary>
    /// Defaults to false, so a feature starts switched off until set.
    /// </summary>
    private bool _isFeatureEnabled;

    /// <summary>
    /// Whether the feature is currently activated.
    /// </summary>
    public bool IsFeatureEnabled
    {
      get => _isFeatureEnabled;
      set
      {
        // Setting the same value raises no change notification, which avoids redundant binding
        // refreshes.
        if(_isFeatureEnabled != value)
        {
          _isFeatureEnabled = value;
          // Raised only after the field is updated so listeners read the new value.
          OnPropertyChanged(nameof(IsFeatureEnabled));
        }
      }
    }
    
    #region Constructors

    /// <summary>
    /// Create a new <see cref="LantavoControlViewModelBase"/> instance.
    /// </summary>
    protected LantavoControlViewModelBase()
    {
    }

    #endregion
  }
}
