using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
  public static partial class LantavoUnitaryJobPageHelperStatic
  {
    /// <summary>
    /// Sorts the pages of <paramref name="jobItem"/> by <paramref name="sortBy"/> with the keys of
    /// <see cref="SortJobPages(ObservableCollection{LantavoUnitaryJobPage}, LantavoSortPagesBy, bool)"/>;
    /// the model pages are moved, not replaced.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="jobItem"/> ist null</exception>
    public static void SortJobPages(this LantavoJobItem jobItem, LantavoSortPagesBy sortBy, bool useDescendingOrder)
    {
      if (jobItem == null)
        throw new ArgumentNullException(nameof(jobItem));
      var unitaryJobPages = new ObservableCollection<LantavoUnitaryJobPage>(jobItem.JobPages.Select(x => new LantavoUnitaryJobPage(x)));
      try
      {
        unitaryJobPages.SortJobPages(sortBy, useDescendingOrder);
        jobItem.JobPages.UpdateFromList(unitaryJobPages.Select(x => x.ModelJobPage).ToList(), null);
      }
      finally
      {
        foreach (var unitaryJobPage in unitaryJobPages)
          unitaryJobPage.CleanUp();
      }
    }
  }
}
