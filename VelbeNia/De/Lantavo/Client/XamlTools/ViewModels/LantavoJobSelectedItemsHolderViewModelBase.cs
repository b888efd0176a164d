/*
 * Base for control view models that follow the shared selection exposed by the providers'
 * SelectedItemsHolder2. The constructor checks the providers and then listens to the holder's
 * PropertyChanged. Whenever the holder's SelectedItems changes, it recomputes IsTemplate from the
 * job that owns the first selected item. Helper methods give subclasses the current job item or
 * job area from that selection. Cleanup removes the holder subscription.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.ComponentModel;
using System.Linq;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    public abstract class LantavoJobSelectedItemsHolderViewModelBase : LantavoControlViewModel
    {
        #region Description

        public ILantavoProviders Providers { get; private set; }

        public LantavoJobSelectedItemsHolder SelectedItemsHolder { get; }
        public LantavoJobSelectedItemsHolder2 SelectedItemsHolder2 { get; }

        /// <summary>
        /// Only UpdateIsTemplate sets this, when the holder's selection changes. Until then it
        /// keeps its default of false.
        /// </summary>
        public bool IsTemplate
        {
            get { return _isTemplate; }
            private set
            {
                if (_isTemplate != value)
                {
                    _isTemplate = value;
                    OnPropertyChanged(IsTemplatePropertyName);
                }
            }
        }
        public const string IsTemplatePropertyName = "IsTemplate";
        private bool _isTemplate;

        #endregion

        /// <summary>
        /// A null providers throws ArgumentNullException. A null PageSizeProvider or
        /// SelectedItemsHolder2 throws ArgumentException, and the check happens before anything is
        /// stored.
        /// </summary>
        protected LantavoJobSelectedItemsHolderViewModelBase(ILantavoProviders providers)
        {
            if (providers == null)
            {
                throw new ArgumentNullException(nameof(providers));
            }

            if (providers.PageSizeProvider == null)
            {
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("{0}.{1} is null", nameof(providers), nameof(providers.PageSizeProvider)));
            }
            if (providers.SelectedItemsHolder2 == null)
            {
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("{0}.{1} is null", nameof(providers), nameof(providers.SelectedItemsHolder2)));
            }

            this.Providers = providers;

            this.SelectedItemsHolder2 = this.Providers.SelectedItemsHolder2;
            this.SelectedItemsHolder2.PropertyChanged += SelectedItemsHolder2_PropertyChanged;
        }

        /// <summary>
        /// For example, if the first selected item's job has the Template flag among its JobType
        /// flags, the result is true. An empty selection or a missing job gives false.
        /// </summary>
        private void UpdateIsTemplate()
        {
            var jobItem = GetCurrentJobItemFromSelection();
            IsTemplate = jobItem?.JobType.HasFlag(LantavoJobTypes.Template) ?? false;
        }

        /// <summary>
        /// Only the element at index 0 is used. A null list, an empty list, or a null first element
        /// returns null before the ancestor lookup runs.
        /// </summary>
        protected LantavoJobItem? GetCurrentJobItemFromSelection()
        {
            var selectedItems = this.SelectedItemsHolder2.SelectedItems;
            if (selectedItems == null) { return null; }
            var selectedItem = selectedItems.ElementAtOrDefault(0);
            if (selectedItem == null) { return null; }
            return selectedItem.GetAncestor<LantavoJobItem>(true);
        }

        /// <summary>
        /// With singleAreaOnly true, exactly one selected area is returned: two areas give null,
        /// just like none. Otherwise the first area is returned, or null.
        /// </summary>
        protected LantavoJobArea? GetCurrentJobAreaFromSelection(bool singleAreaOnly)
        {
            if (singleAreaOnly)
            {
                var areas = this.SelectedItemsHolder2.SelectedJobAreas;
                if (areas.Count == 1)
                {
                    return areas.First();
                }
                return null;
            }
            else
            {
                var areas = this.SelectedItemsHolder2.SelectedJobAreas;
                if (areas == null) { return null; }
                return areas.FirstOrDefault();
            }
        }

        private void SelectedItemsHolder2_PropertyChanged(object? sender, PropertyChangedEventArgs? e)
        {
            try
            {
                // Changes to any other holder property leave IsTemplate untouched.
                if (e.PropertyName == LantavoJobSelectedItemsHolder2.SelectedItemsPropertyName)
                {
                    UpdateIsTemplate();
                }
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }
        }

        public override void Cleanup()
        {
            this.SelectedItemsHolder2.PropertyChanged -= SelectedItemsHolder2_PropertyChanged;
            base.Cleanup();
        }
    }
}
