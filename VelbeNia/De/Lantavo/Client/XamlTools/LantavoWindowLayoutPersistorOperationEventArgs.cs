/*
 * Carries the outcome of a window layout load or save: which operation ran, whether it succeeded,
 * whether it was a reset, and the file path. ToString formats all four values with the invariant
 * culture.
 */
using System;
using System.Globalization;

namespace De.Lantavo.Client.XamlTools
{
	public class LantavoWindowLayoutPersistorOperationEventArgs : EventArgs
	{
		/// <summary>
		/// LoadOperation= true, SaveOperation = false
		/// </summary>
		public bool LoadOperation { get; }
		
		public bool Succeeded { get; }

		public bool IsReset { get; }
		
		public string FilePath { get; }

		public LantavoWindowLayoutPersistorOperationEventArgs(bool loadOperation, bool succeeded, bool isReset, string filePath)
		{
			LoadOperation = loadOperation;
			Succeeded = succeeded;
			IsReset = isReset;
			FilePath = filePath;
		}

		public override string ToString()
		{
			// A null FilePath is printed as an empty string.
			return string.Format(CultureInfo.InvariantCulture, "LoadOperation={0}, Succeeded={1}, IsReset={2}, FilePath={3}", LoadOperation, Succeeded, IsReset, FilePath);
		}
	}
}
