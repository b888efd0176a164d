// Stand-in for the Infragistics WPF controls (commercial, not served): the client names these namespaces in
// using directives only and uses no type from them; one internal marker type each makes the namespace exist.
namespace Infragistics.Windows.Controls { internal static class NamespaceMarker { } }
namespace Infragistics.Windows.Helpers { internal static class NamespaceMarker { } }
namespace Infragistics.Windows.Themes { internal static class NamespaceMarker { } }
namespace Infragistics.Windows.Input { internal static class NamespaceMarker { } }
namespace Infragistics.Controls.Editors { internal static class NamespaceMarker { } }
