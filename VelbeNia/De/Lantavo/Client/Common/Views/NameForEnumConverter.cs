using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Converts an enum value to its localized name. With a parameter, gives instead the value of the
    /// attribute member of that name on the enum value (e.g. MinValue/MaxValue of its range), or
    /// nothing if the value has no such member.
    /// </summary>
    public class NameForEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Enum enumValue))
                return DependencyProperty.UnsetValue;

            var memberName = parameter as string;
            if (string.IsNullOrEmpty(memberName))
                return PurposeForEnumBinding.LocalizedStringForEnum(enumValue, LantavoLocalizationPurpose.Name, LantavoLocalizationContext.General);

            var field = enumValue.GetType().GetField(enumValue.ToString(), BindingFlags.Public | BindingFlags.Static);
            var member = field?.GetCustomAttributes(false)
                               .Select(a => a.GetType().GetProperty(memberName) is PropertyInfo p ? p.GetValue(a) : null)
                               .FirstOrDefault(v => v != null);
            return member != null && targetType != null && targetType != typeof(object)
                ? System.Convert.ChangeType(member, Nullable.GetUnderlyingType(targetType) ?? targetType, culture)
                : member ?? DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
