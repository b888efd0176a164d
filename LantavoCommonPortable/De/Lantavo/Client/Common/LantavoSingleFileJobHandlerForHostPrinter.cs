using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ninject;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Handles single file jobs for the HostPrinter.
    /// </summary>
    public class LantavoSingleFileJobHandlerForHostPrinter : LantavoSingleFileJobHandler
    {
        private readonly ILantavoTargetController _targetController;
        private readonly ILantavoMediaInfoSubsetProvider _mediaInfoSubsetProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoSingleFileJobHandlerForHostPrinter"/> class.
        /// </summary>
        /// <param name="targetController">The target controller.</param>
        /// <param name="jobItemsController">Controller to communicate with the service.</param>
        /// <param name="authenticationProvider">The authentication provider.</param>
        /// <param name="mediaInfoSubsetProvider">The provider of media info subsets</param>
        [Inject]
        public LantavoSingleFileJobHandlerForHostPrinter(ILantavoTargetController targetController, ILantavoJobItemsController jobItemsController, ILantavoAuthenticationProvider authenticationProvider, ILantavoMediaInfoSubsetProvider mediaInfoSubsetProvider)
            : base(jobItemsController, authenticationProvider)
        {
            _targetController = targetController ?? throw new ArgumentNullException(nameof(targetController));
            _mediaInfoSubsetProvider = mediaInfoSubsetProvider ?? throw new ArgumentNullException(nameof(mediaInfoSubsetProvider));

            // The source file is kept after upload rather than deleted.
            DeleteFileAfterUpload = false;
        }

        #region Settable Properties

        /// <summary>
        /// Gets or sets the name of the job.
        /// </summary>
        /// <value>
        /// The name of the job.
        /// </value>
        public string JobName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the identifier of the media.
        /// </summary>
        /// <value>
        /// The identifier of the media.
        /// </value>
        public long MediaId
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the media type parameter.
        /// </summary>
        /// <value>
        /// The media type parameter.
        /// </value>
        public string MediaTypeParameter
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the media sub type parameter.
        /// </summary>
        /// <value>
        /// The media sub type parameter.
        /// </value>
        public string MediaSubTypeParameter
        {
            get; set;
        }

        /// <summary>
        /// Gets the print mode tags.
        /// </summary>
        /// <value>
        /// The print mode tags.
        /// </value>
        public ICollection<int> PrintModeTags
        {
            // The order matters: ApplySettings tries these tags in sequence and uses the first one
            // that matches a print mode subset of the chosen medium.
            get;
        } = new List<int>();

        #endregion

        #region Overridables

        /// <summary>
        /// Updates the job file based on the currently stored settings.
        /// </summary>
        /// <param name="jobFile">The job file.</param>
        protected override void ApplySettings(LantavoJobFile jobFile)
        {
            if (jobFile == null)
            {
                throw new ArgumentNullException(nameof(jobFile));
            }

            // Make sure this can and will print on a host printer.
            ILantavoTarget hostPrinter = _targetController.HostPrinter;
            if (hostPrinter == null)
            {
                LantavoTracer.TraceWarning("No printer installed.");
                return;
            }

            // An empty page list is only logged, and the settings below are still applied to
            // whatever areas the job file has.
            if (!jobFile.JobPages.Any())
            {
                LantavoTracer.TraceWarning("Size detection returned no pages for \"{0}\".", FileName);
            }

            // Apply target values from controller.
            jobFile.AllJobAreas().PropagateUnitaryTargetId(hostPrinter.Id);

            // Apply color mode
            LantavoPageDetail firstPage = jobFile.FileDetail?.PageDetails?.FirstOrDefault();

            // Only the first page's detail decides the colour mode and colour space, and these are
            // then applied to every job area.
            if (firstPage is not null)
            {
                // Only monochrome is propagated. Any other mode is logged and leaves the areas'
                // colour mode as it was.
                if (firstPage.ColorMode == LantavoColorMode.CsaMonochrome)
                {
                    // If the color mode is monochrome then let it be that, whatever the profiling says.
                    jobFile.AllJobAreas().PropagateColorMode(firstPage.ColorMode);
                }
                else
                {
                    LantavoTracer.TraceWarning("Unexpected color mode found for \"{0}\": {1}.", this.FileName, firstPage.ColorMode);
                }

                // Apply color space
                LantavoColorSpaceInfo firstColorSpaceInfo = firstPage.ColorSpaceInfos?.FirstOrDefault();

                if (firstColorSpaceInfo is not null)
                {
                    // Several source spaces collapse into two targets. For example, Gray and Black
                    // both map to Grey, and RGB and CMY both map to Color.
                    switch (firstColorSpaceInfo.ColorSpace)
                    {
                        case LantavoColorSpace.Monochrome:
                        case LantavoColorSpace.Gray:
                        case LantavoColorSpace.Black:
                            jobFile.AllJobAreas().PropagateColorManagementColorSpace(LantavoColorManagementColorSpace.Grey);
                            break;

                        case LantavoColorSpace.RGB:
                        case LantavoColorSpace.CMY:
                            jobFile.AllJobAreas().PropagateColorManagementColorSpace(LantavoColorManagementColorSpace.Color);
                            break;

                        // Unlisted spaces are only logged, so the areas keep their existing colour
                        // management colour space.
                        default:
                            LantavoTracer.TraceWarning("Unsupported color space info found for \"{0}\": {1}.", this.FileName, firstColorSpaceInfo.ColorSpace);
                            break;
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("No color space info found for \"{0}\".", FileName);
                }
            }
            else
            {
                LantavoTracer.TraceWarning("No page details found for \"{0}\".", FileName);
            }

            // Apply Media and PrintMode

            ReadOnlyObservableCollection<LantavoMediaInfoSubset> mediaInfoSubsetCollection = this._mediaInfoSubsetProvider?.GetMediaInfoSubsetsForTarget(hostPrinter.Id);

            // A subset matches either by MediaId or by having both the type and the subtype
            // parameter equal. The first match in provider order wins, even if a later subset
            // matches on MediaId.
            LantavoMediaInfoSubset mediaInfoSubset = mediaInfoSubsetCollection?.FirstOrDefault(x => x.Identifier.MediaId == MediaId
                                                                         || (x.MediaType.MediaTypeParameter == MediaTypeParameter && x.MediaType.MediaSubTypeParameter == MediaSubTypeParameter));

            if (mediaInfoSubset != null)
            {
                jobFile.AllJobAreas().PropagateMediaInfoSubset(mediaInfoSubset.Identifier);

                LantavoPrintModeSubset printModeSubset = null;
                // If PrintModeTags is empty, or no tag matches, printModeSubset stays null and
                // only a warning follows.
                foreach (int tagId in PrintModeTags)
                {
                    // Subsets whose TagType is 0 are never chosen, even when their TagId equals
                    // the tag.
                    printModeSubset = mediaInfoSubset.PrintModeSubsets.FirstOrDefault(x => x.Identifier.TagId == tagId && x.Identifier.TagType != 0);
                    if (printModeSubset is not null)
                    {
                        break;
                    }
                }

                // null is possible here if the settings file has changed and has not all the needed tags for the printmode.
                if (printModeSubset != null)
                {
                    jobFile.AllJobAreas().PropagateUnitaryPrintModeSubset(printModeSubset);
                }
                else
                {
                    LantavoTracer.TraceWarning("Printmode not found.");
                }
            }
            else
            {
                LantavoTracer.TraceWarning("Medium not found.");
            }
        }

        /// <summary>
        /// Updates the job item based on the currently stored settings.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        protected override void ApplySettings(LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException(nameof(jobItem));
            }

            // A null JobName is passed through to the job title as is.
            jobItem.JobTitle = this.JobName;

            // This sets the handler's own submission mode, not a value on the item, so every item
            // handled here is submitted as a Job.
            this.SubmissionMode = LantavoSubmissionMode.Job;

            // Secure printing is always switched off for host printer jobs, whatever the item held
            // before.
            jobItem.SecurePrintingMode = LantavoSecurePrintingMode.None;
        }
        #endregion
    }
}
