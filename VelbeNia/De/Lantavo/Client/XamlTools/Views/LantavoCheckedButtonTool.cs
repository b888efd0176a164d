namespace De.Lantavo.Client.XamlTools.Views
{
    using System.Windows;

    using Infragistics.Windows.Ribbon;

    /// <summary>
    /// Represents a <see cref="ButtonTool"/> that indicates checked state like a <see cref="System.Windows.Controls.Primitives.ToggleButton"/>.
    /// </summary>
    public class LantavoCheckedButtonTool : ButtonTool
    {
        /// <summary>
        /// Gets or sets a value indicating whether this tool is 'checked'.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return (bool)this.GetValue(IsCheckedProperty);
            }
            set
            {
                this.SetValue(IsCheckedProperty, value);
            }
        }

        /// <summary>
        /// The dependency property for the <see cref="LantavoCheckedButtonTool.IsChecked"/> property.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(LantavoCheckedButtonTool));
    }
}
