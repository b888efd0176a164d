// Stand-in for the Infragistics WPF controls (commercial, not served): the visual-tree helper the client calls.
using System;
using System.Windows;
using System.Windows.Media;

namespace Infragistics.Windows
{
    public static class Utilities
    {
        /// <summary>Walks up the visual (else logical) tree and returns the first ancestor of the given type.</summary>
        public static DependencyObject GetAncestorFromType(DependencyObject descendant, Type type, bool allowSubclassesOfType)
        {
            DependencyObject current = descendant == null ? null : GetParent(descendant);
            while (current != null)
            {
                Type currentType = current.GetType();
                if (currentType == type || (allowSubclassesOfType && type.IsAssignableFrom(currentType)))
                    return current;
                current = GetParent(current);
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            DependencyObject parent = null;
            if (child is Visual || child is System.Windows.Media.Media3D.Visual3D)
                parent = VisualTreeHelper.GetParent(child);
            if (parent == null && child is FrameworkElement fe)
                parent = fe.Parent ?? fe.TemplatedParent;
            if (parent == null && child is FrameworkContentElement fce)
                parent = fce.Parent;
            return parent;
        }
    }
}
