/*
 * Pairs a setting value with a confirm-on-submission flag, raising PropertyChanged only when
 * either really changes, and gives reset, copy and comparison operations. TSelf is the concrete
 * subclass, so UpdateFrom and the comparisons take an instance of the same type. The string and
 * nullable-bool subclasses add nothing. The compression subclass adds a Method that it copies and
 * compares under the same rules as the value. Copying comes in two halves: the fixedPropertiesOnly
 * update keeps values that the source leaves open for confirmation, and
 * UpdateConfirmOnSubmissionValuesFrom takes only the values that this instance leaves open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// A value of an output setting together with the flag that the user confirms (may change) it
    /// when the job is submitted.
    /// </summary>
    [DataContract]
    public abstract class LantavoValueConfirmOnSubmission<T, TSelf> : INotifyPropertyChanged where TSelf : LantavoValueConfirmOnSubmission<T, TSelf>
    {
        private T _value;
        private bool _confirmOnSubmission;

        /// <summary>
        /// EqualityComparer&lt;T&gt;.Default handles null and nullable values, so assigning an
        /// equal value again, null over null included, raises no event.
        /// </summary>
        [DataMember] public T Value { get => _value; set { if (!EqualityComparer<T>.Default.Equals(_value, value)) { _value = value; OnPropertyChanged(nameof(Value)); } } }
        [DataMember] public bool ConfirmOnSubmission { get => _confirmOnSubmission; set { if (_confirmOnSubmission != value) { _confirmOnSubmission = value; OnPropertyChanged(nameof(ConfirmOnSubmission)); } } }

        public virtual void Reset()
        {
            // For the three subclasses shown T is nullable, so Reset clears the value to null; an
            // event fires only if something was set.
            Value = default;
            ConfirmOnSubmission = false;
        }

        public virtual void UpdateFrom(TSelf other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            // Plain copy of both; each setter raises its own event only where the value differs.
            Value = other.Value;
            ConfirmOnSubmission = other.ConfirmOnSubmission;
        }

        /// <summary>
        /// With <paramref name="fixedPropertiesOnly"/> the value is taken only when <paramref name="other"/>
        /// does not leave it to be confirmed on submission; the flag is always taken.
        /// </summary>
        public virtual void UpdateFrom(TSelf other, bool fixedPropertiesOnly)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            // Example: with fixedPropertiesOnly true and other.ConfirmOnSubmission true, this
            // Value stays and only the flag becomes true; with the flag false, both are taken.
            if (!fixedPropertiesOnly || !other.ConfirmOnSubmission) Value = other.Value;
            ConfirmOnSubmission = other.ConfirmOnSubmission;
        }

        /// <summary>Takes the value the user confirmed on submission from <paramref name="other"/>.</summary>
        public virtual void UpdateConfirmOnSubmissionValuesFrom(TSelf other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            // Checks this instance's own flag, not the other's, so only values left open here are
            // overwritten.
            if (ConfirmOnSubmission) Value = other.Value;
        }

        public virtual bool ValueEquals(TSelf other, bool ignoreId) =>
            other != null && EqualityComparer<T>.Default.Equals(Value, other.Value) && ConfirmOnSubmission == other.ConfirmOnSubmission;

        /// <summary>
        /// Virtual dispatch means the compression subclass copies Method here too.
        /// </summary>
        public void ValueEqualizeTo(TSelf other, Action<object> actionWhenRemoved) => UpdateFrom(other);

        /// <summary>
        /// Equal values; with <see cref="ConfirmOnSubmissionHandling.Equality"/> the confirm flags must
        /// be equal too.
        /// </summary>
        public virtual bool ContentEquals(TSelf other, ConfirmOnSubmissionHandling confirmOnSubmissionHandling) =>
            other != null
            && EqualityComparer<T>.Default.Equals(Value, other.Value)
            && (confirmOnSubmissionHandling != ConfirmOnSubmissionHandling.Equality || ConfirmOnSubmission == other.ConfirmOnSubmission);

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Example: Value "A4" with the flag set gives "A4 (confirm)"; without it, "A4".
        /// </summary>
        public override string ToString() => $"{Value}{(ConfirmOnSubmission ? " (confirm)" : string.Empty)}";
    }

    [DataContract]
    public class LantavoStringValueConfirmOnSubmission : LantavoValueConfirmOnSubmission<string, LantavoStringValueConfirmOnSubmission>
    {
    }

    [DataContract]
    public class LantavoBooleanValueConfirmOnSubmission : LantavoValueConfirmOnSubmission<bool?, LantavoBooleanValueConfirmOnSubmission>
    {
    }

    /// <summary>Compression method and its value (level, quality or rate) for one colour depth.</summary>
    [DataContract]
    public class LantavoFileFormatOutputCompression : LantavoValueConfirmOnSubmission<int?, LantavoFileFormatOutputCompression>
    {
        private LantavoFileCompressionMethod _method;

        [DataMember] public LantavoFileCompressionMethod Method { get => _method; set { if (_method != value) { _method = value; OnPropertyChanged(nameof(Method)); } } }

        public override void Reset()
        {
            base.Reset();
            // Undefined is the method's reset state, beside the null value from the base.
            Method = LantavoFileCompressionMethod.Undefined;
        }

        public override void UpdateFrom(LantavoFileFormatOutputCompression other)
        {
            // The base throws on null first, so other.Method is never read from a null reference.
            base.UpdateFrom(other);
            Method = other.Method;
        }

        public override void UpdateFrom(LantavoFileFormatOutputCompression other, bool fixedPropertiesOnly)
        {
            // Checked here because Method is read before the base call, which also checks.
            if (other == null) throw new ArgumentNullException(nameof(other));
            // Method follows the same rule as the value: it is kept when the source leaves it to
            // be confirmed.
            if (!fixedPropertiesOnly || !other.ConfirmOnSubmission) Method = other.Method;
            base.UpdateFrom(other, fixedPropertiesOnly);
        }

        public override void UpdateConfirmOnSubmissionValuesFrom(LantavoFileFormatOutputCompression other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            // Method and value are taken together only when this instance leaves them to be
            // confirmed.
            if (!ConfirmOnSubmission) return;
            Method = other.Method;
            Value = other.Value;
        }

        public override bool ValueEquals(LantavoFileFormatOutputCompression other, bool ignoreId) => base.ValueEquals(other, ignoreId) && Method == other.Method;

        public override bool ContentEquals(LantavoFileFormatOutputCompression other, ConfirmOnSubmissionHandling confirmOnSubmissionHandling) =>
            base.ContentEquals(other, confirmOnSubmissionHandling) && Method == other.Method;

        /// <summary>
        /// Example: Method Undefined and a null value give "Undefined:".
        /// </summary>
        public override string ToString() => $"{Method}:{Value}{(ConfirmOnSubmission ? " (confirm)" : string.Empty)}";
    }
}
