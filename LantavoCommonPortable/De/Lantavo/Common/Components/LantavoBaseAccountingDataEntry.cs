using System;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common.Components
{
    /// <summary>
    /// Basic accounting derived classes.
    /// </summary>
    public abstract class LantavoBaseAccountingDataEntry
    {
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        public string UserName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the job number.
        /// </summary>
        /// <value>
        /// The job number.
        /// </value>
        public string JobNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the area.
        /// </summary>
        /// <value>
        /// The area.
        /// </value>
        public double Area
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the unit system.
        /// </summary>
        /// <value>
        /// The unit system.
        /// </value>
        public LantavoUnitSystem UnitSystem
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the time the job has been started.
        /// </summary>
        /// <value>
        /// The start time.
        /// </value>
        public DateTime StartedAt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the time the job has been finished.
        /// </summary>
        /// <value>
        /// The finish time.
        /// </value>
        public DateTime FinishedAt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the type of the job.
        /// </summary>
        /// <value>
        /// The type of the job.
        /// </value>
        public LantavoJobTypes JobType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is color.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is color; otherwise, <c>false</c>.
        /// </value>
        public bool IsColor
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>
        /// The color as color enum.
        /// </value>
        public LantavoColorantColor MonochromeColorant
        {
            get;

            set;
        }
    }
}
