using System;

namespace De.Lantavo.Common
{
	/// <summary>
	/// Provides additional data for the ConnectionClosed event.
	/// </summary>
	public class LantavoConnectionClosedEventArgs : EventArgs
	{
	}
}
