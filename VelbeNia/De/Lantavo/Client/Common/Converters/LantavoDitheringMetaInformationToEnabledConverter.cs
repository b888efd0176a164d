/*
 * Decides whether a dithering parameter editor is enabled from the EditorLevel of its
 * LantavoDitherParameterMetaInfo. Only VisibleRequiring and Editable enable it;
 * VisibleWithAutoValue gives false here, while the visibility converters show it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Converters;

public class LantavoDitheringMetaInformationToEnabledConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is LantavoDitherParameterMetaInfo metaInfo)
        {
            switch (metaInfo.EditorLevel)
            {
                case LantavoPrintModeEditingLevel.NotEditable:
                case LantavoPrintModeEditingLevel.EditableWithAutoValue:
                case LantavoPrintModeEditingLevel.VisibleWithAutoValue:
                {
                    return false;
                }

                case LantavoPrintModeEditingLevel.VisibleRequiring:
                case LantavoPrintModeEditingLevel.Editable:
                {
                    return true;
                }

                // An EditorLevel outside the listed members, such as an integer cast to the enum,
                // is traced and returns UnsetValue, so the binding falls back to its
                // FallbackValue.
                default:
                {
                    LantavoTracer.TraceError("Undefinied EditorLevel {0}", metaInfo.EditorLevel);
                    return DependencyProperty.UnsetValue;
                }
            }
        }

        return DependencyProperty.UnsetValue;
    }

    /// <summary>
    /// Returns UnsetValue, so nothing is written back to the source.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return DependencyProperty.UnsetValue;
    }
}
