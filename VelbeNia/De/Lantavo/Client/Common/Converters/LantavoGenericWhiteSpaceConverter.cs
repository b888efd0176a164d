namespace De.Lantavo.Client.Common.Converters
{
   using System;


   /// <summary>Converter that converts a null or white space source to one value
   /// and any other value to another value.</summary>
   /// <remarks>This class provides a non-generic converter. Use it, if possible, as
   /// it provides better perfornmance than the generic version.</remarks>
   public class LantavoGenericWhiteSpaceConverter : LantavoGenericWhiteSpaceConverter<object>
   {
   }


   /// <summary>Converter that converts a null or white space source to one value
   /// and any other value to another value.</summary>
   /// <typeparam name="TTarget">The target value type.</typeparam>
   public class LantavoGenericWhiteSpaceConverter<TTarget> : LantavoGenericConverter<string, TTarget>
   {
      private TTarget _trueValue;
      private TTarget _falseValue;


      /// <summary>Gets or sets the value to return, when the source value is either null or whitespace.</summary>
      /// <value>The value for a whitespace input.</value>
      public TTarget TrueValue
      {
         get { return _trueValue; }
         set
         {
            _trueValue = value;
            // Both converters are rebuilt on every set. The lambda reads the fields at call time,
            // so a change to either value takes effect.
            SetConverters();
         }
      }


      /// <summary>Gets or sets the value to return, when the source value is not null or whitespace.</summary>
      /// <value>The value for a non whitespace input.</value>
      public TTarget FalseValue
      {
         get { return _falseValue; }
         set
         {
            _falseValue = value;
            SetConverters();
         }
      }


      private void SetConverters()
      {
         // Null, "" and "   " all give TrueValue. Any string with a non-white-space character
         // gives FalseValue. Setting BackConverter to null keeps the converter one-way.
         ForeConverter = new Func<string, TTarget>(v => string.IsNullOrWhiteSpace(v) ? _trueValue : _falseValue);
         BackConverter = null;
      }
   }
}
