using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// A class to encapsulate cost tracking information
    /// </summary>
    public class LantavoExecutingCommandCostTrackingEventArgs : LantavoExecutingCommandBaseEventArgs
    {
        #region Properties

        /// <summary>Gets or sets the cost tracking data.</summary>
        public LantavoCostTrackingData CostTrackingData { get; private set; }

        /// <summary>Gets or sets the object probject id.</summary>
        public long PrintObjectId { get; private set; }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoExecutingCommandCostTrackingEventArgs" /> class.
        /// </summary>
        /// <param name="commandParameter">Command parameter.</param>
        /// <param name="costTrackingData">The cost tracking data.</param>
        /// <param name="printObjectId">The object probject id.</param>
        public LantavoExecutingCommandCostTrackingEventArgs(LantavoGffCommandParameter commandParameter, LantavoCostTrackingData costTrackingData, long printObjectId)
            : base(commandParameter)
        {
            // The cost data is stored by reference. The id identifies which print object the data
            // belongs to.
            CostTrackingData = costTrackingData;
            PrintObjectId = printObjectId;
        }

        #endregion
    }
}
