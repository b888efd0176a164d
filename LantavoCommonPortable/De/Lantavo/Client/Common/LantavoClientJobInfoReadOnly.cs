/*
 * Job information contract plus string constants for its property names. Each constant uses
 * nameof, so it equals the property's own name; for example, JobItemPropertyName is "JobItem".
 * Renaming a property changes its constant at compile time, so PropertyChanged handlers can
 * compare PropertyName against the constants.
 */
using System;
using System.ComponentModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Changes are reported by property name; use the constants in LantavoClientJobInfoReadOnly for
    /// those names.
    /// </summary>
    public partial interface ILantavoClientJobInfoReadOnly : INotifyPropertyChanged
    {
        LantavoJobItem JobItem { get; }
        bool IsSubmittable { get; }
        LantavoJobItemResult Result { get; }
        Guid TemplateId { get; }
        LantavoJobItem WorkingTemplate { get; }
        long TargetId { get; }
        bool WasReopened { get; }
        Guid? JobKey { get; }

        /// <summary>
        /// RequiresValidation is the only settable member, despite the read-only name.
        /// </summary>
        bool RequiresValidation { get; set; }

        void UpdateIsSubmittable();
    }

    /// <summary>
    /// There are constants for six properties; TargetId, WasReopened and JobKey have none.
    /// </summary>
    public static class LantavoClientJobInfoReadOnly
    {
        public const string JobItemPropertyName = nameof(ILantavoClientJobInfoReadOnly.JobItem);
        public const string IsSubmittablePropertyName = nameof(ILantavoClientJobInfoReadOnly.IsSubmittable);
        public const string ResultPropertyName = nameof(ILantavoClientJobInfoReadOnly.Result);
        public const string TemplateIdPropertyName = nameof(ILantavoClientJobInfoReadOnly.TemplateId);
        public const string WorkingTemplatePropertyName = nameof(ILantavoClientJobInfoReadOnly.WorkingTemplate);
        public const string RequiresValidationPropertyName = nameof(ILantavoClientJobInfoReadOnly.RequiresValidation);
    }
}
