/*
 * Adds the fields every preset editor shares on top of the entry editor: a required name, a
 * private flag, and whether the current user may mark presets private. Loading copies the entry's
 * display name and privacy into the view model and recomputes AllowIsPrivate from the signed-in
 * user. Saving writes the name back and derives the owning user SID from the private flag. Derived
 * editors call these overrides through base and add their own fields on top.
 */
using System;
using System.ComponentModel.DataAnnotations;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    public abstract class LantavoGenericPresetAdministrationViewModel<TListEntry> : LantavoEntryEditorViewModel<TListEntry>
        where TListEntry : class, ILantavoListEntry, new()
    {
        private readonly ILantavoUserAccountingController _userAccountingController;

        protected LantavoGenericPresetAdministrationViewModel(
            ILantavoListEntryController<TListEntry> controller,
            ILantavoUserAccountingController userAccountingController,
            ILantavoFeatureManager featureManager)
            : base(controller, userAccountingController, featureManager)
        {
            // The accounting controller is kept for the AllowIsPrivate check.
            _userAccountingController = userAccountingController ?? throw new ArgumentNullException(nameof(userAccountingController));
        }

        protected LantavoGenericPresetAdministrationViewModel(
            ILantavoListEntryController<TListEntry> controller,
            Func<TListEntry, bool> excludeFromSelectableItems,
            ILantavoUserAccountingController userAccountingController,
            ILantavoFeatureManager featureManager)
            : base(controller, excludeFromSelectableItems, userAccountingController, featureManager)
        {
            _userAccountingController = userAccountingController;
        }

        /// <summary>
        /// Drag and drop is enabled only while the PresetAdmin feature is active.
        /// </summary>
        protected override void UpdateAllowDragDrop()
        {
            AllowDragDrop = FeatureManager.FeatureActive(
                "PresetAdmin");
        }

        #region ILantavoInitializable

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }

        #endregion

        public const string PresetNamePropertyName = "PresetName";

        private string _presetName;
        /// <summary>
        /// Marked as required for validation; CheckDataOfViewModel also rejects a null or empty
        /// name.
        /// </summary>
        [Required]
        public string PresetName
        {
            get
            {
                return _presetName;
            }
            set
            {
                if (_presetName == value)
                    return;

                _presetName = value;
                OnPropertyChanged(PresetNamePropertyName);
            }
        }

        public const string IsPrivatePropertyName = "IsPrivate";

        private bool _isPrivate;

        public bool IsPrivate
        {
            get
            {
                return _isPrivate;
            }
            set
            {
                if (_isPrivate == value)
                    return;

                _isPrivate = value;
                OnPropertyChanged(IsPrivatePropertyName);
            }
        }

        public const string AllowIsPrivatePropertyName = "AllowIsPrivate";

        private bool _allowIsPrivate;

        public bool AllowIsPrivate
        {
            get
            {
                return _allowIsPrivate;
            }
            set
            {
                if (_allowIsPrivate == value)
                    return;

                _allowIsPrivate = value;
                OnPropertyChanged(AllowIsPrivatePropertyName);
            }
        }

        protected override bool CheckDataOfViewModel()
        {
            return base.CheckDataOfViewModel() &&
                   !string.IsNullOrEmpty(PresetName);
        }

        protected override void CopyDataToViewModelFromItem(TListEntry item)
        {
            base.CopyDataToViewModelFromItem(item);
            if (item != null)
            {
                PresetName = item.DisplayName;
                IsPrivate = item.IsPrivate;
            }
            else
            {
                // A new entry starts with an empty name and as public, so it fails
                // CheckDataOfViewModel until a name is entered.
                PresetName = string.Empty;
                IsPrivate = false;
            }
            // Private presets are allowed only for a signed-in user whose SID differs from the
            // guest SID, compared case-insensitively. No accounting controller, no authentication,
            // no user, or the guest user all give false.
            AllowIsPrivate = _userAccountingController?.Authentication?.User != null &&
                             !_userAccountingController.Authentication.User.Sid.Equals(
                                 _userAccountingController.UserSidGuest, StringComparison.OrdinalIgnoreCase);
        }

        protected override void CopyDataFromViewModelToItem(TListEntry item)
        {
            base.CopyDataFromViewModelToItem(item);
            item.DisplayName = PresetName;
            // A preset that was already private keeps its existing SID, a newly private one takes
            // the current user's SID, and a public one gets null. So re-saving an already private
            // preset keeps its original owner, whoever saves it.
            item.UserSid = IsPrivate ? (item.IsPrivate ? item.UserSid : _userAccountingController?.Authentication?.User?.Sid) : null;
        }
    }
}
