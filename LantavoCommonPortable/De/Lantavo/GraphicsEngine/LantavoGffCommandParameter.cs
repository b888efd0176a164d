using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Security.Permissions;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// A base class for any command parameter.
    /// </summary>
    public abstract class LantavoGffCommandParameter : MarshalByRefObject
    {
        #region Properties

        /// <summary>The tag of the job.</summary>
        /// <remarks>
        /// The tag is not used by the processing engine at all.
        /// It can be anything. For example, a Guid to uniquely identify the job after it had been processed.
        /// </remarks>
        public object Tag { get; private set; }

        /// <summary>Gets the command type.</summary>
        public LantavoGffCommandType CommandType { get; private set; }

        /// <summary>Gets the command priority.</summary>
        public LantavoGffCommandPriority CommandPriority { get; private set; }

        /// <summary>Gets or sets the rank of the parent job. A higher value indicates a higher job priority.</summary>
        public double JobRank { get; set; }

        /// <summary>
        /// Gets or sets the log file.
        /// </summary>
        public string LogFile { get; set; }

        /// <summary>Gets the progress event handler.</summary>
        public EventHandler<LantavoExecutingCommandProgressEventArgs> ProgressEventHandler { get; private set; }

        /// <summary>Gets or sets the original file name.</summary>
        public string OriginalFileName { get; set; }

        #endregion

        #region Construction

        /// <summary>Initializes a new instance of the <see cref="LantavoGffCommandParameter"/> class.</summary>
        /// <param name="commandType">Type of the command.</param>
        /// <param name="commandPriority">The command priority.</param>
        /// <param name="tag">Tag.</param>
        /// <param name="progressEventHandler">The progress event handler.</param>
        /// <remarks>ExecutingCommand* event handlers are allowed to be null.</remarks>
        protected LantavoGffCommandParameter(LantavoGffCommandType commandType, LantavoGffCommandPriority commandPriority, object tag, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
        {
            // Type and priority are fixed at construction and only readable afterwards, so the
            // queue order of a command cannot change once it is built.
            CommandPriority = commandPriority;
            CommandType = commandType;
            Tag = tag;
            // A null progress handler is allowed; consumers have to check for it before raising
            // progress.
            ProgressEventHandler = progressEventHandler;
        }

        #endregion

        #region Overrides

        /// <summary>Obtains a lifetime service object to control the lifetime policy for this instance.</summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override Object InitializeLifetimeService()
        {
            // The lease is set up through reflection by property name, and each property is
            // skipped when it is absent or read-only.
            object lease = base.InitializeLifetimeService();

            // The first lease lasts five minutes.
            PropertyInfo prop = lease.GetType().GetProperty("InitialLeaseTime", BindingFlags.Public | BindingFlags.Instance);
            if ((null != prop) && (prop.CanWrite))
                prop.SetValue(lease, TimeSpan.FromMinutes(5), null);

            // Each remote call renews the lease for another five minutes, so a parameter that is
            // still in use stays alive.
            prop = lease.GetType().GetProperty("RenewOnCallTime", BindingFlags.Public | BindingFlags.Instance);
            if ((null != prop) && (prop.CanWrite))
                prop.SetValue(lease, TimeSpan.FromMinutes(5), null);

            // A sponsor gets two minutes to answer before the lease runs out.
            prop = lease.GetType().GetProperty("SponsorshipTimeout", BindingFlags.Public | BindingFlags.Instance);
            if ((null != prop) && (prop.CanWrite))
                prop.SetValue(lease, TimeSpan.FromMinutes(2), null);

            return lease;
        }

        /// <summary>Provides diagnostics information.</summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            // Invariant culture keeps the diagnostic text independent of locale.
            return String.Format(CultureInfo.InvariantCulture, "(CommandType={0}, CommandPriority={1})", this.CommandType, this.CommandPriority);
        }
        #endregion

        /// <summary>Creates a copy of the print object.</summary>
        /// <param name="printObject">Print object to clone.</param>
        /// <returns>The clone print object.</returns>
        public static LantavoPrintObject ClonePrintObjectForGraphicsEngine(LantavoPrintObject printObject)
        {
            // The clone gets its own new task instead of the source task, so the engine never
            // reaches the caller's task through the clone.
            LantavoPrintObject clonedObject = new LantavoPrintObject { PrintTask = new LantavoPrintTask() };
            // Only the monochrome override is carried over into the new task.
            clonedObject.PrintTask.OverrideMonochromePrinting = printObject.PrintTask.OverrideMonochromePrinting;
            // The new task holds only the clone, so its object list is always exactly one entry.
            clonedObject.PrintTask.PrintObjects = new Collection<LantavoPrintObject> { clonedObject };
            // All writable public properties are copied by value assignment, so reference-typed
            // values stay shared with the source object.
            foreach (PropertyInfo propInfo in printObject.GetType().GetProperties())
            {
                // PrintTask is skipped because copying it would replace the private task set up
                // above.
                if (propInfo.Name != "PrintTask")
                {
                    if (propInfo.CanWrite)
                        clonedObject.GetType().GetProperty(propInfo.Name).SetValue(clonedObject, propInfo.GetValue(printObject, null), null);
                }
            }

            return clonedObject;
        }

        /// <summary>Creates a copy of the print task.</summary>
        /// <param name="printTask">Print task to clone.</param>
        /// <returns>Clone of the print task.</returns>
        protected static LantavoPrintTask ClonePrintTaskForGraphicsEngine(LantavoPrintTask printTask)
        {
            LantavoPrintTask clonedTask = new LantavoPrintTask();

            // Writable task properties are copied by assignment, so reference-typed values stay
            // shared with the source task.
            foreach (PropertyInfo propInfo in printTask.GetType().GetProperties())
            {
                // PrintObjects is rebuilt below from clones. PrintSet is left unset on the clone.
                if ((propInfo.Name != "PrintObjects") &&
                    (propInfo.Name != "PrintSet") &&
                    propInfo.CanWrite)
                    clonedTask.GetType().GetProperty(propInfo.Name).SetValue(clonedTask, propInfo.GetValue(printTask, null), null);
            }

            // Each object is cloned separately. Each clone is then linked to its own single-entry
            // task, not to clonedTask.
            Collection<LantavoPrintObject> clonedPrintObjects = new Collection<LantavoPrintObject>();
            foreach (LantavoPrintObject printObject in printTask.PrintObjects)
            {
                LantavoPrintObject clonePrintObject = ClonePrintObjectForGraphicsEngine(printObject);
                clonedPrintObjects.Add(clonePrintObject);
            }

            // A source task with no objects gives an empty collection.
            clonedTask.PrintObjects = clonedPrintObjects;
            return clonedTask;
        }
    }
}
