using System;

namespace De.Lantavo.Common
{
	/// <summary>
	/// Provides additional data for the ConnectionClosing event.
	/// </summary>
	public class LantavoConnectionClosingEventArgs : EventArgs
	{
	}
}
