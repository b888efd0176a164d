using System;

namespace De.Lantavo.Printer
{
    /// <summary>
    /// Represents a handle of a 'Bidi' connection.
    /// </summary>
    public interface ILantavoBidiHandle
    {
        /// <summary>
        /// Gets the identifier of the 'Bidi' connection.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets the name of the printer, which is represented by the 'Bidi' connection.
        /// </summary>
        string DisplayName { get; }
    }
}
