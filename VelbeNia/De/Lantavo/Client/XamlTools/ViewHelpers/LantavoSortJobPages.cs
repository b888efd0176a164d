using System;
using System.Windows;
using De.Lantavo.Common;

namespace De.Lantavo.Client.XamlTools.ViewHelpers
{
    /// <summary>
    /// This class allows to access the sorting of job sets because it contains the sorting property and contaitens accessors
    /// </summary>
    public static class LantavoSortJobPages
    {
        /// <summary>
        /// Attached so that a view can declare how job pages are ordered. It defaults to NoOrder,
        /// so pages keep their source order unless this is set.
        /// </summary>
        public static readonly DependencyProperty SortByProperty =
            DependencyProperty.RegisterAttached("SortBy", typeof(LantavoSortPagesBy), typeof(LantavoSortJobPages), new PropertyMetadata(LantavoSortPagesBy.NoOrder));

        /// <summary>
        /// Throws on a null target because the setter is normally called from XAML on an existing
        /// element.
        /// </summary>
        public static void SetSortBy(DependencyObject value, LantavoSortPagesBy sortPagesBy)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            value.SetValue(SortByProperty, sortPagesBy);
        }

        public static LantavoSortPagesBy GetSortBy(DependencyObject value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // The cast cannot fail, because the registration fixes the type and the default is a
            // valid value.
            return (LantavoSortPagesBy)value.GetValue(SortByProperty);
        }
    }
}
