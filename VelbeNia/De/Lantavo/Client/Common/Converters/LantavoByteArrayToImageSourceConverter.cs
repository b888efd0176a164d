using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows;

using De.Lantavo.Common.Utilities;
using De.Lantavo.Common.ExtensionMethods;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Converters
{
	public class LantavoByteArrayToImageSourceConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			#region byte[]

			byte[] raw = value as byte[];
			if (raw != null)
			{
				BitmapImage result = null;
				MemoryStream stream = null;

				// Hinweis: der Stream muss wegen dem verspäteten Laden des Bitmaps in den Memory CIs der WPF Applikation bis zur letzten Verwendung offen gehalten werden

				try
				{
					// The stream starts at position 0 on creation. The Seek only makes that
					// explicit.
					stream = new System.IO.MemoryStream(raw);
					stream.Seek(0, SeekOrigin.Begin);

					result = new BitmapImage();

					result.BeginInit();
					result.StreamSource = stream;
					result.EndInit();

					// Clearing the reference hands ownership of the stream to the bitmap, so
					// finally disposes it only if EndInit threw. Disposing it here would break
					// delayed decoding.
					stream = null;
				}
				finally
				{
					if (stream != null)
					{
						stream.Dispose();
					}
				}

				return result;
			}

			#endregion

			// Any input that is not a byte array, including null, gives no image.
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
