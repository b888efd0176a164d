// Stand-in for Ninject.Injection (Ninject is not served here): the delegate the kernel builds for
// the constructor it calls.
namespace Ninject.Injection
{
    public delegate object ConstructorInjector(params object[] arguments);
}
