// Stand-in for Ninject.Modules.NinjectModule (Ninject is not served here): a module registers its
// bindings in Load() on the kernel that loads it.
using System;
using Ninject.Syntax;

namespace Ninject.Modules
{
    public interface INinjectModule
    {
        string Name { get; }

        void OnLoad(IKernel kernel);
    }

    public abstract class NinjectModule : INinjectModule, IBindingRoot
    {
        public IKernel Kernel { get; private set; }

        public virtual string Name => GetType().FullName;

        public void OnLoad(IKernel kernel)
        {
            Kernel = kernel ?? throw new ArgumentNullException(nameof(kernel));
            Load();
        }

        public abstract void Load();

        public IBindingToSyntax<T> Bind<T>() => Kernel.Bind<T>();

        public IBindingToSyntax<T> Rebind<T>() => Kernel.Rebind<T>();

        public void Unbind<T>() => Kernel.Unbind<T>();
    }
}
