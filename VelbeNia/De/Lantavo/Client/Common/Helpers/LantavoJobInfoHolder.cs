/*
 * Keeps an observable list of page wrappers for one job and rebuilds it from the job items
 * controller on each Update call. Update first runs Cleanup, which calls CleanUp on every current
 * wrapper and removes it, then looks up the job by the key fixed at construction. If the job is
 * found, each of its pages is wrapped, updated and appended in the order the job yields them. The
 * derived class adds a selected page that raises PropertyChanged when it changes and clears it
 * after Update if the rebuilt list no longer contains it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Linq;

using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Helpers
{
    public class LantavoJobInfoHolder : INotifyPropertyChanged
    {
        #region Fields and properties.
        private readonly ILantavoJobItemsController _jobItemsController;

        private readonly Guid _jobKey;

        public static readonly String UnitaryJobPagesPropertyName = "UnitaryJobPages";

        public ObservableCollection<LantavoUnitaryJobPage> UnitaryJobPages { get; }
        #endregion

        #region Constructor.
        public LantavoJobInfoHolder(ILantavoJobItemsController jobItemsController, Guid jobKey)
        {
            // A null controller fails here at construction, so Update can call it without a check.
            _jobItemsController = jobItemsController
                ?? throw new ArgumentNullException("jobItemsController");
            UnitaryJobPages = new();
            _jobKey = jobKey;
        }
        #endregion

        #region Update.
        public virtual void Update()
        {
            Cleanup();

            // When no job exists for the key, the list stays empty after Cleanup, the same as a
            // job with no pages.
            ILantavoClientJobInfoReadOnly? jobInfo = _jobItemsController.GetJobInfoOrNullByKey(_jobKey);
            if (jobInfo != null)
            {
                // ToList materializes the pages before the loop starts adding wrappers.
                foreach (LantavoJobPage jpage in jobInfo.JobItem.AllJobPages().ToList())
                {
                    LantavoUnitaryJobPage upage = new(jpage);
                    // Each wrapper's UpdateAsync task is passed to WaitNot before the wrapper is
                    // added to the collection.
                    upage.UpdateAsync().WaitNot("LantavoUnitaryJobPage.UpdateAsync()");
                    UnitaryJobPages.Add(upage);
                }
            }
        }

        public void Cleanup()
        {
            // The items are removed one by one which renders ListView.Clear() obsolete.
            foreach (LantavoUnitaryJobPage upage in UnitaryJobPages.ToList())
            {
                // The loop walks a ToList copy because removing items from the collection while
                // enumerating it directly would throw.
                upage.CleanUp();
                UnitaryJobPages.Remove(upage);
            }
        }
        #endregion

        #region INotifyPropertyChanged interface.
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling member's name when no name is passed; the derived
        /// setter passes its name constant explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }


    /// <summary>
    /// Provide the property SelectedUnitaryJobPage and the keys to its change event.
    /// </summary>
    public class LantavoJobInfoHolderWithSelectedJobPage : LantavoJobInfoHolder
    {
        #region Property SelectedUnitaryJobPage.
        public static readonly String SelectedUnitaryJobPagePropertyName = "SelectedUnitaryJobPage";
        private LantavoUnitaryJobPage? _selectedUnitaryJobPage;

        /// <summary>
        /// Provide a convenient property to describe the current UnitaryJobPage.
        /// </summary>
        public LantavoUnitaryJobPage? SelectedUnitaryJobPage
        {
            get => _selectedUnitaryJobPage;
            set
            {
                // Assigning a value equal to the current one raises no event.
                if (_selectedUnitaryJobPage != value)
                {
                    _selectedUnitaryJobPage = value;
                    OnPropertyChanged(SelectedUnitaryJobPagePropertyName);
                }
            }
        }
        #endregion

        #region Constructor.
        public LantavoJobInfoHolderWithSelectedJobPage(ILantavoJobItemsController jobItemsController, Guid jobKey)
            : base(jobItemsController, jobKey)
        {
        }
        #endregion

        #region Update.
        public override void Update()
        {
            base.Update();

            // If the SelectedUnitaryJobPage is not part of UnitaryJobPages anymore (the JobPage has been removed),
            // it is reset to avoid that a removed JobPage is used to create a new one in LantavoViewController.
            if (SelectedUnitaryJobPage != null && !UnitaryJobPages.Contains(SelectedUnitaryJobPage))
            {
                // Setting the property rather than the field raises the change notification for
                // bound views.
                SelectedUnitaryJobPage = null;
            }
        }
        #endregion
    }
}
