namespace De.Lantavo.Common.Model
{
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Runtime.Serialization;

  /// <summary>
  /// How files are read: whether color is detected when a file is added, and which file
  /// extensions (wildcards such as "*.tmp") are left out.
  /// </summary>
  [DataContract]
  public class LantavoFileFormatSetting : INotifyPropertyChanged
  {
    private bool _detectColor;
    private ObservableCollection<string> _excludedFileExtensions = new ObservableCollection<string>();

    public event PropertyChangedEventHandler PropertyChanged;

    [DataMember]
    public bool DetectColor
    {
      get { return _detectColor; }
      set
      {
        if (_detectColor != value)
        {
          _detectColor = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DetectColor)));
        }
      }
    }

    [DataMember]
    public ObservableCollection<string> ExcludedFileExtensions
    {
      get { return _excludedFileExtensions; }
      set
      {
        _excludedFileExtensions = value ?? new ObservableCollection<string>();
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ExcludedFileExtensions)));
      }
    }
  }
}
