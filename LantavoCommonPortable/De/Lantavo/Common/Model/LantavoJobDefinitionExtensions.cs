using System;
using System.Collections.Generic;
using System.Linq;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Defines processing properties of job creation list <see cref="LantavoJobItem"/> items.
    /// </summary>
    public static class LantavoJobDefinitionExtensions
    {                
        /// <summary>
        /// The order is the display priority. DisplayStatus returns the first entry whose bits are
        /// all set in the combined value, so an earlier entry wins over a later one. For example,
        /// Paused|Ready|Error shows as Paused. Reordering this array changes what users see for
        /// mixed statuses.
        /// </summary>
        private static readonly LantavoProcessingStatuses[] ProcessingStatusesDisplayPriorityOrder = new[] {
                LantavoProcessingStatuses.ResetInfoAvail,
                LantavoProcessingStatuses.DoNotPrint,
                LantavoProcessingStatuses.WasIntermediate,
                LantavoProcessingStatuses.Paused,
                LantavoProcessingStatuses.Waiting,
                LantavoProcessingStatuses.SelectedImpressions,
                LantavoProcessingStatuses.ReadingError,
                LantavoProcessingStatuses.Error,
                LantavoProcessingStatuses.Ready,
                LantavoProcessingStatuses.Opened,
                LantavoProcessingStatuses.Deleted,
                LantavoProcessingStatuses.Removed
            };

        /// <summary>
        /// Determines an overall status representation out of multiple status flags.
        /// </summary>
        /// <param name="statuses"></param>
        /// <returns></returns>
        public static LantavoProcessingStatuses DisplayStatus(this LantavoProcessingStatuses statuses)
        {
            // If no entry is fully contained, FirstOrDefault returns the enum's default value.
            // That covers a Zero input and combinations made only of flags missing from the list,
            // such as Intermediate or PauseAfterPageSet.
            return ProcessingStatusesDisplayPriorityOrder.FirstOrDefault(s => statuses.HasAll(s));
        }
        
        /// <summary>
        /// Gets the page detail by assigned index.
        /// </summary>
        /// <param name="fileDetail">The file detail.</param>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">fileDetail</exception>
        public static LantavoPageDetail GetPageDetailByIndex(this LantavoFileDetail fileDetail, int index)
        {
            if (fileDetail == null)
            {
                throw new ArgumentNullException("fileDetail");
            }

            LantavoPageDetail pageDetail;

            // The lookup locks on the PageDetails collection itself. Writers must lock the same
            // object, or the enumeration can fail while the list is being changed.
            lock (fileDetail.PageDetails)
            {
                // When page indices repeat, the first match wins. When no page has the index, the
                // result is null.
                pageDetail = fileDetail.PageDetails.FirstOrDefault(x => x.PageIndex == index);
            }

            return pageDetail;
        }

        /// <summary>
        /// Determines whether the file type is a specific raster type.
        /// </summary>
        /// <param name="fileDetail">The file detail.</param>
        /// <returns>True, if file type is PNG, JPG or TIFF, otherwise false.</returns>
        /// <exception cref="ArgumentNullException">fileDetail</exception>
        public static bool IsRaster(this LantavoFileDetail fileDetail)
        {
            if (fileDetail == null)
            {
                throw new ArgumentNullException("fileDetail");
            }

            return fileDetail.FileType.IsRaster();
        }

        /// <summary>
        /// Determines whether the file type is a specific raster type.
        /// </summary>
        /// <param name="fileType">Type of the file.</param>
        /// <returns>
        /// True, if file type is PNG, JPG or TIFF, otherwise false.
        /// </returns>
        public static bool IsRaster(this LantavoFileType fileType)
        {
            return fileType == LantavoFileType.Bitmap || 
                fileType == LantavoFileType.Jpeg || fileType == LantavoFileType.Tiff;
        }

        /// <summary>
        /// Determines whether the file type is a vector type.
        /// </summary>
        /// <param name="fileDetail">The file detail.</param>
        /// <returns>True, if file type is PDF, XPS or PWG, otherwise false.</returns>
        /// <exception cref="ArgumentNullException">fileDetail</exception>
        public static bool IsVector(this LantavoFileDetail fileDetail)
        {
            if (fileDetail == null)
            {
                throw new ArgumentNullException("fileDetail");
            }

            return fileDetail.FileType.IsVector();
        }

        /// <summary>
        /// Determines whether the file type is a vector type.
        /// </summary>
        /// <param name="fileType">Type of the file.</param>
        /// <returns>
        /// True, if file type is PDF, XPS or PWG, otherwise false.
        /// </returns>
        public static bool IsVector(this LantavoFileType fileType)
        {
            return fileType == LantavoFileType.Pdf || fileType == LantavoFileType.Xps || fileType == LantavoFileType.Pwg;
        }

        /// <summary>
        /// Moves the job creation list item within the list of it's siblings to the specified index.
        /// </summary>
        /// <param name="jobCreationListItem">The job creation list item.</param>
        /// <param name="index">The index.</param>
        /// <param name="moveRelative">if set to true, the item will be moved relative.</param>
        /// <exception cref="System.ArgumentNullException">jobCreationListItem</exception>
        public static void MoveWithinSiblings(this ILantavoJobCreationListItem jobCreationListItem, int index, bool moveRelative)
        {
            if (jobCreationListItem == null)
            {
                throw new ArgumentNullException("jobCreationListItem");
            }

            // A parentless item is left where it is and only traced. Item types other than file,
            // page or area are ignored silently.
            if (jobCreationListItem.Parent == null)
            {
                LantavoTracer.TraceDebug("The JobCreationListItem has no parent.");
                return;
            }

            LantavoJobFile lantavoJobFile = jobCreationListItem as LantavoJobFile;
            if (lantavoJobFile != null)
            {
                lantavoJobFile.JobItem.JobFiles.Move(lantavoJobFile, index, moveRelative, true);
                return;
            }

            LantavoJobPage lantavoJobPage = jobCreationListItem as LantavoJobPage;
            if (lantavoJobPage != null)
            {
                lantavoJobPage.JobFile.JobPages.Move(lantavoJobPage, index, moveRelative, true);
                return;
            }

            LantavoJobArea lantavoJobArea = jobCreationListItem as LantavoJobArea;
            if (lantavoJobArea != null)
            {
                lantavoJobArea.JobPage.JobAreas.Move(lantavoJobArea, index, moveRelative, true);
            }
        }
        
        /// <summary>
        /// Finds an ancestor walking up across the hierarchy.
        /// </summary>
        /// <typeparam name="TAncestor">The type of the ancestor.</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="includeSelf">if set to <c>true</c> include self</param>
        /// <returns>
        /// The founded ancestor or null.
        /// </returns>
        /// <exception cref="ArgumentNullException">instance</exception>
        public static TAncestor GetAncestor<TAncestor>(this ILantavoParentChildren<ILantavoJobCreationListItem, ILantavoJobCreationListItem> instance, bool includeSelf) where TAncestor : class
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            // Without includeSelf the search starts at the parent. The loop stops at the first
            // match, or when Parent is null, in which case the result is null.
            ILantavoParentChildren<ILantavoJobCreationListItem, ILantavoJobCreationListItem> currentAncestor = includeSelf ? instance : instance.Parent;
            TAncestor founded = currentAncestor as TAncestor;

            while (founded == null && currentAncestor != null)
            {
                currentAncestor = currentAncestor.Parent;
                founded = currentAncestor as TAncestor;
            }

            return founded;
        }

        /// <summary>
        /// Finds an descendant walking down across the hierarchy.
        /// </summary>
        /// <typeparam name="TDescendant">The type of the descendant.</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="includeSelf">if set to <c>true</c> include self</param>
        /// <returns>
        /// The founded descendant or null.
        /// </returns>
        /// <exception cref="ArgumentNullException">instance</exception>
        public static TDescendant GetFirstDescendant<TDescendant>(this ILantavoParentChildren<ILantavoJobCreationListItem, ILantavoJobCreationListItem> instance, bool includeSelf) where TDescendant : class
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            // Only the first child of each level is followed, so descendants under later siblings
            // are never found.
            ILantavoParentChildren<ILantavoJobCreationListItem, ILantavoJobCreationListItem> currentDescendant = includeSelf ? instance : instance.Children?.FirstOrDefault();
            TDescendant founded = currentDescendant as TDescendant;

            while (founded == null && currentDescendant != null)
            {
                currentDescendant = currentDescendant.Children.FirstOrDefault();
                founded = currentDescendant as TDescendant;
            }
            
            return founded;
        }

        /// <summary>
        /// Performs the <paramref name="func"/> method for all <see cref="LantavoJobObject"/> within the <see cref="LantavoJobItem"/>.
        /// </summary>
        /// <typeparam name="TResult">The type of the output of the <paramref name="func"/> method.</typeparam>
        /// <param name="jobItem">The job item.</param>
        /// <param name="func">The function.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// jobItem
        /// or
        /// func
        /// </exception>
        public static IEnumerable<TResult> ForEachJobObject<TResult>(this LantavoJobItem jobItem, Func<LantavoJobObject, TResult> func)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException("jobItem");
            }

            if (func == null)
            {
                throw new ArgumentNullException("func");
            }

            List<TResult> list = new List<TResult>();
            foreach (var jobObject in jobItem.AllJobObjects())
            {
                // Results come back in the order of AllJobObjects and are collected eagerly, so
                // func runs for every object before this method returns.
                list.Add(func(jobObject));
            }

            return list;
        }

        /// <summary>
        /// Performs the <paramref name="func"/> method for all <see cref="LantavoScanSetting"/> within the <see cref="LantavoJobItem"/>.
        /// </summary>
        /// <typeparam name="TResult">The type of the output of the <paramref name="func"/> method.</typeparam>
        /// <param name="jobItem">The job item.</param>
        /// <param name="func">The function.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// jobItem
        /// or
        /// func
        /// </exception>
        public static IEnumerable<TResult> ForEachScanSetting<TResult>(this LantavoJobItem jobItem, Func<LantavoScanSetting, TResult> func)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException("jobItem");
            }

            if (func == null)
            {
                throw new ArgumentNullException("func");
            }

            List<TResult> list = new List<TResult>();
            // Files without a scan setting are skipped, so the result can be shorter than the file
            // list.
            foreach (var jobFile in jobItem.JobFiles.Where(jf => jf.ScanSetting != null))
            {
                list.Add(func(jobFile.ScanSetting));
            }

            return list;
        }

        /// <summary>
        /// Applies the scaling placement setting to an job area.
        /// </summary>
        /// <param name="current">The job area.</param>
        /// <param name="setting">The scaling placement setting.</param>
        /// <param name="userSid">The user security identifier.</param>
        /// <exception cref="ArgumentNullException">
        /// current
        /// or
        /// setting
        /// </exception>
        public static void ApplyScalingPlacementSettingToJobArea(this LantavoJobArea current, LantavoScalingPlacementSetting setting, string userSid)
        {
            if (current == null)
            {
                throw new ArgumentNullException("current");
            }

            if (setting == null)
            {
                throw new ArgumentNullException("setting");
            }

            // Content is copied into the existing scaling and placement objects instead of
            // replacing them, so both must already be set on the area.
            current.ScalingSetting.ApplyContent(setting.ScalingSetting);
            current.PlacementSetting.ApplyContent(setting.PlacementSetting);
            current.ScalingPlacementPresetUserSid = userSid;
        }

        /// <summary>
        /// Compares a current instance <typeparamref name="T" /> with an other instance <typeparamref name="T" />. If the two instances are not the same the updater method will be called for update.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="current">The current instance.</param>
        /// <param name="other">The other instance.</param>
        /// <param name="updater">The updater method.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// current
        /// or
        /// other
        /// or
        /// updater
        /// </exception>
        public static bool UpdateIfNecessaryFrom<T>(this T current, T other, Action<T, T> updater) where T : ILantavoJobMonitorListItem
        {
            if (current == null)
            {
                throw new ArgumentNullException("current");
            }

            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            if (updater == null)
            {
                throw new ArgumentNullException("updater");
            }

            // The updater runs only when the items differ. The return value tells the caller
            // whether anything was applied.
            if (CheckWhetherUpdateNecessary(current, other))
            {
                updater(current, other);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the current instance and the other instance are identical based on the comparison of specific values.
        /// </summary>
        /// <param name="current">The current item.</param>
        /// <param name="other">The other item.</param>
        /// <returns>
        /// <c>true</c> if this instance is update necessary from the specified item; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// current
        /// or
        /// other
        /// </exception>
        public static bool IsUpdateNecessaryFrom(this ILantavoJobMonitorListItem current, ILantavoJobMonitorListItem other)
        {
            if (current == null)
            {
                throw new ArgumentNullException("current");
            }

            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            return CheckWhetherUpdateNecessary(current, other);
        }

        private static bool CheckWhetherUpdateNecessary(ILantavoJobMonitorListItem current, ILantavoJobMonitorListItem other)
        {
            // An update is needed as soon as progress, status, waiting reason or the
            // completed/total pair differ. When only one side has UnitaryCompletedObjects, that
            // also counts as a difference.
            return !(current.UnitaryOverallProgress == other.UnitaryOverallProgress && current.UnitaryStatus == other.UnitaryStatus && current.UnitaryWaitingReason == other.UnitaryWaitingReason
                && ((current.UnitaryCompletedObjects != null && other.UnitaryCompletedObjects != null && current.UnitaryCompletedObjects.Completed == other.UnitaryCompletedObjects.Completed && current.UnitaryCompletedObjects.Total == other.UnitaryCompletedObjects.Total) 
                    || (current.UnitaryCompletedObjects == null && other.UnitaryCompletedObjects == null)));
        }
        
        /// <summary>
        /// Gets the waiting reasons of all <see cref="LantavoJobObject"/> within the <see cref="LantavoJobItem"/>.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">jobItem</exception>
        public static LantavoWaitingReasons GetWaitingReasons(this LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException("jobItem");
            }

            // Reasons are ORed over the whole tree. An empty job returns None.
            return jobItem.JobFiles.Aggregate(LantavoWaitingReasons.None, (rf, jf) => rf | jf.GetWaitingReasons());
        }

        /// <summary>
        /// Gets the waiting reasons of all <see cref="LantavoJobObject"/> within the <see cref="LantavoJobFile"/>.
        /// </summary>
        /// <param name="jobFile">The job file.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">jobFile</exception>
        public static LantavoWaitingReasons GetWaitingReasons(this LantavoJobFile jobFile)
        {
            if (jobFile == null)
            {
                throw new ArgumentNullException("jobFile");
            }

            return jobFile.JobPages.Aggregate(LantavoWaitingReasons.None, (rp, jp) => rp | jp.GetWaitingReasons());
        }

        /// <summary>
        /// Gets the waiting reasons of all <see cref="LantavoJobObject"/> within the <see cref="LantavoJobPage"/>.
        /// </summary>
        /// <param name="jobPage">The job page.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">jobPage</exception>
        public static LantavoWaitingReasons GetWaitingReasons(this LantavoJobPage jobPage)
        {
            if (jobPage == null)
            {
                throw new ArgumentNullException("jobPage");
            }

            return jobPage.JobAreas.Aggregate(LantavoWaitingReasons.None, (ra, ja) => ra | ja.GetWaitingReasons());
        }

        /// <summary>
        /// Gets the waiting reasons of all <see cref="LantavoJobObject"/> within the <see cref="LantavoJobArea"/>.
        /// </summary>
        /// <param name="jobArea">The job area.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">jobArea</exception>
        public static LantavoWaitingReasons GetWaitingReasons(this LantavoJobArea jobArea)
        {
            if (jobArea == null)
            {
                throw new ArgumentNullException("jobArea");
            }

            return jobArea.JobPanels.Aggregate(LantavoWaitingReasons.None, (rq, jq) => rq | jq.GetWaitingReasons());
        }

        /// <summary>
        /// Gets the waiting reasons of all <see cref="LantavoJobObject"/> within the <see cref="LantavoJobPanel"/>.
        /// </summary>
        /// <param name="jobPanel">The job panel.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">jobPanel</exception>
        public static LantavoWaitingReasons GetWaitingReasons(this LantavoJobPanel jobPanel)
        {
            if (jobPanel == null)
            {
                throw new ArgumentNullException("jobPanel");
            }

            return jobPanel.JobObjects.Aggregate(LantavoWaitingReasons.None, (ro, jo) => ro | jo.WaitingReason);
        }

        /// <summary>
        /// Gets the waiting reasons of all <see cref="LantavoJobObjectSubset"/> within the <see cref="LantavoJobItemSubset"/>.
        /// </summary>
        /// <param name="jobItemSubset">The job item subset.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">jobItemSubset</exception>
        public static LantavoWaitingReasons GetWaitingReasons(this LantavoJobItemSubset jobItemSubset)
        {
            if (jobItemSubset == null)
            {
                throw new ArgumentNullException("jobItemSubset");
            }

            // The same OR is applied over the subset tree down to the object subsets. Empty levels
            // contribute None.
            return jobItemSubset.JobFileSubsets.Aggregate(LantavoWaitingReasons.None, (rf, jf) => rf | jf.JobPageSubsets.Aggregate(LantavoWaitingReasons.None, (rp, jp) => rp | jp.JobAreaSubsets.Aggregate(LantavoWaitingReasons.None, (ra, ja) => ra | ja.JobPanelSubsets.Aggregate(LantavoWaitingReasons.None, (rq, jq) => rq | jq.JobObjectSubsets.Aggregate(LantavoWaitingReasons.None, (ro, jo) => ro | jo.WaitingReason)))));
        }

        /// <summary>
        /// Sets the status of a <see cref="LantavoJobObject"/> within a <see cref="LantavoJobItem"/>, if the predicate is met.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <param name="status">The status.</param>
        /// <param name="predicate">The predicate of specific status values.</param>
        /// <returns>The count of status set.</returns>
        /// <exception cref="ArgumentNullException">jobItem</exception>
        public static Int32 SetStatuses(this LantavoJobItem jobItem, LantavoProcessingStatuses status, Func<LantavoProcessingStatuses, Boolean> predicate)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException("jobItem");
            }

            // Scan settings are processed before job objects, and the result is the total of
            // changed items from both. A null predicate changes every scan setting and every job
            // object unconditionally.
            var countSmp = jobItem.ForEachScanSetting(scanSetting =>
                {
                    if (predicate == null || predicate(scanSetting.ScanStatus))
                    {
                        scanSetting.ScanStatus = status;
                        return 1;
                    }

                    return 0;
                }).Sum();

            var countJob = jobItem.ForEachJobObject(jobObject =>
                {
                    if (predicate == null || predicate(jobObject.Status))
                    {
                        jobObject.Status = status;
                        return 1;
                    }

                    return 0;
                }).Sum();

            return countSmp + countJob;
        }

        /// <summary>
        /// Sets the status <see cref="LantavoProcessingStatuses.WasIntermediate"/> of all <see cref="LantavoJobObject"/> within a <see cref="LantavoJobItem"/>, if the current status is 0, is <see cref="LantavoProcessingStatuses.WasIntermediate"/> or holds a status outside the excluded ones.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <returns>The count of status set.</returns>
        /// <exception cref="ArgumentNullException">jobItem</exception>
        public static Int32 SetStatusesWasIntermediateFromIntermediate(this LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException("jobItem");
            }

            // The negated HasOnly matches any status with at least one bit outside the listed set.
            // Together with the exact checks, this makes a status such as Ready or Opened become
            // WasIntermediate. A status built only from the listed flags, for example
            // Error|Paused, is left unchanged.
            return jobItem.SetStatuses(LantavoProcessingStatuses.WasIntermediate,
                                       status => 
                                           status == LantavoProcessingStatuses.WasIntermediate || 
                                           status == LantavoProcessingStatuses.Zero || 
                                           !status.HasOnly(
                                           LantavoProcessingStatuses.PauseAfterPageSet | 
                                           LantavoProcessingStatuses.DoNotPrint | 
                                           LantavoProcessingStatuses.WasIntermediate | 
                                           LantavoProcessingStatuses.Error | 
                                           LantavoProcessingStatuses.Intermediate | 
                                           LantavoProcessingStatuses.Deleted | 
                                           LantavoProcessingStatuses.ReadingError | 
                                           LantavoProcessingStatuses.Waiting | 
                                           LantavoProcessingStatuses.Paused));
        }

        /// <summary>
        /// Sets the status <see cref="LantavoProcessingStatuses.Waiting"/> of all <see cref="LantavoJobObject"/> within a <see cref="LantavoJobItem"/>, if the current status is 0 or is <see cref="LantavoProcessingStatuses.Opened"/>.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <returns>The count of status set.</returns>
        /// <exception cref="ArgumentNullException">jobItem</exception>
        public static Int32 SetStatusesWaitingFromOpened(this LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException("jobItem");
            }

            // Besides Waiting and zero, HasOnly(Opened) also matches Opened alone. A status that
            // combines Opened with anything else stays as it is.
            return jobItem.SetStatuses(LantavoProcessingStatuses.Waiting,
                                       status => status == LantavoProcessingStatuses.Waiting ||
                                                 status == LantavoProcessingStatuses.Zero ||
                                                 status.HasOnly(LantavoProcessingStatuses.Opened));
        }

        /// <summary>
        /// Sets the status <see cref="LantavoProcessingStatuses.DoNotPrint"/> of all <see cref="LantavoJobObject"/> within a <see cref="LantavoJobItem"/>, if the current status is 0, <see cref="LantavoProcessingStatuses.Opened"/> or <see cref="LantavoProcessingStatuses.DoNotPrint"/>.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <returns>The count of status set.</returns>
        /// <exception cref="ArgumentNullException">jobItem</exception>
        public static Int32 SetStatusesDoNotPrintFromOpenedAndDoNotPrint(this LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException("jobItem");
            }

            // HasOnly(DoNotPrint) also matches a zero status, so untouched objects are marked as
            // well as ones already DoNotPrint. The HasAll branch picks up objects that carry
            // Opened and DoNotPrint together.
            return jobItem.SetStatuses(LantavoProcessingStatuses.DoNotPrint,
                                       status => status == LantavoProcessingStatuses.Opened ||
                                                 status.HasAll(LantavoProcessingStatuses.Opened | LantavoProcessingStatuses.DoNotPrint) ||
                                                 status.HasOnly(LantavoProcessingStatuses.DoNotPrint));
        }

        /// <summary>
        /// Sets the status <see cref="LantavoProcessingStatuses.Paused"/> of all <see cref="LantavoJobObject"/> within a <see cref="LantavoJobItem"/>, if the current status is 0 or is <see cref="LantavoProcessingStatuses.Opened"/>.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <returns>The count of status set.</returns>
        /// <exception cref="ArgumentNullException">jobItem</exception>
        public static Int32 SetStatusesPausedFromOpened(this LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException("jobItem");
            }

            return jobItem.SetStatuses(LantavoProcessingStatuses.Paused,
                                       status => status == LantavoProcessingStatuses.Paused ||
                                                 status == LantavoProcessingStatuses.Zero ||
                                                 status.HasOnly(LantavoProcessingStatuses.Opened));
        }

        /// <summary>
        /// Sets the status <see cref="LantavoProcessingStatuses.Opened"/> of all <see cref="LantavoJobObject"/> within a <see cref="LantavoJobItem"/>, if the current status is 0 or is <see cref="LantavoProcessingStatuses.Waiting"/>.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <returns>The count of status set.</returns>
        /// <exception cref="ArgumentNullException">jobItem</exception>
        public static Int32 SetStatusesOpenedFromWaiting(this LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException("jobItem");
            }

            return jobItem.SetStatuses(LantavoProcessingStatuses.Opened,
                                       status => status == LantavoProcessingStatuses.Opened ||
                                                 status == LantavoProcessingStatuses.Zero ||
                                                 status.HasOnly(LantavoProcessingStatuses.Waiting));
        }

        /// <summary>
        /// Sets the status <see cref="LantavoProcessingStatuses.Opened"/> of all <see cref="LantavoJobObject"/> within a <see cref="LantavoJobItem"/>, if the current status is 0 or holds only <see cref="LantavoProcessingStatuses.Paused"/> and <see cref="LantavoProcessingStatuses.Waiting"/>.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <returns>The count of status set.</returns>
        /// <exception cref="ArgumentNullException">jobItem</exception>
        public static Int32 SetStatusesOpenedFromForOpen(this LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException("jobItem");
            }

            // HasOnly accepts Paused, Waiting, both together, or zero. Any other bit keeps the
            // object out of the change.
            return jobItem.SetStatuses(LantavoProcessingStatuses.Opened,
                                       status => status == LantavoProcessingStatuses.Opened ||
                                                 status == LantavoProcessingStatuses.Zero ||
                                                 status.HasOnly(LantavoProcessingStatuses.Paused | LantavoProcessingStatuses.Waiting));
        }

        /// <summary>
        /// Gets the statuses of all <see cref="LantavoJobObject"/> within a <see cref="LantavoJobItem"/>.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">jobItem</exception>
        public static LantavoProcessingStatuses GetStatuses(this LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException("jobItem");
            }

            // The scan status of each file is ORed in alongside its object statuses, so a scan
            // error or pause affects every Can* decision made for the job.
            return jobItem.JobFiles.Aggregate(LantavoProcessingStatuses.Zero, (sf, jf) => sf | jf.GetStatuses() | (jf.ScanSetting?.ScanStatus ?? LantavoProcessingStatuses.Zero));
        }

        /// <summary>
        /// Gets the statuses of all <see cref="LantavoJobObject"/> within a <see cref="LantavoJobFile"/>.
        /// </summary>
        /// <param name="jobFile">The job file.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">jobFile</exception>
        public static LantavoProcessingStatuses GetStatuses(this LantavoJobFile jobFile)
        {
            if (jobFile == null)
            {
                throw new ArgumentNullException("jobFile");
            }

            return jobFile.JobPages.Aggregate(LantavoProcessingStatuses.Zero, (sp, jp) => sp | jp.GetStatuses());
        }

        /// <summary>
        /// Gets the statuses of all <see cref="LantavoJobObject"/> within a <see cref="LantavoJobPage"/>.
        /// </summary>
        /// <param name="jobPage">The job page.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">jobPage</exception>
        public static LantavoProcessingStatuses GetStatuses(this LantavoJobPage jobPage)
        {
            if (jobPage == null)
            {
                throw new ArgumentNullException("jobPage");
            }

            return jobPage.JobAreas.Aggregate(LantavoProcessingStatuses.Zero, (sp, ja) => sp | ja.GetStatuses());
        }

        /// <summary>
        /// Gets the statuses of all <see cref="LantavoJobObject"/> within a <see cref="LantavoJobArea"/>.
        /// </summary>
        /// <param name="jobArea">The job area.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">jobArea</exception>
        public static LantavoProcessingStatuses GetStatuses(this LantavoJobArea jobArea)
        {
            if (jobArea == null)
            {
                throw new ArgumentNullException("jobArea");
            }

            return jobArea.JobPanels.Aggregate(LantavoProcessingStatuses.Zero, (sq, jq) => sq | jq.GetStatuses());
        }

        /// <summary>
        /// Gets the statuses of all <see cref="LantavoJobObject"/> within a <see cref="LantavoJobPanel"/>.
        /// </summary>
        /// <param name="jobPanel">The job panel.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">jobPanel</exception>
        public static LantavoProcessingStatuses GetStatuses(this LantavoJobPanel jobPanel)
        {
            if (jobPanel == null)
            {
                throw new ArgumentNullException("jobPanel");
            }

            return jobPanel.JobObjects.Aggregate(LantavoProcessingStatuses.Zero, (so, jo) => so | jo.Status);
        }

        /// <summary>
        /// Gets the statuses of all <see cref="LantavoJobObjectSubset"/> within a <see cref="LantavoJobItemSubset"/>.
        /// </summary>
        /// <param name="jobItemSubset">The job item subset.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">jobItemSubset</exception>
        public static LantavoProcessingStatuses GetStatuses(this LantavoJobItemSubset jobItemSubset)
        {
            if (jobItemSubset == null)
            {
                throw new ArgumentNullException("jobItemSubset");
            }

            // This mirrors the LantavoJobItem version: scan statuses of the file subsets are combined
            // first, then every object status down the file, page, area and panel levels.
            LantavoProcessingStatuses result = jobItemSubset.JobFileSubsets.Aggregate(LantavoProcessingStatuses.Zero, (ss, jf) => ss | jf.ScanStatus);

            return result | jobItemSubset.JobFileSubsets.Aggregate(LantavoProcessingStatuses.Zero, (sf, jf) => sf | jf.JobPageSubsets.Aggregate(LantavoProcessingStatuses.Zero, (sp, jp) => sp | jp.JobAreaSubsets.Aggregate(LantavoProcessingStatuses.Zero, (sa, ja) => sa | ja.JobPanelSubsets.Aggregate(LantavoProcessingStatuses.Zero, (sq, jq) => sq | jq.JobObjectSubsets.Aggregate(LantavoProcessingStatuses.Zero, (so, jo) => so | jo.Status)))));
        }

        /// <summary>
        /// Determines whether the current instance hasn't a specified other
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if [has not] [the specified current]; otherwise, <c>false</c>.
        /// </returns>
        public static Boolean HasNo(this LantavoProcessingStatuses current, LantavoProcessingStatuses other)
        {
            return (current & other) == LantavoProcessingStatuses.Zero;
        }

        /// <summary>
        /// Determines whether the current instance has only a specified other.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if has only the specified other; otherwise, <c>false</c>.
        /// </returns>
        public static Boolean HasOnly(this LantavoProcessingStatuses current, LantavoProcessingStatuses other)
        {
            // True when current has no bit outside other. A zero current is therefore always true.
            // Example: Opened|Waiting checked against Waiting is false; Waiting alone checked
            // against Opened|Waiting is true.
            return ((int)current & ~(int)other) == 0;
        }

        /// <summary>
        /// Determines whether the current instance has all specified other.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if [has all] [the specified current]; otherwise, <c>false</c>.
        /// </returns>
        public static Boolean HasAll(this LantavoProcessingStatuses current, LantavoProcessingStatuses other)
        {
            // True when every bit of other is set in current. An all-zero other is trivially true
            // for any current, so no zero value may appear in the priority array.
            return (~(int)current & (int)other) == 0;
        }

        /// <summary>
        /// Determines whether the current instance has any specified other.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if has any the specified current; otherwise, <c>false</c>.
        /// </returns>
        public static Boolean HasAny(this LantavoProcessingStatuses current, LantavoProcessingStatuses other)
        {
            return (current & other) != LantavoProcessingStatuses.Zero;
        }

        /// <summary>
        /// Determines whether the current instance has any specified other.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if has any the specified current; otherwise, <c>false</c>.
        /// </returns>
        public static Boolean HasAny(this LantavoMediaSizeGroup current, LantavoMediaSizeGroup other)
        {
            return (current & other) != LantavoMediaSizeGroup.None;
        }

        /// <summary>
        /// Determines whether a <see cref="LantavoJobItem"/> has parts with a status other than <see cref="LantavoProcessingStatuses.Opened"/>, <see cref="LantavoProcessingStatuses.Paused"/>, <see cref="LantavoProcessingStatuses.Deleted"/>, <see cref="LantavoProcessingStatuses.Error"/>, <see cref="LantavoProcessingStatuses.WasIntermediate"/>, <see cref="LantavoProcessingStatuses.DoNotPrint"/> or <see cref="LantavoProcessingStatuses.PauseAfterPageSet"/>, but not <see cref="LantavoProcessingStatuses.Opened"/>.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <returns>
        ///   <c>true</c> if on hold is possible; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">jobItem</exception>
        public static Boolean CanPutOnHold(this LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException("jobItem");
            }

            LantavoProcessingStatuses statuses = jobItem.GetStatuses();
            // Hold is allowed only when some status bit lies outside the listed set and no part is
            // Opened. An empty job combines to zero and so cannot be put on hold.
            return statuses.HasAny(~(LantavoProcessingStatuses.Opened | LantavoProcessingStatuses.Paused | LantavoProcessingStatuses.Deleted | LantavoProcessingStatuses.Error | LantavoProcessingStatuses.WasIntermediate | LantavoProcessingStatuses.DoNotPrint | LantavoProcessingStatuses.PauseAfterPageSet)) && statuses.HasNo(LantavoProcessingStatuses.Opened);
        }

        /// <summary>
        /// Determines whether a <see cref="LantavoJobItemSubset" /> has parts with a status other than <see cref="LantavoProcessingStatuses.Opened" />, <see cref="LantavoProcessingStatuses.Paused" />, <see cref="LantavoProcessingStatuses.Deleted" />, <see cref="LantavoProcessingStatuses.Error" />, <see cref="LantavoProcessingStatuses.WasIntermediate" />, <see cref="LantavoProcessingStatuses.DoNotPrint" /> or <see cref="LantavoProcessingStatuses.PauseAfterPageSet" />, but not <see cref="LantavoProcessingStatuses.Opened" />.
        /// </summary>
        /// <param name="jobItemSubset">The job item subset.</param>
        /// <returns>
        ///   <c>true</c> if on hold is possible; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">jobItemSubset</exception>
        public static Boolean CanPutOnHold(this LantavoJobItemSubset jobItemSubset)
        {
            if (jobItemSubset == null)
            {
                throw new ArgumentNullException("jobItemSubset");
            }

            LantavoProcessingStatuses statuses = jobItemSubset.GetStatuses();
            // These are the same rules as for LantavoJobItem, evaluated on the subset statuses.
            return statuses.HasAny(~(LantavoProcessingStatuses.Opened | LantavoProcessingStatuses.Paused | LantavoProcessingStatuses.Deleted | LantavoProcessingStatuses.Error | LantavoProcessingStatuses.WasIntermediate | LantavoProcessingStatuses.DoNotPrint | LantavoProcessingStatuses.PauseAfterPageSet)) && statuses.HasNo(LantavoProcessingStatuses.Opened);
        }

        /// <summary>
        /// Determines whether a <see cref="LantavoJobItem"/> has parts with status <see cref="LantavoProcessingStatuses.Paused"/> or <see cref="LantavoProcessingStatuses.Error"/>, but not <see cref="LantavoProcessingStatuses.Opened"/>.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <returns>
        ///   <c>true</c> if on resume is possible; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">jobItem</exception>
        public static Boolean CanResume(this LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException("jobItem");
            }

            LantavoProcessingStatuses statuses = jobItem.GetStatuses();
            // Resume needs at least one Paused or Error part and no Opened part. A zero
            // combination returns false.
            return statuses.HasAny(LantavoProcessingStatuses.Paused | LantavoProcessingStatuses.Error) && statuses.HasNo(LantavoProcessingStatuses.Opened);
        }

        /// <summary>
        /// Determines whether a <see cref="LantavoJobItemSubset"/> has parts with status <see cref="LantavoProcessingStatuses.Paused"/> or <see cref="LantavoProcessingStatuses.Error"/>, but not <see cref="LantavoProcessingStatuses.Opened"/>.
        /// </summary>
        /// <param name="jobItemSubset">The job item subset.</param>
        /// <returns>
        ///   <c>true</c> if on resume is possible; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">jobItemSubset</exception>
        public static Boolean CanResume(this LantavoJobItemSubset jobItemSubset)
        {
            if (jobItemSubset == null)
            {
                throw new ArgumentNullException("jobItemSubset");
            }

            LantavoProcessingStatuses statuses = jobItemSubset.GetStatuses();
            return statuses.HasAny(LantavoProcessingStatuses.Paused | LantavoProcessingStatuses.Error) && statuses.HasNo(LantavoProcessingStatuses.Opened);
        }

        /// <summary>
        /// Determines whether need an active resume
        /// </summary>
        /// <param name="jobItemSubset">The job item subset.</param>
        /// <returns>
        ///   <c>true</c> if [the specified job item subset]; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">jobItemSubset</exception>
        public static Boolean NeedActiveResume(this LantavoJobItemSubset jobItemSubset)
        {
            if (jobItemSubset == null)
            {
                throw new ArgumentNullException("jobItemSubset");
            }

            var reasons = jobItemSubset.GetWaitingReasons();
            var statuses = jobItemSubset.GetStatuses();

            // Waiting alone is not enough. A Confirmation or UserInput waiting reason must also be
            // present somewhere in the subset.
            return statuses.HasFlag(LantavoProcessingStatuses.Waiting)
                && (reasons.HasFlag(LantavoWaitingReasons.Confirmation) || reasons.HasFlag(LantavoWaitingReasons.UserInput));
        }

        /// <summary>
        /// Determines whether a <see cref="LantavoJobItem"/> has no parts with status <see cref="LantavoProcessingStatuses.Opened"/>.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <returns>
        ///   <c>true</c> if removing is possible; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">jobItem</exception>
        public static Boolean CanRemove(this LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException("jobItem");
            }

            // HasOnly(~Opened) is the same as having no Opened bit. An empty job yields zero and
            // can therefore be removed.
            return jobItem.GetStatuses().HasOnly(~LantavoProcessingStatuses.Opened);
        }

        /// <summary>
        /// Determines whether a <see cref="LantavoJobItemSubset"/> has no parts with status <see cref="LantavoProcessingStatuses.Opened"/>.
        /// </summary>
        /// <param name="jobItemSubset">The job item subset.</param>
        /// <returns>
        ///   <c>true</c> if removing is possible; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">jobItemSubset</exception>
        public static Boolean CanRemove(this LantavoJobItemSubset jobItemSubset)
        {
            if (jobItemSubset == null)
            {
                throw new ArgumentNullException("jobItemSubset");
            }

            return jobItemSubset.GetStatuses().HasOnly(~LantavoProcessingStatuses.Opened);
        }

        /// <summary>
        /// Determines whether a <see cref="LantavoJobItemSubset"/> has only parts with status <see cref="LantavoProcessingStatuses.Opened"/>, <see cref="LantavoProcessingStatuses.Paused"/>, <see cref="LantavoProcessingStatuses.Waiting"/>, <see cref="LantavoProcessingStatuses.DoNotPrint"/> or <see cref="LantavoProcessingStatuses.PauseAfterPageSet"/>.
        /// </summary>
        /// <param name="jobItemSubset">The job item subset.</param>
        /// <returns>
        ///   <c>true</c> if moving is possible; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">jobItemSubset</exception>
        public static Boolean CanMove(this LantavoJobItemSubset jobItemSubset)
        {
            if (jobItemSubset == null)
            {
                throw new ArgumentNullException("jobItemSubset");
            }

            // Every bit must belong to the listed set. An empty subset combines to zero and is
            // movable. A single Ready or Error bit anywhere blocks the move.
            return jobItemSubset.GetStatuses().HasOnly(LantavoProcessingStatuses.Opened | LantavoProcessingStatuses.Paused | LantavoProcessingStatuses.Waiting | LantavoProcessingStatuses.DoNotPrint | LantavoProcessingStatuses.PauseAfterPageSet);
        }

        /// <summary>
        /// Determines whether a <see cref="LantavoJobItem"/> has parts without status <see cref="LantavoProcessingStatuses.Opened"/>, <see cref="LantavoProcessingStatuses.Error"/>, <see cref="LantavoProcessingStatuses.Deleted"/> or <see cref="LantavoProcessingStatuses.Removed"/>.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <returns>
        ///   <c>true</c> if deleting is possible; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">jobItem</exception>
        public static Boolean CanDelete(this LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException("jobItem");
            }

            // Deletion is allowed only when no part carries Opened, Error, Deleted or Removed. A
            // zero combination passes.
            return jobItem.GetStatuses().HasOnly(~(LantavoProcessingStatuses.Opened | LantavoProcessingStatuses.Error | LantavoProcessingStatuses.Deleted | LantavoProcessingStatuses.Removed));
        }

        /// <summary>
        /// Determines whether a <see cref="LantavoJobItemSubset"/> has parts without status <see cref="LantavoProcessingStatuses.Opened"/>, <see cref="LantavoProcessingStatuses.Error"/>, <see cref="LantavoProcessingStatuses.Deleted"/> or <see cref="LantavoProcessingStatuses.Removed"/>.
        /// </summary>
        /// <param name="jobItemSubset">The job item subset.</param>
        /// <returns>
        ///   <c>true</c> if deleting is possible; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">jobItemSubset</exception>
        public static Boolean CanDelete(this LantavoJobItemSubset jobItemSubset)
        {
            if (jobItemSubset == null)
            {
                throw new ArgumentNullException("jobItemSubset");
            }

            return jobItemSubset.GetStatuses().HasOnly(~(LantavoProcessingStatuses.Opened | LantavoProcessingStatuses.Error | LantavoProcessingStatuses.Deleted | LantavoProcessingStatuses.Removed));
        }
        
        /// <summary>
        /// Determines whether a <see cref="LantavoJobItemSubset"/> has parts with status <see cref="LantavoProcessingStatuses.Intermediate"/>, <see cref="LantavoProcessingStatuses.Error"/> or <see cref="LantavoProcessingStatuses.DoNotPrint"/>, but not <see cref="LantavoProcessingStatuses.Opened"/>.
        /// </summary>
        /// <param name="jobItemSubset">The job tiem subset.</param>
        /// <returns>
        ///   <c>true</c> if only reprinting undone pages is possible; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">jobItemSubset</exception>
        public static Boolean CanReprintOnlyUndone(this LantavoJobItemSubset jobItemSubset)
        {
            if (jobItemSubset == null)
            {
                throw new ArgumentNullException("jobItemSubset");
            }

            var statuses = jobItemSubset.GetStatuses();
            // At least one Intermediate, Error or DoNotPrint part must exist, and no part may be
            // Opened.
            return statuses.HasAny(LantavoProcessingStatuses.Intermediate | LantavoProcessingStatuses.Error | LantavoProcessingStatuses.DoNotPrint) && statuses.HasNo(LantavoProcessingStatuses.Opened);
        }

        /// <summary>
        /// Converts a relative rectangle into a millimeter rectangle (in mm), and applies the scaling factor resize the rectangle.
        /// With the scaling factor you can e.g. create an rectangle in mm in the resolution of the destination, but bigger (scaledRel2mmInPreview in the PreviewControl).
        /// </summary>
        /// <param name="relativeRectangle">The relative rectangle.</param>
        /// <param name="mmSize">The millimeter size.</param>
        /// <param name="scalingFactor">The scaling factor.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">relativeRectangle</exception>
        /// <exception cref="ArgumentException">
        /// rectangle not initialized
        /// or
        /// size not initialized
        /// or
        /// factor less or equal zero
        /// </exception>
        public static LantavoMillimeterRectangle ToMillimeterRectangle(this LantavoRelativeRectangle relativeRectangle, LantavoMillimeterSize mmSize, double scalingFactor)
        {
            if (relativeRectangle == null)
            {
                throw new ArgumentNullException("relativeRectangle");
            }

            if (mmSize == null)
            {
                throw new ArgumentNullException("mmSize");
            }

            // Position and Size must both be set. Zero or negative target dimensions are rejected
            // because they would collapse the rectangle.
            if (relativeRectangle.Position == null || relativeRectangle.Size == null)
            {
                throw new ArgumentException("rectangle not initialized", "relativeRectangle");
            }

            if (mmSize.Width <= 0 || mmSize.Height <= 0)
            {
                throw new ArgumentException("size not initialized", "mmSize");
            }

            if (scalingFactor <= 0)
            {
                throw new ArgumentException("factor less or equal zero", "scalingFactor");
            }

            // Every edge is scaled by the target size and the factor. Example: a left value of
            // 0.25 with a 200 mm width and factor 2 gives 100 mm.
            double left = relativeRectangle.Position.Left * mmSize.Width * scalingFactor;
            double top = relativeRectangle.Position.Top * mmSize.Height * scalingFactor;
            double width = relativeRectangle.Size.Width * mmSize.Width * scalingFactor;
            double height = relativeRectangle.Size.Height * mmSize.Height * scalingFactor;

            return new LantavoMillimeterRectangle(left, top, width, height);
        }

     
        /// <summary>
        /// Converts a relative rectangle into a millimeter rectangle (in mm).
        /// </summary>
        /// <param name="relativeRectangle">The relative rectangle.</param>
        /// <param name="mmSize">The millimeter size.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">relativeRectangle</exception>
        public static LantavoMillimeterRectangle ToMillimeterRectangle(this LantavoRelativeRectangle relativeRectangle, LantavoMillimeterSize mmSize)
        {
            if (relativeRectangle == null)
            {
                throw new ArgumentNullException("relativeRectangle");
            }

            if (mmSize == null)
            {
                throw new ArgumentNullException("mmSize");
            }
            // use the function with complete parameter list
            return ToMillimeterRectangle(relativeRectangle, mmSize, 1.0d);
        }

        /// <summary>
        /// Converts a pixel rectangle into a millimeter rectangle (in mm).
        /// </summary>
        /// <param name="pixelRectangle">The pixel rectangle.</param>
        /// <param name="resolution">The resolution.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// pixelRectangle
        /// or
        /// resolution
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// resolution;HorizontalDpi is 0
        /// or
        /// resolution;VerticalDpi is 0
        /// </exception>
        public static LantavoMillimeterRectangle ToMillimeterRectangle(this LantavoPixelRectangle pixelRectangle, LantavoResolution resolution)
        {
            if (pixelRectangle == null)
            {
                throw new ArgumentNullException("pixelRectangle");
            }

            if (resolution == null)
            {
                throw new ArgumentNullException("resolution");
            }

            if (resolution.HorizontalDpi == 0)
            {
                throw new ArgumentOutOfRangeException("resolution", "HorizontalDpi is 0");
            }

            if (resolution.VerticalDpi == 0)
            {
                throw new ArgumentOutOfRangeException("resolution", "VerticalDpi is 0");
            }

            // Rounding happens per component in pixel conversions, so position plus size may
            // differ from the converted right edge by one pixel.
            LantavoMillimeterSize size = pixelRectangle.Size.ToMillimeterSize(resolution);
            return new LantavoMillimeterRectangle(pixelRectangle.Position.ToMillimeterPosition(resolution), size);
        }

        /// <summary>
        /// Converts a pixel size into a millimeter size (in mm).
        /// </summary>
        /// <param name="value">The input value</param>
        /// <param name="resolution">The printer resolution.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// value
        /// or
        /// resolution
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// resolution;HorizontalDpi is 0
        /// or
        /// resolution;VerticalDpi is 0
        /// </exception>
        public static LantavoMillimeterSize ToMillimeterSize(this LantavoPixelSize value, LantavoResolution resolution)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (resolution == null)
            {
                throw new ArgumentNullException("resolution");
            }

            if (resolution.HorizontalDpi == 0)
            {
                throw new ArgumentOutOfRangeException("resolution", "HorizontalDpi is 0");
            }

            if (resolution.VerticalDpi == 0)
            {
                throw new ArgumentOutOfRangeException("resolution", "VerticalDpi is 0");
            }

            // Widths use the horizontal resolution and heights use the vertical one, so non-square
            // resolutions stay correct.
            double width = value.Width.FromPixelToMillimeter(resolution.HorizontalDpi);
            double height = value.Height.FromPixelToMillimeter(resolution.VerticalDpi);
            return new LantavoMillimeterSize(width, height);
        }

        /// <summary>
        /// Converts a millimeter size (in mm) into a pixel size.
        /// </summary>
        /// <param name="value">The input value.</param>
        /// <param name="resolution">The printer resolution.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// value
        /// or
        /// resolution
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// resolution;HorizontalDpi is 0
        /// or
        /// resolution;VerticalDpi is 0
        /// </exception>
        public static LantavoPixelSize ToPixelSize(this LantavoMillimeterSize value, LantavoResolution resolution)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            
            if (resolution == null)
            {
                throw new ArgumentNullException("resolution");
            }

            if (resolution.HorizontalDpi == 0)
            {
                throw new ArgumentOutOfRangeException("resolution", "HorizontalDpi is 0");
            }

            if (resolution.VerticalDpi == 0)
            {
                throw new ArgumentOutOfRangeException("resolution", "VerticalDpi is 0");
            }

            long width = value.Width.FromMillimeterToPixel(resolution.HorizontalDpi);
            long height = value.Height.FromMillimeterToPixel(resolution.VerticalDpi);
            return new LantavoPixelSize(width, height);
        }

        /// <summary>
        /// Converts a pixel position into a millimeter size (in mm).
        /// </summary>
        /// <param name="value">The input value</param>
        /// <param name="resolution">The printer resolution.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// value
        /// or
        /// resolution
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// resolution;HorizontalDpi is 0
        /// or
        /// resolution;VerticalDpi is 0
        /// </exception>
        public static LantavoMillimeterPosition ToMillimeterPosition(this LantavoPixelPosition value, LantavoResolution resolution)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (resolution == null)
            {
                throw new ArgumentNullException("resolution");
            }

            if (resolution.HorizontalDpi == 0)
            {
                throw new ArgumentOutOfRangeException("resolution", "HorizontalDpi is 0");
            }

            if (resolution.VerticalDpi == 0)
            {
                throw new ArgumentOutOfRangeException("resolution", "VerticalDpi is 0");
            }

            double left = value.Left.FromPixelToMillimeter(resolution.HorizontalDpi);
            double top = value.Top.FromPixelToMillimeter(resolution.VerticalDpi);
            return new LantavoMillimeterPosition(left, top);
        }

        /// <summary>
        /// Converts a millimeter size (in mm) into a pixel position.
        /// </summary>
        /// <param name="value">The input value.</param>
        /// <param name="resolution">The printer resolution.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// value
        /// or
        /// resolution
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// resolution;HorizontalDpi is 0
        /// or
        /// resolution;VerticalDpi is 0
        /// </exception>
        public static LantavoPixelPosition ToPixelPosition(this LantavoMillimeterPosition value, LantavoResolution resolution)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (resolution == null)
            {
                throw new ArgumentNullException("resolution");
            }

            if (resolution.HorizontalDpi == 0)
            {
                throw new ArgumentOutOfRangeException("resolution", "HorizontalDpi is 0");
            }

            if (resolution.VerticalDpi == 0)
            {
                throw new ArgumentOutOfRangeException("resolution", "VerticalDpi is 0");
            }

            long left = value.Left.FromMillimeterToPixel(resolution.HorizontalDpi);
            long top = value.Top.FromMillimeterToPixel(resolution.VerticalDpi);
            return new LantavoPixelPosition(left, top);
        }

        /// <summary>
        /// Converts a millimeter border (in mm) into a pixel border.
        /// </summary>
        /// <param name="value">The input value.</param>
        /// <param name="resolution">The printer resolution.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// value
        /// or
        /// resolution
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// resolution;HorizontalDpi is 0
        /// or
        /// resolution;VerticalDpi is 0
        /// </exception>
        public static LantavoPixelBorder ToPixelBorder(this LantavoMillimeterBorder value, LantavoResolution resolution)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (resolution == null)
            {
                throw new ArgumentNullException("resolution");
            }

            if (resolution.HorizontalDpi == 0)
            {
                throw new ArgumentOutOfRangeException("resolution", "HorizontalDpi is 0");
            }

            if (resolution.VerticalDpi == 0)
            {
                throw new ArgumentOutOfRangeException("resolution", "VerticalDpi is 0");
            }

            // Left and right use the horizontal dpi, while top and bottom use the vertical dpi.
            long left = value.Left.FromMillimeterToPixel(resolution.HorizontalDpi);
            long top = value.Top.FromMillimeterToPixel(resolution.VerticalDpi);
            long bottom = value.Bottom.FromMillimeterToPixel(resolution.VerticalDpi);
            long right = value.Right.FromMillimeterToPixel(resolution.HorizontalDpi);
            // The constructor takes top first, then left, bottom and right, which differs from the
            // order of the computation above.
            return new LantavoPixelBorder(top, left, bottom, right);
        }

        /// <summary>
        /// Converts a millimeter rectangle (in mm) into a pixel rectangle.
        /// </summary>
        /// <param name="value">The input value.</param>
        /// <param name="resolution">The printer resolution.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// value
        /// or
        /// resolution
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// resolution;HorizontalDpi is 0
        /// or
        /// resolution;VerticalDpi is 0
        /// </exception>
        public static LantavoPixelRectangle ToPixelRectangle(this LantavoMillimeterRectangle value, LantavoResolution resolution)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (resolution == null)
            {
                throw new ArgumentNullException("resolution");
            }

            if (resolution.HorizontalDpi == 0)
            {
                throw new ArgumentOutOfRangeException("resolution", "HorizontalDpi is 0");
            }

            if (resolution.VerticalDpi == 0)
            {
                throw new ArgumentOutOfRangeException("resolution", "VerticalDpi is 0");
            }

            return new LantavoPixelRectangle(value.Position.ToPixelPosition(resolution), value.Size.ToPixelSize(resolution));
        }

        /// <summary>
        /// Converts a millimeter (in mm) into pixels in specified resolution.
        /// </summary>
        /// <param name="millimeter">The input value.</param>
        /// <param name="dpi">The input resolution.</param>
        /// <returns></returns>
        public static long FromMillimeterToPixel(this double millimeter, double dpi)
        {
            // mm × dpi / 25.4, rounded to a whole pixel. Example: 25.4 mm at 300 dpi gives 300 px,
            // and 10 mm at 300 dpi gives 118.11, which becomes 118. Math.Round rounds midpoints to
            // even, so 0.5 becomes 0 and 1.5 becomes 2. Convert.ToInt64 throws OverflowException
            // for values beyond the long range or NaN.
            return Convert.ToInt64(Math.Round(millimeter * (dpi / 25.4)));
        }

        /// <summary>
        /// Converts pixels into a millimeter in specified resolution.
        /// </summary>
        /// <param name="pixel">The input value.</param>
        /// <param name="dpi">The input resolution.</param>
        /// <returns></returns>
        public static double FromPixelToMillimeter(this long pixel, double dpi)
        {
            // This is the inverse without rounding. Example: 118 px at 300 dpi gives about 9.99
            // mm. A zero dpi does not throw here; the double division yields infinity or NaN,
            // which is why the public converters reject zero dpi first.
            double value = pixel / (dpi / 25.4);
            return value;
        }

        /// <summary>
        /// Computes the resolution from pixels and a length in millimeters.
        /// </summary>
        /// <param name="pixel">The input value.</param>
        /// <param name="millimeter">The length in millimeters.</param>
        /// <returns></returns>
        public static double FromPixelToDpi(this long pixel, double millimeter)
        {
            // Pixels per inch: 300 px over 25.4 mm gives 300 dpi. A zero length yields infinity or
            // NaN instead of an exception.
            double value = pixel / (millimeter / 25.4);
            return value;
        }

        /// <summary>
        /// Computes the resolution from a length in millimeters and pixels.
        /// </summary>
        /// <param name="millimeter">The input value.</param>
        /// <param name="pixel">The pixel count.</param>
        /// <returns></returns>
        public static double FromMillimeterToDpi(this double millimeter, long pixel)
        {
            // The parameter order is swapped relative to FromPixelToDpi. The extended value is the
            // millimeter length.
            return pixel.FromPixelToDpi(millimeter);
        }

        /// <summary>
        /// Converts a dpi into pixels in specified resolution.
        /// </summary>
        /// <param name="dpi">The input value.</param>
        /// <param name="millimeter">The output value.</param>
        /// <returns></returns>
        public static long FromDpiToPixel(this double dpi, double millimeter)
        {
            // The extended value is the dpi. The conversion and rounding are the same as in
            // FromMillimeterToPixel.
            return millimeter.FromMillimeterToPixel(dpi);
        }

        /// <summary>
        /// Converts pixels into millimeters in the specified dpi.
        /// </summary>
        /// <param name="dpi">The dpi.</param>
        /// <param name="pixel">The pixel.</param>
        /// <returns></returns>
        public static double FromDpiToMillimeter(this double dpi, long pixel)
        {
            return pixel.FromPixelToMillimeter(dpi);
        }
        
        /// <summary>
        /// Finds the compatible media 2.
        /// </summary>
        /// <param name="mediaInfoSubsets">The media information subsets.</param>
        /// <param name="mediaId1">The media id 1.</param>
        /// <param name="mediaId2">The media id 2.</param>
        /// <param name="complyWithMediaType">if set to <c>true</c> [comply with media type].</param>
        /// <param name="mediaTypeParameter">The media type parameter.</param>
        /// <param name="mediaSubtypeParameter">The media subtype parameter.</param>
        /// <param name="compatibleMediaInfoSubsets">The media information subsets.</param>
        /// <param name="chosenMediaInfoSubset">The media information subset.</param>
        /// <exception cref="ArgumentNullException">mediaInfoSubsets</exception>
        public static void FindCompatibleMedia(this IEnumerable<LantavoMediaInfoSubset> mediaInfoSubsets, string mediaId1, string mediaId2, 
            bool complyWithMediaType, string mediaTypeParameter, string mediaSubtypeParameter, 
            out IEnumerable<LantavoMediaInfoSubset> compatibleMediaInfoSubsets, out LantavoMediaInfoSubset chosenMediaInfoSubset)
        {
            if (mediaInfoSubsets == null)
            {
                throw new ArgumentNullException("mediaInfoSubsets");
            }

            // With complyWithMediaType set, the entry's media type must fit both parameters.
            // Otherwise any entry with a non-null media type qualifies. In both cases the sequence
            // is lazy and is re-evaluated on each enumeration.
            if(complyWithMediaType)
            { 
                // use only media types with same child media paramters
                compatibleMediaInfoSubsets = mediaInfoSubsets.Where(m => m.MediaType != null && m.MediaType.FitsFullMediaType(mediaTypeParameter, mediaSubtypeParameter));
            }
            else
            {
                // next use all media types
                compatibleMediaInfoSubsets = mediaInfoSubsets.Where(m => m.MediaType != null);
            }

            // Fallback order: an entry matching mediaId1, then one matching mediaId2, then the
            // first compatible entry. The result is null only when nothing is compatible.
            chosenMediaInfoSubset = compatibleMediaInfoSubsets.GetFirstWithMediaIdOrDefault(mediaId1);

            if (chosenMediaInfoSubset == null)
            {
                chosenMediaInfoSubset = compatibleMediaInfoSubsets.GetFirstWithMediaIdOrDefault(mediaId2);

                if (chosenMediaInfoSubset == null)
                {
                    chosenMediaInfoSubset = compatibleMediaInfoSubsets.FirstOrDefault();
                }
            }
        }


        /// <summary>
        /// Gets the first with media id or the default value.
        /// </summary>
        /// <param name="mediaInfoSubsets">The media information subsets.</param>
        /// <param name="mediaId">The media identifier.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">mediaInfoSubsets</exception>
        public static LantavoMediaInfoSubset FirstWithMediaIdOrDefault(this IEnumerable<LantavoMediaInfoSubset> mediaInfoSubsets, String mediaId)
        {
            if (mediaInfoSubsets == null)
            {
                throw new ArgumentNullException("mediaInfoSubsets");
            }

            return mediaInfoSubsets.GetFirstWithMediaIdOrDefault(mediaId);
        }

        private static LantavoMediaInfoSubset GetFirstWithMediaIdOrDefault(this IEnumerable<LantavoMediaInfoSubset> mediaInfoSubsets, String mediaId)
        {
            // A null id returns null without scanning. Matching compares the string form of each
            // Identifier using ordinal equality.
            return mediaId == null ? null : mediaInfoSubsets.FirstOrDefault(m => m.Identifier.GetMediaIdAsString() == mediaId);
        }

        /// <summary>
        /// Adjust media id depending on root subset
        /// </summary>
        /// <param name="loadedMedia">loaded media</param>
        /// <param name="mediaInfoSubsets">media information root subsets</param>
        public static void AdjustMediaId(this LantavoLoadedMedia loadedMedia, IEnumerable<LantavoMediaInfoSubset> mediaInfoSubsets)
        {
            if (loadedMedia == null)
            {
                throw new ArgumentNullException("loadedMedia");
            }

            // "-1" is stored when no subsets are given or no compatible media is found, so the
            // previous id never survives a failed lookup.
            string mediaId = "-1";

            if (mediaInfoSubsets != null)
            {
                LantavoMediaInfoSubset chosenMediaInfoSubset;
                IEnumerable<LantavoMediaInfoSubset> compatibleMediaInfoSubsets;

                // Passing null as the second id removes the mediaId2 fallback. Only the loaded id
                // or the first media that fits the loaded type and subtype can be chosen.
                mediaInfoSubsets.FindCompatibleMedia(loadedMedia.MediaIdBidi.MediaId, null,
                    true, loadedMedia.MediaTypeBidi.MediaTypeParameter, loadedMedia.MediaTypeBidi.MediaSubTypeParameter,
                    out compatibleMediaInfoSubsets, out chosenMediaInfoSubset);

                if (chosenMediaInfoSubset != null)
                {
                    mediaId = chosenMediaInfoSubset.Identifier.GetMediaIdAsString();
                }
            }
            loadedMedia.MediaIdBidi.MediaId = mediaId;
        }

        /// <summary>
        /// Finds the <see cref="LantavoPrintModeVersion" /> defined by <see cref="LantavoMediaPrintModeIdentifier" />.
        /// </summary>
        /// <param name="mediaInfo">The media information.</param>
        /// <param name="printModeId">The print mode identifier.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// mediaInfo
        /// or
        /// printModeId
        /// </exception>
        public static LantavoPrintModeVersion PrintModeVersionByIdentifier(this LantavoMediaInfo mediaInfo, LantavoMediaPrintModeIdentifier printModeId)
        {
            if (mediaInfo == null)
            {
                throw new ArgumentNullException("mediaInfo");
            }

            if (printModeId == null)
            {
                throw new ArgumentNullException("printModeId");
            }

            LantavoPrintModeVersion printModeVersion = null;

            // The media version, colorant compatibility, print mode and print mode version must
            // each match in turn. A miss at any level returns null.
            LantavoMediaInfoVersion mediaInfoVersion = mediaInfo.MediaInfoVersions.FirstOrDefault(x => x.Id == printModeId.MediaVersionId);

            if (mediaInfoVersion != null)
            {
                // The first compatibility whose colorant flags include all bits of the requested
                // colorant type is used. Later matching entries are ignored.
                LantavoMediaColorantCompatibility mediaColorantCompatibility = mediaInfoVersion.MediaColorantCompatibilities.FirstOrDefault(x => x.ColorantTypes.HasFlag(printModeId.ColorantType));

                if (mediaColorantCompatibility != null)
                {
                    LantavoPrintMode printMode = mediaColorantCompatibility.PrintModes.FirstOrDefault(x => x.Id == printModeId.PrintModeId);

                    if (printMode != null)
                    {
                        printModeVersion = printMode.PrintModeVersions.FirstOrDefault(x => x.Id == printModeId.PrintModeVersionId);
                    }
                }
            }

            return printModeVersion;
        }

        /// <summary>
        /// Finds the <see cref="LantavoPrintModeVersion"/> corresponding to the latest media information version defined by <see cref="LantavoColorantTypes"/> and print mode.
        /// </summary>
        /// <param name="mediaInfo">The media information.</param>
        /// <param name="colorantType">Type of the colorant.</param>
        /// <param name="printModeId">The print mode identifier.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">mediaInfo</exception>
        public static LantavoPrintModeVersion CorrespondingPrintModeVersion(this LantavoMediaInfo mediaInfo, LantavoColorantTypes colorantType, Int32 printModeId)
        {
            if (mediaInfo == null)
            {
                throw new ArgumentNullException("mediaInfo");
            }

            LantavoPrintModeVersion printModeVersion = null;

            // Max and First throw InvalidOperationException when MediaInfoVersions is empty, so
            // callers must supply at least one version. The highest Id is taken as the latest.
            LantavoMediaInfoVersion mediaInfoVersion = mediaInfo.MediaInfoVersions.Where(x => x.Id == mediaInfo.MediaInfoVersions.Max(y => y.Id)).First();

            if (mediaInfoVersion != null)
            {
                LantavoMediaColorantCompatibility mediaColorantCompatibility = mediaInfoVersion.MediaColorantCompatibilities.FirstOrDefault(x => x.ColorantTypes.HasFlag(colorantType));

                if (mediaColorantCompatibility != null)
                {
                    LantavoPrintMode printMode = mediaColorantCompatibility.PrintModes.FirstOrDefault(x => x.Id == printModeId);

                    if (printMode != null)
                    {
                        // An active version is preferred. Otherwise the first listed version is
                        // used after a warning is traced, and the result is null only when the
                        // print mode has no versions at all.
                        printModeVersion = printMode.PrintModeVersions.FirstOrDefault(x => x.IsActive);

                        if (printModeVersion == null)
                        {
                            LantavoTracer.TraceWarning("Could not detect active version for {0}, {1}, {2}. Take first version instead.", mediaInfo.PhysicalPath, colorantType, printModeId);
                            printModeVersion = printMode.PrintModeVersions.FirstOrDefault(); 
                        }
                    }
                }
            }

            return printModeVersion;
        }

        /// <summary>
        /// Finds the <see cref="LantavoPrintMode" /> defined by <see cref="LantavoMediaPrintModeIdentifier" />.
        /// </summary>
        /// <param name="mediaInfo">The media information.</param>
        /// <param name="printModeId">The print mode identifier.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// mediaInfo
        /// or
        /// printModeId
        /// </exception>
        public static LantavoPrintMode PrintModeByIdentifier(this LantavoMediaInfo mediaInfo, LantavoMediaPrintModeIdentifier printModeId)
        {
            if (mediaInfo == null)
            {
                throw new ArgumentNullException("mediaInfo");
            }

            if (printModeId == null)
            {
                throw new ArgumentNullException("printModeId");
            }

            LantavoPrintMode printMode = null;

            LantavoMediaInfoVersion mediaInfoVersion = mediaInfo.MediaInfoVersions.FirstOrDefault(x => x.Id == printModeId.MediaVersionId);

            if (mediaInfoVersion != null)
            {
                LantavoMediaColorantCompatibility mediaColorantCompatibility = mediaInfoVersion.MediaColorantCompatibilities.FirstOrDefault(x => x.ColorantTypes.HasFlag(printModeId.ColorantType));

                if (mediaColorantCompatibility != null)
                {
                    printMode = mediaColorantCompatibility.PrintModes.FirstOrDefault(x => x.Id == printModeId.PrintModeId);
                }
            }

            return printMode;
        }

        /// <summary>
        /// Determines whether the specified id and tag type is same.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="id">The id.</param>
        /// <param name="tagType">Type of the tag.</param>
        /// <returns>
        ///   <c>true</c> if the specified id and tag type is same; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">current</exception>
        public static Boolean IsSameIdAndTagType(this ILantavoIdAndTagType current, Int32 id, LantavoTagType tagType)
        {
            if (current == null)
            {
                throw new ArgumentNullException("current");
            }

            return current.Id == id && current.TagType == tagType;
        }

        /// <summary>
        /// Determines whether the specified id and tag type is same.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if the specified id and tag type is same; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">current</exception>
        public static Boolean IsSameIdAndTagType(this ILantavoIdAndTagType current, ILantavoIdAndTagType other)
        {
            if (current == null)
            {
                throw new ArgumentNullException("current");
            }

            // A null other returns false instead of throwing.
            return other != null && current.IsSameIdAndTagType(other.Id, other.TagType);
        }

        /// <summary>
        /// Creates the filters.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="colorManagementColorSpace">The color management color space.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">instance</exception>
        public static T CreateFilters<T>(this T instance, LantavoColorManagementColorSpace colorManagementColorSpace) where T : LantavoFilterChain
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            // The filters are created first so that BlackWhitePoint exists before its defaults are
            // applied. Applying the defaults overwrites any black and white point values already
            // present.
            instance.CreateFilters();
            instance.BlackWhitePoint.SetDefaultBlackWhitePointValues(colorManagementColorSpace);

            return instance;
        }

        /// <summary>
        /// Creates the filters.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance">The instance.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">instance</exception>
        public static T CreateFilters<T>(this T instance) where T : LantavoFilterChain
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            // Cannot use instance in a linq expression, therefor a helper variable is needed.
            T newFilterChain = instance;

            // Only missing filters are created. Existing filters and their settings are kept, so
            // the call can be repeated without losing configuration.
            if (newFilterChain.AutoThreshold == null)
            {
                newFilterChain.AutoThreshold = new LantavoFilterAutoThreshold();
            }

            newFilterChain = instance;
            
            if (newFilterChain.BlackWhitePoint == null)
            {
                newFilterChain.BlackWhitePoint = new LantavoFilterBlackWhitePoint();
            }

            newFilterChain = instance;
            
            if (newFilterChain.ColorExchange == null)
            {
                newFilterChain.ColorExchange = new LantavoFilterColorExchange();
            }

            newFilterChain = instance;

            if (newFilterChain.GammaAdjust == null)
            {
                newFilterChain.GammaAdjust = new LantavoFilterGammaAdjust();
            }

            newFilterChain = instance;

            if (newFilterChain.GreyCorrection == null)
            {
                newFilterChain.GreyCorrection = new LantavoFilterGreyCorrection();
            }

            newFilterChain = instance;

            if (newFilterChain.ModifyMonochrome == null)
            {
                newFilterChain.ModifyMonochrome = new LantavoFilterModifyMonochrome();
            }

            newFilterChain = instance;

            if (newFilterChain.SharpSmooth == null)
            {
                newFilterChain.SharpSmooth = new LantavoFilterSharpSmooth();
            }

            newFilterChain = instance;

            if (newFilterChain.SnapBlackWhite == null)
            {
                newFilterChain.SnapBlackWhite = new LantavoFilterSnapBlackWhite();
            }

            newFilterChain = instance;

            if (newFilterChain.SnapGrey == null)
            {
                newFilterChain.SnapGrey = new LantavoFilterSnapGrey();
            }

            return instance;
        }

        /// <summary>
        /// Nullifies all filters.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance">The instance.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">instance</exception>
        public static T NullifyFilters<T>(this T instance) where T : LantavoFilterChain
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            // Every filter is cleared and the same instance is returned, so CreateFilters can
            // later rebuild the chain with fresh defaults.
            instance.AutoThreshold = null;

            instance.BlackWhitePoint = null;

            instance.ColorExchange = null;

            instance.GammaAdjust = null;

            instance.GreyCorrection = null;

            instance.ModifyMonochrome = null;

            instance.SharpSmooth = null;

            instance.SnapBlackWhite = null;

            instance.SnapGrey = null;

            return instance;
        }

        /// <summary>
        /// Determines whether a <see cref="ILantavoListEntry" /> is public, visible and active.
        /// </summary>
        /// <param name="listEntry">The list entry.</param>
        /// <returns>
        ///   <c>true</c> if the list entry is public, visible and active; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">listEntry</exception>
        public static Boolean IsPublicVisibleActive(this ILantavoListEntry listEntry)
        {
            if (listEntry == null)
            {
                throw new ArgumentNullException("listEntry");
            }

            return listEntry != null && listEntry.IsActive && listEntry.IsVisible && !listEntry.IsPrivate;
        }

        /// <summary>
        /// Collections the contains equal element.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="listEntry">The list entry.</param>
        /// <param name="listOfEntries">The list of entries.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">
        /// listEntry
        /// or
        /// listOfEntries
        /// </exception>
        public static Boolean CollectionContainsEqualElement<T>(this T listEntry, IEnumerable<T> listOfEntries) where T : ILantavoListEntry
        {
            if (listEntry == null)
            {
                throw new ArgumentNullException("listEntry");
            }

            if (listOfEntries == null)
            {
                throw new ArgumentNullException("listOfEntries");
            }

            // Entries with the same id and tag type are excluded so that an entry never matches
            // itself. Another entry counts as equal when its display name matches, ignoring case,
            // or when its content is equal.
            return listOfEntries.FirstOrDefault(item => !listEntry.IsSameIdAndTagType(item) && (String.Equals(listEntry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) || listEntry.ContentEquals(item))) != null;
        }

        /// <summary>
        /// Determines whether has any <see cref="LantavoJobTypes" />.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if [has any] [the specified other]; otherwise, <c>false</c>.
        /// </returns>
        public static Boolean HasAny(this LantavoJobTypes current, LantavoJobTypes other)
        {
            return (current & other) != LantavoJobTypes.None;
        }

        /// <summary>
        /// Determines whether has any <see cref="LantavoClientTypes" />.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if [has any] [the specified other]; otherwise, <c>false</c>.
        /// </returns>
        public static Boolean HasAny(this LantavoClientTypes current, LantavoClientTypes other)
        {
            return (current & other) != LantavoClientTypes.None;
        }

        /// <summary>
        /// Set providers recursively.
        /// </summary>
        public static void SetProvidersRecursively(LantavoUnitaryJobSubsetPropertiesBase item, ILantavoProviders providers)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // The providers are assigned before the recursion, and a null value is passed down
            // unchanged. Children that are not of the matching properties type are skipped
            // together with their own subtrees.
            item.Providers = providers;
            if (item.Children != null)
            {
                foreach (ILantavoJobMonitorListItem child in item.Children)
                {
                    LantavoUnitaryJobSubsetPropertiesBase childProperties = child as LantavoUnitaryJobSubsetPropertiesBase;
                    if (childProperties != null)
                    {
                        SetProvidersRecursively(childProperties, providers);
                    }
                }
            }
        }

        /// <summary>
        /// Set providers recursively.
        /// </summary>
        public static void SetProvidersRecursively(LantavoUnitaryJobPropertiesBase item, ILantavoProviders providers)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            item.Providers = providers;
            if (item.Children != null)
            {
                foreach (ILantavoJobCreationListItem child in item.Children)
                {
                    LantavoUnitaryJobPropertiesBase childProperties = child as LantavoUnitaryJobPropertiesBase;
                    if (childProperties != null)
                    {
                        SetProvidersRecursively(childProperties, providers);
                    }
                }
            }

            // Settings objects that are not part of Children get the providers explicitly:
            // accounting on the job, scan on the file, and finishing on the area.
            LantavoJobItem jobItem = item as LantavoJobItem;
            if (jobItem != null)
            {
                if (jobItem.AccountingSetting != null)
                {
                    jobItem.AccountingSetting.Providers = providers;
                }
            }
            else
            {
                LantavoJobFile jobFile = item as LantavoJobFile;
                if (jobFile != null)
                {
                    if (jobFile.ScanSetting != null)
                    {
                        jobFile.ScanSetting.Providers = providers;
                    }
                }
                else
                {
                    LantavoJobArea jobArea = item as LantavoJobArea;
                    if (jobArea != null)
                    {
                        if (jobArea.Finishing != null)
                        {
                            jobArea.Finishing.Providers = providers;
                        }
                    }
                }
            }
        }

    }
}
