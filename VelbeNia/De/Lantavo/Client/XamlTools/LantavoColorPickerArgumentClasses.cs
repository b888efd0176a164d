/*
 * Three small carriers for color picker data: an event args holding a mode and a rectangle, a
 * request message holding a mode and a request Guid, and a result message holding a mode, a
 * rectangle and a request Guid. Each constructor rejects LantavoColorPickerMode.Undefined with an
 * ArgumentException. Properties are set only in the constructors, and the Guid values are stored
 * without checks, so Guid.Empty is accepted.
 */
using System;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools
{
	public class LantavoColorPickerEventArgs : EventArgs
	{
		public LantavoColorPickerMode Mode { get; private set; }
		public LantavoRelativeRectangle Rectangle { get; private set; }

		public LantavoColorPickerEventArgs(LantavoColorPickerMode mode, LantavoRelativeRectangle rectangle)
		{
			// The mode check runs before the rectangle check, so an Undefined mode combined with a
			// null rectangle reports the mode error.
			if (mode == LantavoColorPickerMode.Undefined) throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Invalid picker mode {0}", mode), nameof(mode));
			Mode = mode;
			Rectangle = rectangle ?? throw new ArgumentNullException(nameof(rectangle));
		}
	}

	public class LantavoColorPickerRequestMessageObject
	{
		public LantavoColorPickerMode Mode { get; }
		public Guid RequestId { get; }

		public LantavoColorPickerRequestMessageObject(LantavoColorPickerMode mode, Guid requestId)
		{
			if (mode == LantavoColorPickerMode.Undefined) throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Invalid picker mode {0}", mode), nameof(mode));
			Mode = mode;
			RequestId = requestId;
		}
	}

	public class LantavoColorPickerResultMessageObject
	{
		public LantavoColorPickerMode Mode { get; private set; }
		public LantavoRelativeRectangle Rectangle { get; private set; }
		public Guid RequestId { get; private set; }

		public LantavoColorPickerResultMessageObject(LantavoColorPickerMode mode, LantavoRelativeRectangle rectangle, Guid requestId)
		{
			if (mode == LantavoColorPickerMode.Undefined) throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Invalid picker mode {0}", mode), nameof(mode));
			Mode = mode;
			// Unlike the event args, the result does not null-check Rectangle, so a result may
			// carry a null rectangle.
			Rectangle = rectangle;
			RequestId = requestId;
		}
	}
}
