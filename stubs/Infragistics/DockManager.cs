// Stand-in for the Infragistics WPF dock manager (commercial, not served): a plain WPF ContentControl whose
// layout (visibility and size of the named elements inside it) can be saved to and loaded from XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace Infragistics.Windows.DockManager
{
    public class XamDockManager : System.Windows.Controls.ContentControl
    {
        /// <summary>Writes visibility, width and height of every named element inside the dock manager.</summary>
        public string SaveLayout()
        {
            return new XElement("xamDockManager",
                NamedElements().Select(x => new XElement("element",
                    new XAttribute("name", x.Name),
                    new XAttribute("visibility", x.Visibility),
                    new XAttribute("width", x.Width),
                    new XAttribute("height", x.Height)))).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Applies a layout written by SaveLayout. Before the dock manager is loaded its elements are not
        /// there yet: with loadAsyncIfBlocked the layout is then applied on Loaded and false is returned.
        /// </summary>
        public bool LoadLayout(string layout, bool loadAsyncIfBlocked)
        {
            if (layout == null)
                throw new ArgumentNullException(nameof(layout));
            XElement root = XElement.Parse(layout);
            if (!IsLoaded && loadAsyncIfBlocked)
            {
                RoutedEventHandler handler = null;
                handler = (s, e) =>
                {
                    Loaded -= handler;
                    ApplyLayout(root);
                };
                Loaded += handler;
                return false;
            }
            ApplyLayout(root);
            return true;
        }

        private void ApplyLayout(XElement root)
        {
            Dictionary<string, FrameworkElement> elements = NamedElements().GroupBy(x => x.Name).ToDictionary(g => g.Key, g => g.First());
            foreach (XElement element in root.Elements("element"))
            {
                if (!elements.TryGetValue((string)element.Attribute("name") ?? string.Empty, out FrameworkElement target))
                    continue;
                target.Visibility = (Visibility)Enum.Parse(typeof(Visibility), (string)element.Attribute("visibility"));
                target.Width = (double)element.Attribute("width");
                target.Height = (double)element.Attribute("height");
            }
        }

        private IEnumerable<FrameworkElement> NamedElements() =>
            Descendants(this).OfType<FrameworkElement>().Where(x => !string.IsNullOrEmpty(x.Name));

        private static IEnumerable<DependencyObject> Descendants(DependencyObject root)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(root))
            {
                if (child is DependencyObject d)
                {
                    yield return d;
                    foreach (DependencyObject x in Descendants(d))
                        yield return x;
                }
            }
        }
    }
}
