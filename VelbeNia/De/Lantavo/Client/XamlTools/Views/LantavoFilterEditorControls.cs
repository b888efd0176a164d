using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views
{
    // The print quality preset editor shows these per colour space in its expanders; each holds the
    // preset administration filter controls of its topic.

    /// <summary>Black and white point of the Lab colour space.</summary>
    public class LantavoLabBwPointEditorControl : UserControl
    {
        public LantavoLabBwPointEditorControl()
        {
            Content = new LantavoPresetAdministrationFilterLabBlackWhiteControl();
        }
    }

    /// <summary>Black and white point of gray scale.</summary>
    public class LantavoGrayBwPointEditorControl : UserControl
    {
        public LantavoGrayBwPointEditorControl()
        {
            Content = new LantavoPresetAdministrationFilterGrayBlackWhiteControl();
        }
    }

    /// <summary>Further gray scale settings.</summary>
    public class LantavoGrayAdvancedEditorControl : UserControl
    {
        public LantavoGrayAdvancedEditorControl()
        {
            Content = new LantavoPresetAdministrationFilterGrayMiscControl();
        }
    }

    /// <summary>Special filters of gray scale.</summary>
    public class LantavoGraySpecialFilterEditorControl : UserControl
    {
        public LantavoGraySpecialFilterEditorControl()
        {
            Content = new LantavoPresetAdministrationFilterGraySpecialControl();
        }
    }

    /// <summary>Post processing of black and white.</summary>
    public class LantavoBwPostProcessingEditorControl : UserControl
    {
        public LantavoBwPostProcessingEditorControl()
        {
            var panel = new StackPanel();
            panel.Children.Add(new LantavoPresetAdministrationFilterBlackMiscControl());
            panel.Children.Add(new LantavoPresetAdministrationFilterBlackKipControl());
            Content = panel;
        }
    }

    /// <summary>ICC options of the colour management (LantavoIccOptionsEditorControl.xaml), bound to the editor's ColorManagement.</summary>
    public partial class LantavoIccOptionsEditorControl : UserControl
    {
        public LantavoIccOptionsEditorControl()
        {
            InitializeComponent();
        }
    }
}
