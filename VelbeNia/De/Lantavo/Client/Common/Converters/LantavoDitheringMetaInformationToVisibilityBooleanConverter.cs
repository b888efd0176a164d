/*
 * Gives true when a dithering parameter's EditorLevel is VisibleWithAutoValue, VisibleRequiring or
 * Editable, and false for NotEditable or EditableWithAutoValue, for bindings that take a bool
 * rather than a Visibility. Unlike the enabled converter, auto-valued visible parameters count as
 * true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Converters;

/// <summary>
/// Boolean form of the visibility rule. It matches
/// LantavoDitheringMetaInformationToVisibilityConverter case for case, and the two should be
/// changed together.
/// </summary>
public class LantavoDitheringMetaInformationToVisibilityBooleanConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is LantavoDitherParameterMetaInfo metaInfo)
        {
            switch (metaInfo.EditorLevel)
            {
                case LantavoPrintModeEditingLevel.NotEditable:
                case LantavoPrintModeEditingLevel.EditableWithAutoValue:
                {
                    return false;
                }

                case LantavoPrintModeEditingLevel.VisibleWithAutoValue:
                case LantavoPrintModeEditingLevel.VisibleRequiring:
                case LantavoPrintModeEditingLevel.Editable:
                {
                    return true;
                }

                // An undefined EditorLevel is traced and yields UnsetValue, the same result as a
                // value that is not LantavoDitherParameterMetaInfo, so the binding uses its
                // fallback.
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
    /// The mapping is one-way: ConvertBack returns UnsetValue and writes nothing back.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return DependencyProperty.UnsetValue;
    }
}
