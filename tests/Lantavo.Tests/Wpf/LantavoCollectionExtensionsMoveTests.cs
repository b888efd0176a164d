/*
 * Traces the Move extension on four pages, first with relative offsets and then with an absolute
 * index.
 */
using System.Collections.ObjectModel;
using De.Lantavo.Common;
using Xunit;

namespace Lantavo.Tests.Wpf
{
    /// <summary>Moving the selected pages of the job creator one place up or down, or to the start.</summary>
    public class LantavoCollectionExtensionsMoveTests
    {
        [Fact]
        public void RelativeMovesKeepTheSelectedItemsInOrderAndStopAtTheEnds()
        {
            var pages = new ObservableCollection<string> { "a", "b", "c", "d" };

            // d is already last, so the block cannot move down and nothing changes.
            pages.Move(new[] { "c", "d" }, 1, true);
            Assert.Equal(new[] { "a", "b", "c", "d" }, pages);

            pages.Move(new[] { "b", "d" }, -1, true);
            Assert.Equal(new[] { "b", "a", "d", "c" }, pages);

            // b is already first and stays put, while d still moves up past a.
            pages.Move(new[] { "b", "d" }, -1, true);
            Assert.Equal(new[] { "b", "d", "a", "c" }, pages);

            // With false the offset is an index, so c goes to position 0.
            pages.Move(new[] { "c" }, 0, false);
            Assert.Equal(new[] { "c", "b", "d", "a" }, pages);
        }
    }
}
