// Stand-in for Ninject's IKernel/StandardKernel (Ninject is not served here): a small working
// container with constructor injection (the [Inject] constructor, else the one with the most
// resolvable parameters), [Inject] property/method injection, named constructor arguments,
// singleton and transient scope, constant and method bindings, implicit self-binding of concrete
// classes and Get<T>().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ninject.Activation;
using Ninject.Injection;
using Ninject.Modules;
using Ninject.Syntax;

namespace Ninject
{
    public interface IKernel : IBindingRoot, IResolutionRoot, IDisposable
    {
        INinjectSettings Settings { get; }

        void Load(params INinjectModule[] modules);
    }

    public static class ResolutionExtensions
    {
        public static T Get<T>(this IResolutionRoot root)
        {
            if (root == null)
            {
                throw new ArgumentNullException(nameof(root));
            }
            return (T)root.Resolve(typeof(T));
        }
    }

    public class StandardKernel : IKernel
    {
        private readonly object _sync = new object();
        private readonly Dictionary<Type, List<Binding>> _bindings = new Dictionary<Type, List<Binding>>();
        private readonly List<Binding> _activating = new List<Binding>();
        private readonly List<object> _created = new List<object>();
        private bool _disposed;

        public StandardKernel(params INinjectModule[] modules) : this(new NinjectSettings(), modules)
        {
        }

        public StandardKernel(INinjectSettings settings, params INinjectModule[] modules)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            Bind<IKernel>().ToConstant(this);
            Bind<IResolutionRoot>().ToConstant(this);
            Load(modules);
        }

        public INinjectSettings Settings { get; }

        public void Load(params INinjectModule[] modules)
        {
            foreach (var module in modules ?? Array.Empty<INinjectModule>())
            {
                module.OnLoad(this);
            }
        }

        public IBindingToSyntax<T> Bind<T>()
        {
            var binding = new Binding(typeof(T));
            lock (_sync)
            {
                if (!_bindings.TryGetValue(typeof(T), out var list))
                {
                    _bindings[typeof(T)] = list = new List<Binding>();
                }
                list.Add(binding);
            }
            return new BindingBuilder<T>(binding);
        }

        public IBindingToSyntax<T> Rebind<T>()
        {
            Unbind<T>();
            return Bind<T>();
        }

        public void Unbind<T>()
        {
            lock (_sync)
            {
                _bindings.Remove(typeof(T));
            }
        }

        public object Resolve(Type service)
        {
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }
            lock (_sync)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(StandardKernel));
                }
                return ResolveCore(service);
            }
        }

        private object ResolveCore(Type service)
        {
            Binding binding;
            if (_bindings.TryGetValue(service, out var list) && list.Count > 0)
            {
                if (list.Count > 1)
                {
                    throw new ActivationException($"Error activating {service}: more than one matching bindings are available.");
                }
                binding = list[0];
            }
            else if (IsSelfBindable(service))
            {
                // Ninject binds an unbound concrete class to itself, transient.
                binding = new Binding(service) { Implementation = service };
            }
            else
            {
                throw new ActivationException($"Error activating {service}: no matching bindings are available, and the type is not self-bindable.");
            }

            var instance = Activate(binding);
            if (instance == null && !Settings.AllowNullInjection)
            {
                throw new ActivationException($"Error activating {service}: the provider returned null.");
            }
            return instance;
        }

        private object Activate(Binding binding)
        {
            if (binding.IsConstant)
            {
                return binding.Constant;
            }
            if (binding.Singleton && binding.HasInstance)
            {
                return binding.Instance;
            }
            if (_activating.Contains(binding))
            {
                throw new ActivationException($"Error activating {binding.Service}: a cyclical dependency was detected.");
            }

            _activating.Add(binding);
            object instance;
            try
            {
                instance = binding.Method != null
                    ? binding.Method(new Context(this, binding.Service))
                    : CreateInstance(binding);
            }
            finally
            {
                _activating.Remove(binding);
            }

            if (binding.Singleton)
            {
                binding.Instance = instance;
                binding.HasInstance = true;
            }
            return instance;
        }

        private object CreateInstance(Binding binding)
        {
            var type = binding.Implementation;
            var constructor = SelectConstructor(binding, type);
            ConstructorInjector injector = constructor.Invoke;
            var arguments = constructor.GetParameters().Select(p => ResolveParameter(binding, p)).ToArray();
            object instance;
            try
            {
                instance = injector(arguments);
            }
            catch (TargetInvocationException ex)
            {
                throw new ActivationException($"Error activating {type}: the constructor threw {ex.InnerException?.GetType().Name}: {ex.InnerException?.Message}", ex.InnerException);
            }

            // The stub also injects non-public [Inject] properties, and below non-public [Inject]
            // methods; Ninject by default injects only public members unless its InjectNonPublic
            // setting is on.
            foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                                         .Where(p => p.CanWrite && p.IsDefined(typeof(InjectAttribute), true)))
            {
                property.SetValue(instance, ResolveCore(property.PropertyType));
            }
            foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                                       .Where(m => m.IsDefined(typeof(InjectAttribute), true)))
            {
                method.Invoke(instance, method.GetParameters().Select(p => ResolveCore(p.ParameterType)).ToArray());
            }

            // The stub keeps every IDisposable it constructs, transient ones included, and
            // disposing the kernel disposes them in reverse order; Ninject does not track
            // transient instances, so it leaves them undisposed when the kernel is disposed.
            if (instance is IDisposable)
            {
                _created.Add(instance);
            }
            return instance;
        }

        private ConstructorInfo SelectConstructor(Binding binding, Type type)
        {
            var constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public);
            var marked = constructors.Where(c => c.IsDefined(typeof(InjectAttribute), true)).ToArray();
            if (marked.Length == 1)
            {
                return marked[0];
            }
            if (marked.Length > 1)
            {
                throw new ActivationException($"Error activating {type}: more than one constructor has the [Inject] attribute.");
            }

            var scored = constructors.Select(c => new { Constructor = c, Score = Score(binding, c) })
                                     .Where(s => s.Score >= 0)
                                     .OrderByDescending(s => s.Score)
                                     .ToArray();
            if (scored.Length == 0)
            {
                throw new ActivationException($"Error activating {type}: no constructor can be satisfied.");
            }
            if (scored.Length > 1 && scored[0].Score == scored[1].Score)
            {
                throw new ActivationException($"Error activating {type}: several constructors have the same priority.");
            }
            return scored[0].Constructor;
        }

        private int Score(Binding binding, ConstructorInfo constructor)
        {
            var score = 0;
            foreach (var parameter in constructor.GetParameters())
            {
                if (binding.ConstructorArguments.ContainsKey(parameter.Name) || CanResolve(parameter.ParameterType))
                {
                    score++;
                }
                else if (!parameter.HasDefaultValue)
                {
                    return -1;
                }
            }
            return score;
        }

        private bool CanResolve(Type service)
        {
            return (_bindings.TryGetValue(service, out var list) && list.Count > 0) || IsSelfBindable(service);
        }

        private object ResolveParameter(Binding binding, ParameterInfo parameter)
        {
            if (binding.ConstructorArguments.TryGetValue(parameter.Name, out var value))
            {
                return value;
            }
            if (parameter.HasDefaultValue && !CanResolve(parameter.ParameterType))
            {
                return parameter.DefaultValue;
            }
            return ResolveCore(parameter.ParameterType);
        }

        private static bool IsSelfBindable(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string)
                   && !typeof(Delegate).IsAssignableFrom(type);
        }

        public void Dispose()
        {
            List<object> created;
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
                created = new List<object>(_created);
                _created.Clear();
                _bindings.Clear();
            }
            created.Reverse();
            foreach (var instance in created)
            {
                ((IDisposable)instance).Dispose();
            }
        }

        private sealed class Binding
        {
            public Binding(Type service)
            {
                Service = service;
            }

            public Type Service { get; }
            public Type Implementation { get; set; }
            public bool IsConstant { get; set; }
            public object Constant { get; set; }
            public Func<IContext, object> Method { get; set; }
            public bool Singleton { get; set; }
            public bool HasInstance { get; set; }
            public object Instance { get; set; }
            public Dictionary<string, object> ConstructorArguments { get; } = new Dictionary<string, object>();
        }

        private sealed class Context : IContext
        {
            public Context(IKernel kernel, Type service)
            {
                Kernel = kernel;
                Service = service;
            }

            public IKernel Kernel { get; }
            public Type Service { get; }
        }

        private sealed class BindingBuilder<T> : IBindingToSyntax<T>
        {
            private readonly Binding _binding;

            public BindingBuilder(Binding binding)
            {
                _binding = binding;
            }

            public IBindingWhenInNamedWithOrOnSyntax<TImplementation> To<TImplementation>() where TImplementation : T
            {
                _binding.Implementation = typeof(TImplementation);
                return new BindingConfiguration<TImplementation>(_binding);
            }

            public IBindingWhenInNamedWithOrOnSyntax<T> ToSelf()
            {
                _binding.Implementation = typeof(T);
                return new BindingConfiguration<T>(_binding);
            }

            public IBindingWhenInNamedWithOrOnSyntax<TImplementation> ToConstant<TImplementation>(TImplementation value) where TImplementation : T
            {
                _binding.IsConstant = true;
                _binding.Constant = value;
                return new BindingConfiguration<TImplementation>(_binding);
            }

            public IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method)
            {
                if (method == null)
                {
                    throw new ArgumentNullException(nameof(method));
                }
                _binding.Method = context => method(context);
                return new BindingConfiguration<T>(_binding);
            }
        }

        private sealed class BindingConfiguration<T> : IBindingWhenInNamedWithOrOnSyntax<T>
        {
            private readonly Binding _binding;

            public BindingConfiguration(Binding binding)
            {
                _binding = binding;
            }

            public IBindingNamedWithOrOnSyntax<T> InSingletonScope()
            {
                _binding.Singleton = true;
                return this;
            }

            public IBindingNamedWithOrOnSyntax<T> InTransientScope()
            {
                _binding.Singleton = false;
                return this;
            }

            public IBindingWithOrOnSyntax<T> WithConstructorArgument(string name, object value)
            {
                _binding.ConstructorArguments[name] = value;
                return this;
            }
        }
    }
}
