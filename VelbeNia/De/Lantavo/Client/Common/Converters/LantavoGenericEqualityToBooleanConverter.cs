using System.Windows.Data;

namespace De.Lantavo.Client.Common.Converters;

/// <summary>
/// Converts any value into a <c>boolean</c> depending on the value being equal to a given one by using <see cref="LantavoGenericEqualityConverter{TSource,TTarget}"/>
/// </summary>
/// <typeparam name="TSource">The type of the source.</typeparam>
public class LantavoGenericEqualityToBooleanConverter<TSource> : LantavoGenericEqualityConverter<TSource, bool>, IValueConverter
{
    /// <summary>
    /// Setting both values builds the converters. Without this the fore converter would stay null
    /// and Convert would return Binding.DoNothing.
    /// </summary>
    public LantavoGenericEqualityToBooleanConverter()
    {
        TrueValue  = true;
        FalseValue = false;
    }
}

/// <summary>
/// Converts any value into a <c>boolean</c> depending on the value being equal to a given one by using <see cref="LantavoGenericEqualityToBooleanConverter{TSource}"/> 
/// </summary>
public class LantavoGenericEqualityToBooleanConverter : LantavoGenericEqualityToBooleanConverter<object>, IValueConverter
{
}
