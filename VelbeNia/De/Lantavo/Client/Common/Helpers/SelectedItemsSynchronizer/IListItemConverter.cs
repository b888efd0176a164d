namespace De.Lantavo.Client.Common.Helpers.SelectedItemsSynchronizer
{
    /// <summary>
    /// Maps items both ways between a master list and a synchronized target list. ConvertBack must
    /// reverse Convert so that selections can be matched again.
    /// </summary>
    public interface IListItemConverter
    {
        /// <summary>
        /// Converts the list item from the master list into a synchronized item.
        /// </summary>
        /// <param name="masterListItem">List item from the master list.</param>
        /// <returns>Synchronized item.</returns>
        object Convert(object masterListItem);

        /// <summary>
        /// Converts the synchronized the item from the target list into a compatible item for the master list.
        /// </summary>
        /// <param name="targetListItem">Synchronized item for the target list.</param>
        /// <returns>List item for the master list.</returns>
        object ConvertBack(object targetListItem);
    }
}
