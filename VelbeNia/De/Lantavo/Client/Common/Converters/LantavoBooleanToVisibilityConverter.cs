/*
 * Turns a bool into a Visibility and back, using the converter parameter as an inversion flag.
 * ReserveSpace decides whether the off state is Hidden, which keeps layout space, or Collapsed.
 */
using System.Windows;
using System.Windows.Data;


namespace De.Lantavo.Client.Common.Converters
{
	public class LantavoBooleanToVisibilityConverter : LantavoGenericConverter<bool, Visibility, bool>, IValueConverter
	{
		private bool _reserveSpace;
		public bool ReserveSpace
		{
			get { return _reserveSpace; }
			set
			{
				_reserveSpace = value;
				// Setting the property is what installs the fore and back delegates, and the
				// constructor relies on this to put them in place.
				SetConverters();
			}
		}

		public LantavoBooleanToVisibilityConverter()
		{
			ReserveSpace = false;
		}

		private void SetConverters()
		{
			// The lambda reads ReserveSpace on each call, so later changes take effect at once.
			this.ForeConverter = new System.Func<bool, bool, Visibility>((v, p) => ConvertBooleanToVisibility(v, this.ReserveSpace, p));
			this.BackConverter = new System.Func<Visibility, bool, bool>((v, p) => ConvertVisibilityToBoolean(v, p));
		}

		private static Visibility ConvertBooleanToVisibility(bool value, bool reserveSpace, bool inverted)
		{
			Visibility visibilityOn = Visibility.Visible;
			Visibility visibilityOff = reserveSpace ? Visibility.Hidden : Visibility.Collapsed;

			Visibility visibilityTrue = inverted ? visibilityOff : visibilityOn;
			Visibility visibilityFalse = inverted ? visibilityOn : visibilityOff;

			return value ? visibilityTrue : visibilityFalse;
		}

		private static bool ConvertVisibilityToBoolean(Visibility value, bool inverted)
		{
			if (inverted)
			{
				// When inverted, Hidden and Collapsed both map to true, so ConvertBack cannot tell
				// the two apart.
				return value != Visibility.Visible;
			}
			else
			{
				return value == Visibility.Visible;
			}
		}
	}
}
