namespace De.Lantavo.Client.Common.Converters
{
   using System;
   using System.Globalization;
   using System.Linq;
   using System.Windows;
   using System.Windows.Data;
   using De.Lantavo.Common;


   /// <summary>Generic multi converter.</summary>
   /// <remarks>This is an adequately generic multi converter implementation.
   /// It maybe used as a base for specific implementations.
   /// 
   /// For general use it is sufficient to only provide a fore converter.
   /// The kind of method that is required is not strictly defined. A method
   /// that accepts 0 to 2 arguments and returns something is sufficient.
   /// However, some signatures are preferable over others. E.g are methods
   /// with a target and a value much better, because they specify a more
   /// specific type expectation as input and have a more specific type as
   /// return value:
   /// <list type="bullet">
   ///   <item>
   ///     Func&lt;T1, T2, T3, TTarget&gt;
   ///   </item>
   ///   <item>
   ///     Func&lt;T1, T2, TTarget&gt;
   ///   </item>
   /// </list>
   /// 
   /// Methods with less arguments or Func&lt;object[], object, object&gt; are
   /// fine:
   /// <list type="bullet">
   ///   <item>
   ///     Func&lt;T1, T2&gt;
   ///   </item>
   ///   <item>
   ///     Func&lt;T1&gt;
   ///   </item>
   ///   <item>
   ///     Func&lt;object[], object, object&gt;
   ///   </item>
   /// </list></remarks>
   public class LantavoGenericMultiConverter
      : IMultiValueConverter
   {
      /// <summary>
      /// Both delegates are stored in the full (value, parameter, culture) shape so Convert and
      /// ConvertBack can call them the same way. Null means that direction is not available.
      /// </summary>
      private Func<object[], object, CultureInfo, object> _foreConverter;
      private Func<object, object, CultureInfo, object[]> _backConverter;


      /// <summary>Gets or sets the fore convert function.</summary>
      /// <value>The fore converter function.</value>
      /// <remarks>Setting the value with a compatible method may throw an exception when
      /// using the converter. There is no meaningful way to tell whether a certain function
      /// is compatible at the point of assignment.</remarks>
      public object ForeConverter
      {
         get { return _foreConverter; }
         // The getter returns the wrapped delegate, not the object that was assigned. Reading the
         // property back therefore never gives the original function.
         set { _foreConverter = GetConverterFunction<object[], object>(value); }
      }


      /// <summary>Gets or sets the back convert function.</summary>
      /// <value>The back converter function.</value>
      public object BackConverter
      {
         get { return _backConverter; }
         set { _backConverter = GetConverterFunction<object, object[]>(value); }
      }


      /// <summary>Gets the conversion mode.</summary>
      /// <value>The conversion mode.</value>
      public BindingMode? ConversionMode
      {
         get
         {
            if (_foreConverter == null)
            {
               // With only a back function, values can flow only from target to sources. With
               // neither function there is no mode, so the result is null.
               return _backConverter == null ? null : (BindingMode?)BindingMode.OneWayToSource;
            }

            return _backConverter == null ? (BindingMode?)BindingMode.OneWay : (BindingMode?)BindingMode.TwoWay;
         }
      }


      /// <summary>Converts a source value to a target value.</summary>
      /// <param name="values">The source values.</param>
      /// <param name="targetType">Type of the target.</param>
      /// <param name="parameter">The converter parameter to use.</param>
      /// <param name="culture">The culture to use in the converter.</param>
      /// <returns>The converted value.</returns>
      public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
      {
         // When there is no fore function, or it throws, Binding.DoNothing leaves the target value
         // unchanged.
         return ConvertWith(_foreConverter, values, parameter, culture, Binding.DoNothing);
      }


      /// <summary>Converts a target to one of source type values.</summary>
      /// <param name="value">The target value.</param>
      /// <param name="targetTypes">Types of the sources.</param>
      /// <param name="parameter">The converter parameter to use.</param>
      /// <param name="culture">The culture to use in the converter.</param>
      /// <returns>An array of source values corresponding to the Length of the
      /// <paramref name="targetTypes"/> Array.</returns>
      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
      {
         // One DoNothing is made per source so that every source keeps its value. If targetTypes
         // is null the fallback is null.
         object[] noBinding = null;
         if (targetTypes != null)
         {
            noBinding = Enumerable.Repeat(Binding.DoNothing, targetTypes.Length).ToArray();
         }

         return ConvertWith(_backConverter, value, parameter, culture, noBinding);
      }


      private static TTo ConvertWith<TFrom, TTo>(
         Func<TFrom, object, CultureInfo, TTo> converter, TFrom value, object parameter, CultureInfo culture, TTo noBinding)
      {
         if (converter != null)
         {
            // Exceptions are traced and swallowed so a faulty function cannot break the binding.
            // The caller gets noBinding instead.
            try
            {
               return converter(value, parameter, culture);
            }
            catch (Exception ex)
            {
               LantavoTracer.Trace((short)1, LantavoTraceLevels.Errors,
                  ("Converter function threw exception:" + Environment.NewLine + ex).SplitLines());
            }
         }

         return noBinding;
      }


      /// <summary>
      /// Each candidate is tested against the four supported Func shapes. Delegate variance lets
      /// compatible Func types match. If more than one test succeeds, the later assignment wins.
      /// With the default flags all four shapes are accepted.
      /// </summary>
      private static Func<TFrom, object, CultureInfo, TTo> GetConverterFunction<TFrom, TTo>(object candidate, bool parameterForbidden = false, bool parameterRequired = false)
      {
         Func<TFrom, object, CultureInfo, TTo> converter = null;

         if (!parameterForbidden)
         {
            var converterFP = candidate as Func<TFrom, object, TTo>;
            if (converterFP != null)
            {
               converter = (v, p, c) => converterFP(v, p);
            }

            var converterFPC = candidate as Func<TFrom, object, CultureInfo, TTo>;
            if (converterFPC != null)
            {
               converter = (v, p, c) => converterFPC(v, p, c);
            }
         }

         if (!parameterRequired)
         {
            var converterF = candidate as Func<TFrom, TTo>;
            if (converterF != null)
            {
               converter = (v, p, c) => converterF(v);
            }

            var converterFC = candidate as Func<TFrom, CultureInfo, TTo>;
            if (converterFC != null)
            {
               converter = (v, p, c) => converterFC(v, c);
            }
         }

         // A non-null candidate that fits no shape is only traced. The result is null, which
         // disables that direction. Assigning null disables it silently.
         if (converter == null && candidate != null)
         {
            LantavoTracer.Trace(1, LantavoTraceLevels.Options, "Could not make a converter from {0}. [converter type: {1}]",
                            candidate.GetType(), typeof(Func<TFrom, object, CultureInfo, TTo>));
         }

         return converter;
      }
   }
}
