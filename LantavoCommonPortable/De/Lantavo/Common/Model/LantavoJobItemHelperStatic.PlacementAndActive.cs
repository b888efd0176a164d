using System.Collections.Generic;

namespace De.Lantavo.Common.Model
{
  // Members the WPF client (018) calls on the job areas of a selection.
  public static partial class LantavoJobItemHelperStatic
  {
    public static void PropagateAnchorRoll(this IEnumerable<LantavoJobArea> jobAreas, LantavoAnchorRoll anchorRoll)
      => ForEachArea(jobAreas, x => (x.PlacementSetting ??= new LantavoPlacementSetting()).AnchorRoll = anchorRoll);

    public static void PropagatePlacementMode(this IEnumerable<LantavoJobArea> jobAreas, LantavoPlacementMode placementMode)
      => ForEachArea(jobAreas, x => (x.PlacementSetting ??= new LantavoPlacementSetting()).PlacementMode = placementMode);

    public static void PropagateAnchorPage(this IEnumerable<LantavoJobArea> jobAreas, LantavoAnchorPage anchorPage)
      => ForEachArea(jobAreas, x => (x.PlacementSetting ??= new LantavoPlacementSetting()).AnchorPage = anchorPage);

    /// <summary>The user sid of the scaling/placement preset the areas share; null when they differ.</summary>
    public static string CalculateUnitaryScalingPlacementPresetUserSid(this IEnumerable<LantavoJobArea> jobAreas)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator(jobAreas, x => x?.ScalingPlacementPresetUserSid);

    /// <summary>The media of the page's areas (see <see cref="CalculateUnitaryMediaInfoSubset(IEnumerable{LantavoJobArea}, ILantavoMediaInfoSubsetProvider)"/>).</summary>
    public static LantavoMediaInfoSubset CalculateUnitaryMediaInfoSubset(LantavoJobPage jobPage)
      => CalculateUnitaryMediaInfoSubset(jobPage?.JobAreas, jobPage?.Providers?.MediaInfoSubsetProvider);

    /// <summary>Sets the state of all job objects below the item (see <see cref="PropagateUnitaryActive(IEnumerable{LantavoJobObject}, LantavoProcessState)"/>).</summary>
    public static void PropagateUnitaryActive(this ILantavoJobCreationListItem creationListItem, LantavoProcessState state)
    {
      switch (creationListItem)
      {
        case LantavoJobItem jobItem:
          jobItem.AllJobObjects().PropagateUnitaryActive(state);
          break;
        case LantavoJobFile jobFile:
          jobFile.AllJobObjects().PropagateUnitaryActive(state);
          break;
        case LantavoJobPage jobPage:
          jobPage.AllJobObjects().PropagateUnitaryActive(state);
          break;
        case LantavoJobArea jobArea:
          jobArea.AllJobObjects().PropagateUnitaryActive(state);
          break;
        case LantavoJobPanel jobPanel:
          jobPanel.JobObjects.PropagateUnitaryActive(state);
          break;
        case LantavoJobObject jobObject:
          new[] { jobObject }.PropagateUnitaryActive(state);
          break;
      }
    }
  }
}
