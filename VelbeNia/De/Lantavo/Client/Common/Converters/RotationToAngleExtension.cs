/*
 * Maps a LantavoRotation to its angle in degrees for one-way bindings. The back delegate is null,
 * so ConvertBack yields Binding.DoNothing.
 */
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Converters
{
	public sealed class RotationToAngleExtension : LantavoGenericConverterMarkupExtension<RotationToAngleExtension, LantavoRotation, int>
	{
		public RotationToAngleExtension() : base(RotationToAngle, null) { }

		private static int RotationToAngle(LantavoRotation rotation)
		{
			switch (rotation)
			{
				case LantavoRotation.Rotate90:
					return 90;
				case LantavoRotation.Rotate180:
					return 180;
				case LantavoRotation.Rotate270:
					return 270;
				// Any other value gives 0.
				default:
					return 0;
			}
		}
	}
}
