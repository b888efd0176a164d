using CommunityToolkit.Mvvm.ComponentModel;
using GalaSoft.MvvmLight;

namespace De.Lantavo.Client.XamlTools
{
	/// <summary>
	/// Cleanup does nothing by default. Derived view models override it to release what they hold.
	/// </summary>
	public abstract class ObservableRecipientWithCleanup : ObservableRecipient, ICleanup
	{
		/// <summary>Raises PropertyChanged (the name the MVVM Light based view models call).</summary>
		protected void RaisePropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

		public virtual void Cleanup()
		{
		}
	}
}
