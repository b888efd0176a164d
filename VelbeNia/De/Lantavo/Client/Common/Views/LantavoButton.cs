using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>Button of the client's windows.</summary>
    public class LantavoButton : Button
    {
    }

    /// <summary>Combo box that offers an empty (null) item before the items of its source, so a choice can be cleared.</summary>
    public class LantavoComboBoxWithNullItem : ComboBox
    {
        static LantavoComboBoxWithNullItem()
        {
            ItemsSourceProperty.OverrideMetadata(typeof(LantavoComboBoxWithNullItem), new FrameworkPropertyMetadata(null, null, CoerceItemsSource));
        }

        private static object CoerceItemsSource(DependencyObject d, object value)
        {
            if (!(value is IEnumerable items) || value is CompositeCollection)
                return value;

            return new CompositeCollection { (object)null, new CollectionContainer { Collection = items } };
        }
    }
}
