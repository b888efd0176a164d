using System.Collections.Generic;

namespace De.Lantavo.Common.Model
{
    // Members the WPF client (018) reads through the list entry classes (e.g. LantavoPageSizeGroupHelper.IdComparer).
    public abstract partial class LantavoListEntry<T, TIconKey>
    {
        /// <summary>Equal when the ids are equal (<see cref="LantavoListEntry.IdComparer"/>).</summary>
        public static readonly IEqualityComparer<ILantavoListEntry> IdComparer = LantavoListEntry.IdComparer;
    }
}
