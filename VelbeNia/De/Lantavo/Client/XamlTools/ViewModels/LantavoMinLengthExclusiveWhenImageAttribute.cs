/*
 * Combines the inherited minimum-length check with a check on the view model's Image into one
 * nullable validity result.
 */
using De.Lantavo.Client.Common.Validation;
using System;
using System.ComponentModel.DataAnnotations;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property,
        AllowMultiple = false)]
    sealed internal class LantavoMinLengthExclusiveWhenImageAttribute : LantavoMinLengthExclusiveAttribute
    {
        /// <summary>
        /// The predicate reports whether the validated instance's Image is null.
        /// </summary>
        private readonly LantavoValidationHelper<LantavoStampPresetAdministrationViewModel> _validationHelperForImage = new LantavoValidationHelper<LantavoStampPresetAdministrationViewModel>((value, context, instance) => instance.Image == null, nameof(LantavoStampPresetAdministrationViewModel.Image));

        public LantavoMinLengthExclusiveWhenImageAttribute(double limit) : base(limit) { }

        protected override bool? CheckValidity(object value, ValidationContext validationContext)
        {
            var imageCheckPassed = _validationHelperForImage.CheckValidity(value, validationContext);
            var baseCheckPassed = base.CheckValidity(value, validationContext);
            // Image false gives the base result; image null gives base only if base is true.
            if (imageCheckPassed != true && (baseCheckPassed == true || imageCheckPassed != null))
                return baseCheckPassed;

            // Reached when the image check is true, or null while the base check isn't true.
            return imageCheckPassed;
        }
    }
}
