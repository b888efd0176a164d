using CommunityToolkit.Mvvm.ComponentModel;

namespace De.Lantavo.Client.XamlTools
{
	/// <summary>
	/// Cleanup does nothing by default. Derived view models override it to release what they hold.
	/// </summary>
	public abstract class ObservableRecipientWithCleanup : ObservableRecipient, ICleanup
	{
		public virtual void Cleanup()
		{
		}
	}
}
