using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>Searches of the element tree.</summary>
    public static class LantavoVisualTreeExtensions
    {
        /// <summary>
        /// All elements of type <typeparamref name="T"/> below <paramref name="root"/> (and the root
        /// itself if <paramref name="includeSelf"/>), depth first. Follows the logical tree as well as
        /// the visual tree, so content that is not shown (e.g. unselected tabs) is found too.
        /// </summary>
        public static IEnumerable<T> GetDescendants<T>(this DependencyObject root, bool includeSelf) where T : class
        {
            if (root == null)
                yield break;

            var visited = new HashSet<DependencyObject>();
            var stack = new Stack<DependencyObject>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var current = stack.Pop();
                if (!visited.Add(current))
                    continue;
                if ((includeSelf || current != root) && current is T match)
                    yield return match;

                foreach (var child in Enumerable.Reverse(Children(current)))
                    stack.Push(child);
            }
        }

        /// <summary>The nearest element of type <typeparamref name="T"/> at or above <paramref name="source"/>, or null.</summary>
        public static T VisualUpwardSearch<T>(this DependencyObject source) where T : DependencyObject
        {
            while (source != null && !(source is T))
                source = source is Visual || source is Visual3D ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);
            return source as T;
        }

        /// <summary>
        /// The nearest element of type <typeparamref name="T"/> above <paramref name="source"/> (or the source
        /// itself if <paramref name="includeSelf"/>), or null.
        /// </summary>
        public static T GetAncestor<T>(this DependencyObject source, bool includeSelf) where T : class
        {
            var current = includeSelf || source == null ? source : Parent(source);
            while (current != null && !(current is T))
                current = Parent(current);
            return current as T;
        }

        /// <summary>
        /// The bounds of <paramref name="element"/> in the coordinates of its window, or of the screen if
        /// <paramref name="onScreen"/>. An element that is not shown gives its own bounds.
        /// </summary>
        public static Rect CalculateAbsolutePlacement(this FrameworkElement element, bool onScreen)
        {
            var bounds = new Rect(0, 0, element.ActualWidth, element.ActualHeight);
            if (onScreen)
                return PresentationSource.FromVisual(element) == null ? bounds : new Rect(element.PointToScreen(bounds.TopLeft), element.PointToScreen(bounds.BottomRight));
            var window = Window.GetWindow(element);
            return window == null || window == element ? bounds : element.TransformToAncestor(window).TransformBounds(bounds);
        }

        private static DependencyObject Parent(DependencyObject source) =>
            (source is Visual || source is Visual3D ? VisualTreeHelper.GetParent(source) : null) ?? LogicalTreeHelper.GetParent(source);

        private static List<DependencyObject> Children(DependencyObject parent)
        {
            var children = LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>().ToList();
            if (parent is Visual || parent is Visual3D)
            {
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    if (!children.Contains(child))
                        children.Add(child);
                }
            }
            return children;
        }
    }
}
