/*
 * Maps the EditorLevel of a LantavoDitherParameterMetaInfo to Visibility: Collapsed for
 * NotEditable and EditableWithAutoValue, and Visible for the other three listed levels.
 * EditableWithAutoValue is hidden while VisibleWithAutoValue is shown.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Converters;

public class LantavoDitheringMetaInformationToVisibilityConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is LantavoDitherParameterMetaInfo metaInfo)
        {
            switch (metaInfo.EditorLevel)
            {
                // Collapsed rather than Hidden, so a hidden editor takes no layout space.
                case LantavoPrintModeEditingLevel.NotEditable:
                case LantavoPrintModeEditingLevel.EditableWithAutoValue:
                {
                    return Visibility.Collapsed;
                }

                case LantavoPrintModeEditingLevel.VisibleWithAutoValue:
                case LantavoPrintModeEditingLevel.VisibleRequiring:
                case LantavoPrintModeEditingLevel.Editable:
                {
                    return Visibility.Visible;
                }

                default:
                {
                    LantavoTracer.TraceError("Undefinied EditorLevel {0}", metaInfo.EditorLevel);
                    return DependencyProperty.UnsetValue;
                }
            }
        }

        // Input that is not meta info, including null, returns UnsetValue.
        return DependencyProperty.UnsetValue;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return DependencyProperty.UnsetValue;
    }
}
