/*
 * Declares the attached SortBy property, of type LantavoSortFilesBy with default JobPage, so XAML
 * can put a job-file sort order on any DependencyObject; the static Set and Get accessors are what
 * XAML calls, and both reject a null target.
 */
using System;
using System.Windows;
using De.Lantavo.Common;

namespace De.Lantavo.Client.XamlTools.ViewHelpers
{
    /// <summary>
    /// This class allows to access the sorting of job files because it contains the sorting property and accessors
    /// </summary>
    public static class LantavoSortJobFiles
    {
        public static readonly DependencyProperty SortByProperty =
            DependencyProperty.RegisterAttached("SortBy", typeof(LantavoSortFilesBy), typeof(LantavoSortJobFiles), new PropertyMetadata(LantavoSortFilesBy.JobPage));

        public static void SetSortBy(DependencyObject value, LantavoSortFilesBy sortByFiles)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            value.SetValue(SortByProperty, sortByFiles);
        }

        public static LantavoSortFilesBy GetSortBy(DependencyObject value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // The cast holds because the property is registered with type LantavoSortFilesBy, so
            // SetValue accepts no other type and the default is of that type too.
            return (LantavoSortFilesBy)value.GetValue(SortByProperty);
        }
    }
}
