// Stand-in for Ninject's fluent binding syntax and root interfaces (Ninject is not served here):
// only the members the client calls (Bind/Rebind, To/ToConstant/ToMethod, InSingletonScope,
// WithConstructorArgument, Get).
using System;
using Ninject.Activation;

namespace Ninject.Syntax
{
    /// <summary>Resolves services.</summary>
    public interface IResolutionRoot
    {
        /// <summary>Resolves the single binding of <paramref name="service"/> (or self-binds a concrete class).</summary>
        object Resolve(Type service);
    }

    /// <summary>Registers bindings.</summary>
    public interface IBindingRoot
    {
        IBindingToSyntax<T> Bind<T>();

        /// <summary>Removes the bindings of <typeparamref name="T"/> and starts a new one.</summary>
        IBindingToSyntax<T> Rebind<T>();

        void Unbind<T>();
    }

    public interface IBindingToSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<TImplementation> To<TImplementation>() where TImplementation : T;

        IBindingWhenInNamedWithOrOnSyntax<T> ToSelf();

        IBindingWhenInNamedWithOrOnSyntax<TImplementation> ToConstant<TImplementation>(TImplementation value) where TImplementation : T;

        IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method);
    }

    public interface IBindingWithOrOnSyntax<T>
    {
        /// <summary>Passes <paramref name="value"/> to the constructor parameter named <paramref name="name"/>.</summary>
        IBindingWithOrOnSyntax<T> WithConstructorArgument(string name, object value);
    }

    public interface IBindingNamedWithOrOnSyntax<T> : IBindingWithOrOnSyntax<T>
    {
    }

    public interface IBindingWhenInNamedWithOrOnSyntax<T> : IBindingNamedWithOrOnSyntax<T>
    {
        /// <summary>One instance per kernel for this binding.</summary>
        IBindingNamedWithOrOnSyntax<T> InSingletonScope();

        /// <summary>A new instance on every resolution (the default).</summary>
        IBindingNamedWithOrOnSyntax<T> InTransientScope();
    }
}

namespace Ninject.Activation
{
    /// <summary>The context a <c>ToMethod</c> binding is invoked with.</summary>
    public interface IContext
    {
        IKernel Kernel { get; }

        /// <summary>The service being resolved.</summary>
        Type Service { get; }
    }
}
