using System;
using System.Collections.ObjectModel;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Base class to expose a tag filtered selection of printmode mediainfo or colorspace
    /// </summary>
    public class LantavoTagFilteredSubset<T> : LantavoTag
    {
        /// <summary>Name of the PositiveFilteredSubsets property.</summary>
        public const string PositiveFilteredSubsetsPropertyName = "PositiveFilteredSubsets";

        /// <summary>Name of the NegativeFilteredSubsets property.</summary>
        public const string NegativeFilteredSubsetsPropertyName = "NegativeFilteredSubsets";

        /// <summary>
        /// Gets the list of used subsets. based on changed and derived classes
        /// Alias "Active" subsets
        /// </summary>
        public ObservableCollection<T> PositiveFilteredSubsets
        {
            // Both lists are created once and never replaced, so bindings to them stay valid. Only
            // their contents change, and each change raises collection notifications.
            get;
        } = new ObservableCollection<T>();

        /// <summary>
        /// Gets the list of unused subsets. based on changed and derived classes
        /// Alias "Inactive" subsets
        /// </summary>
        public ObservableCollection<T> NegativeFilteredSubsets
        {
            get;
        } = new ObservableCollection<T>();

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoTagFilteredSubset{T}"/> class.
        /// </summary>
        /// <param name="tag">The tag.</param>
        public LantavoTagFilteredSubset(LantavoTag tag)
        {
            // A subset cannot exist without a source tag to take its display name, visibility,
            // type and id from.
            if (tag is null)
            {
                throw new ArgumentNullException(nameof(tag));
            }

            // The tag's values are copied at construction and the tag itself is not kept, so later
            // changes to the source tag do not show up here.
            this.DisplayName = tag.DisplayName;
            this.IsVisible = tag.IsVisible;
            this.TagType = tag.TagType;
            this.Id = tag.Id;
        }
    }
}
