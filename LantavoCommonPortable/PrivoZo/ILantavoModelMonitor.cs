/*
 * Exposes one ModelChanged event that carries LantavoModelChangedEventArgs.
 */
using System;

namespace PrivoZo
{
    public interface ILantavoModelMonitor
    {
        event EventHandler<LantavoModelChangedEventArgs> ModelChanged;
    }
}
