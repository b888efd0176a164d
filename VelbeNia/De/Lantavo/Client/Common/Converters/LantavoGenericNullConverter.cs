namespace De.Lantavo.Client.Common.Converters
{
   using System;


   /// <summary>Converter that converts a null source to one value and a non-null
   /// value to another value.</summary>
   /// <remarks>This class provides a non-generic converter. Use it, if possible, as
   /// it provides better perfornmance than the generic version.</remarks>
   public class LantavoGenericNullConverter : LantavoGenericNullConverter<object, object>
   {
   }


   /// <summary>Converter that converts a null source to one value and a non-null
   /// value to another value.</summary>
   /// <typeparam name="TSource">The source value type.</typeparam>
   /// <typeparam name="TTarget">The target value type.</typeparam>
   public class LantavoGenericNullConverter<TSource, TTarget> : LantavoGenericConverter<TSource, TTarget>
   {
      private TTarget _trueValue;
      private TTarget _falseValue;


      /// <summary>Gets or sets the value to return, when the source value is null.</summary>
      /// <value>The value for a null input.</value>
      public TTarget TrueValue
      {
         get { return _trueValue; }
         set
         {
            _trueValue = value;
            // Both converters are rebuilt on every set. The lambda reads the fields at call time,
            // so a later change to the other value is picked up too.
            SetConverters();
         }
      }


      /// <summary>Gets or sets the value to return, when the source value is not null.</summary>
      /// <value>The value for a non null input.</value>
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
         // Only null is tested. When TSource is a non-nullable value type, v is never null, so
         // FalseValue is always returned. Setting BackConverter to null makes the converter
         // one-way.
         ForeConverter = new Func<TSource, TTarget>(v => v == null ? _trueValue : _falseValue);
         BackConverter = null;
      }
   }
}
