// Stand-in for Ninject's InjectAttribute (Ninject is not served here): marks the constructor the
// kernel uses, or a property/method it injects after construction.
using System;

namespace Ninject
{
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public sealed class InjectAttribute : Attribute
    {
    }
}
