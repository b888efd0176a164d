/*
 * Supports WPF markup loading in two ways. A reflection helper lets XAML create objects, read and
 * set properties, build delegates and attach events, including on non-public members. Resource
 * dictionary classes each load their XAML once through Application.LoadComponent. Warning 1591,
 * for missing XML documentation, is turned off here and restored at the end. Only
 * PrinolorWpfWindowResourceDictionary has code-behind: handlers that close, maximize or restore,
 * minimize and drag the window that a templated element belongs to. The other dictionaries declare
 * no constructor, so their markup loads only when InitializeComponent is called.
 */
#pragma warning disable 1591

namespace XamlGeneratedNamespace {
    
    
    /// <summary>
    /// GeneratedInternalTypeHelper
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.5.0")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class GeneratedInternalTypeHelper : global::System.Windows.Markup.InternalTypeHelper {

        protected override object CreateInstance(global::System.Type type, global::System.Globalization.CultureInfo culture) {
            // NonPublic is passed alongside Public, so internal types and non-public constructors
            // can be instantiated.
            return global::System.Activator.CreateInstance(type, global::System.Reflection.BindingFlags.CreateInstance| global::System.Reflection.BindingFlags.Instance| global::System.Reflection.BindingFlags.Public| global::System.Reflection.BindingFlags.NonPublic, null, null, culture);
        }
        
        protected override object GetPropertyValue(global::System.Reflection.PropertyInfo propertyInfo, object target, global::System.Globalization.CultureInfo culture) {
            // Reads go through PropertyInfo with default binding flags and the supplied culture.
            return propertyInfo.GetValue(target, global::System.Reflection.BindingFlags.Default, null, null, culture);
        }

        protected override void SetPropertyValue(global::System.Reflection.PropertyInfo propertyInfo, object target, object value, global::System.Globalization.CultureInfo culture) {
            // Writes mirror GetPropertyValue, using the same flags and culture.
            propertyInfo.SetValue(target, value, global::System.Reflection.BindingFlags.Default, null, null, culture);
        }

        protected override global::System.Delegate CreateDelegate(global::System.Type delegateType, object target, string handler) {
            // Invokes a non-public instance method named _CreateDelegate on the target; if the
            // target's type lacks it, InvokeMember throws MissingMethodException.
            return (global::System.Delegate) target.GetType().InvokeMember("_CreateDelegate", (global::System.Reflection.BindingFlags.InvokeMethod | (global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic)), null, target, new object[] {delegateType, handler}, null);
        }

        /// <summary>
        /// Attaches the handler through EventInfo, which also works for events declared on the
        /// target's type.
        /// </summary>
        protected override void AddEventHandler(global::System.Reflection.EventInfo eventInfo, object target, global::System.Delegate handler) {
            ((global::System.Reflection.EventInfo)eventInfo).AddEventHandler(target, handler);
        }
    }
}

namespace De.Lantavo.Client.RichClient.Resource {
    
    /// <summary>
    /// LantavoComboEditorResourceDictionary
    /// </summary>
    public class LantavoComboEditorResourceDictionary : global::System.Windows.ResourceDictionary, global::System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// Makes InitializeComponent load the markup at most once per instance.
        /// </summary>
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.5.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            global::System.Uri resourceLocater = new global::System.Uri("/VelbeNia;component/resources/scpcomboeditorresourcedictionary.xaml" +
                    "", global::System.UriKind.Relative);
            
            #line 1 "..\..\resources\scpcomboeditorresourcedictionary.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.5.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // Handles no connection IDs; it only marks the content as loaded, so a later
            // InitializeComponent call returns early.
            this._contentLoaded = true;
        }
    }
    
    /// <summary>
    /// PrinolorWpfWindowResourceDictionary
    /// </summary>
    public class PrinolorWpfWindowResourceDictionary : global::System.Windows.ResourceDictionary, global::System.Windows.Markup.IComponentConnector, global::System.Windows.Markup.IStyleConnector {
        
        /// <summary>
        /// Same load-once guard as the other dictionaries.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// Loads its markup in the constructor, so the window handlers are in place as soon as the
        /// dictionary exists.
        /// </summary>
        public PrinolorWpfWindowResourceDictionary() {
            InitializeComponent();
        }

        private void BtnClose_Click(object sender, global::System.Windows.RoutedEventArgs e) {
            // Acts only when the sender's TemplatedParent is a Window, meaning the button sits in
            // a window's control template; elsewhere the click does nothing.
            if (sender is global::System.Windows.FrameworkElement element && element.TemplatedParent is global::System.Windows.Window window) {
                window.Close();
            }
        }

        private void BtnRestore_Click(object sender, global::System.Windows.RoutedEventArgs e) {
            if (sender is global::System.Windows.FrameworkElement element && element.TemplatedParent is global::System.Windows.Window window) {
                // Normal becomes Maximized; Maximized or Minimized becomes Normal.
                window.WindowState = window.WindowState == global::System.Windows.WindowState.Normal
                    ? global::System.Windows.WindowState.Maximized
                    : global::System.Windows.WindowState.Normal;
            }
        }

        private void BtnMinimize_Click(object sender, global::System.Windows.RoutedEventArgs e) {
            // Uses the same TemplatedParent check as the other handlers, so the button only works
            // inside a window template.
            if (sender is global::System.Windows.FrameworkElement element && element.TemplatedParent is global::System.Windows.Window window) {
                window.WindowState = global::System.Windows.WindowState.Minimized;
            }
        }

        private void WindowBorderButtonGrid_MouseLeftButtonDown(object sender, global::System.Windows.Input.MouseButtonEventArgs e) {
            if (sender is global::System.Windows.FrameworkElement element && element.TemplatedParent is global::System.Windows.Window window) {
                // WPF's DragMove throws unless the left mouse button is down, which holds here
                // because it runs from MouseLeftButtonDown.
                window.DragMove();
            }
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.5.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            global::System.Uri resourceLocater = new global::System.Uri("/VelbeNia;component/views/resource/kcswpfwindowresourcedictionary.xaml", global::System.UriKind.Relative);
            
            #line 1 "..\..\views\resource\kcswpfwindowresourcedictionary.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.5.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // No connection IDs are handled here; markup elements outside styles are not wired.
            this._contentLoaded = true;
        }

        /// <summary>
        /// Called for elements inside styles or templates, where each element gets a connection ID.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.5.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            // Connection 1 is a Grid that gets the drag handler; any other ID is ignored.
            if (connectionId == 1) {
                    
                    #line 373 "..\..\views\resource\kcswpfwindowresourcedictionary.xaml"
                    ((global::System.Windows.Controls.Grid)(target)).MouseLeftButtonDown += new global::System.Windows.Input.MouseButtonEventHandler(this.WindowBorderButtonGrid_MouseLeftButtonDown);
                    
                    #line default
                    #line hidden
            }
        }
    }
    
    /// <summary>
    /// LantavoAnonymizingTextEditorResourceDictionary
    /// </summary>
    public class LantavoAnonymizingTextEditorResourceDictionary : global::System.Windows.ResourceDictionary, global::System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// Same load-once guard; this dictionary only loads markup and has no handlers.
        /// </summary>
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.5.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            global::System.Uri resourceLocater = new global::System.Uri("/VelbeNia;component/resources/scpanonymizingtexteditorresourcedictionary.xam" +
                    "l", global::System.UriKind.Relative);
            
            #line 1 "..\..\resources\scpanonymizingtexteditorresourcedictionary.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.5.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // Handles no connection IDs and only marks the content as loaded.
            this._contentLoaded = true;
        }
    }
    
    /// <summary>
    /// LantavoPageAnchorEditorResourceDictionary
    /// </summary>
    public class LantavoPageAnchorEditorResourceDictionary : global::System.Windows.ResourceDictionary, global::System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// Same load-once guard as the other markup-only dictionaries.
        /// </summary>
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.5.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            global::System.Uri resourceLocater = new global::System.Uri("/VelbeNia;component/resources/scppageanchoreditorresourcedictionary.xaml", global::System.UriKind.Relative);
            
            #line 1 "..\..\resources\scppageanchoreditorresourcedictionary.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.5.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // Handles no connection IDs and only marks the content as loaded.
            this._contentLoaded = true;
        }
    }
    
    /// <summary>
    /// LantavoPageCopiesEditorResourceDictionary
    /// </summary>
    public class LantavoPageCopiesEditorResourceDictionary : global::System.Windows.ResourceDictionary, global::System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// Same load-once guard as the other markup-only dictionaries.
        /// </summary>
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.5.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            global::System.Uri resourceLocater = new global::System.Uri("/VelbeNia;component/resources/scppagecopieseditorresourcedictionary.xaml", global::System.UriKind.Relative);
            
            #line 1 "..\..\resources\scppagecopieseditorresourcedictionary.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.5.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // Handles no connection IDs and only marks the content as loaded.
            this._contentLoaded = true;
        }
    }
    
    /// <summary>
    /// LantavoEntryEditorResourceDictionary
    /// </summary>
    public class LantavoEntryEditorResourceDictionary : global::System.Windows.ResourceDictionary, global::System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// Same load-once guard as the other markup-only dictionaries.
        /// </summary>
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.5.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            global::System.Uri resourceLocater = new global::System.Uri("/VelbeNia;component/views/resource/scpentryeditorresourcedictionary.xaml", global::System.UriKind.Relative);
            
            #line 1 "..\..\views\resource\scpentryeditorresourcedictionary.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.5.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // Handles no connection IDs and only marks the content as loaded.
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
