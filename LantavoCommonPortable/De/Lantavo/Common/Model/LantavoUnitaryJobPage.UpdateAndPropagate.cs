using System;
using System.Linq;
using System.Threading.Tasks;

namespace De.Lantavo.Common.Model
{
    // Members the WPF client (018) calls on a unitary job page.
    public partial class LantavoUnitaryJobPage
    {
        /// <summary>
        /// Re-reads the unitary values after a change of the given category; a page re-reads all of
        /// them whatever the category.
        /// </summary>
        public Task UpdateAsync(Enum updateCategory) => UpdateAsync();

        /// <summary>
        /// Writes the scaling and the placement setting to all areas of the page and recalculates
        /// them; a setting that is null or not unitary leaves the areas' own setting.
        /// </summary>
        public void PropagateScalingPlacementBy(LantavoUnitaryScalingSetting unitaryScalingSetting, LantavoUnitaryPlacementSetting unitaryPlacementSetting)
        {
            foreach (var jobArea in Areas.ToList())
            {
                if (unitaryScalingSetting != null && !unitaryScalingSetting.NonUnitary)
                    jobArea.ScalingSetting = new LantavoScalingSetting(unitaryScalingSetting);
                if (unitaryPlacementSetting != null && !unitaryPlacementSetting.NonUnitary)
                    jobArea.PlacementSetting = new LantavoPlacementSetting(unitaryPlacementSetting);
                jobArea.CalculateEffectiveScalingPlacement(true);
            }
            Refresh();
        }
    }
}
