using System;
using Ninject.Syntax;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Helper for Ninject.
    /// </summary>
    public static class LantavoClientNinjectExtensions
    {
        /// <summary>
        /// Adds a convenient helper extension to <see cref="IBindingToSyntax{T}"/>.
        /// This method enables conditional binding based on the binding target type.
        /// If the condition is true, a binding for the target is set up.
        /// Otherwise the fallback is used.
        /// </summary>
        /// <typeparam name="T">the binding target</typeparam>
        /// <param name="bindingToSyntax">The object for which the methods is called</param>
        /// <param name="selector">Predicate when to use the target.</param>
        /// <param name="fallback">The fallback to use when <paramref name="selector"/> returns <c>false</c>.</param>
        /// <param name="bindToTarget">The code to execute when binding to the target.</param>
        public static void ToTarget<T>(this IBindingToSyntax<T> bindingToSyntax, Func<Type, bool> selector, T fallback, Action<IBindingToSyntax<T>> bindToTarget)
        {
            if (bindingToSyntax == null)
            {
                throw new ArgumentNullException(nameof(bindingToSyntax));
            }

            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            // The selector is called once, with the requested service type T, not with any
            // implementation type.
            ToTarget(bindingToSyntax, selector(typeof(T)), fallback, bindToTarget);
        }

        /// <summary>
        /// Adds a convenient helper extension to <see cref="IBindingToSyntax{T}"/>.
        /// This method enables conditional binding based on the binding target type.
        /// If the <see paramref="selector"/>is true, a binding for the target is set up.
        /// Otherwise the fallback is used.
        /// </summary>
        /// <typeparam name="T">the binding target</typeparam>
        /// <param name="bindingToSyntax">The object for which the methods is called</param>
        /// <param name="selector">selector whether to use the target.</param>
        /// <param name="fallback">The fallback to use when <paramref name="selector"/> is <c>false</c>.</param>
        /// <param name="bindToTarget">The code to execute when binding to the target.</param>
        public static void ToTarget<T>(this IBindingToSyntax<T> bindingToSyntax, bool selector, T fallback, Action<IBindingToSyntax<T>> bindToTarget)
        {
            if (bindingToSyntax == null)
            {
                throw new ArgumentNullException(nameof(bindingToSyntax));
            }

            // bindToTarget is checked even when the fallback branch will be taken.
            if (bindToTarget == null)
            {
                throw new ArgumentNullException(nameof(bindToTarget));
            }

            if (selector)
            {
                bindToTarget(bindingToSyntax);
            }
            else
            {
                // The fallback becomes a constant binding, so every resolution of T yields that
                // one instance.
                bindingToSyntax.ToConstant(fallback);
            }
        }
    }
}
