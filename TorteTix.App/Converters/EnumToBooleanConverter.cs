/*
 * Binds RadioButton IsChecked to an enum by comparing string forms; the converter parameter names
 * the member each button represents.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TorteTix.App.Converters;

/// <summary>
/// RadioButton-IsChecked an Enum-Werte binden; der Parameter nennt den Wert.
/// </summary>
public sealed class EnumToBooleanConverter : IValueConverter
{
    /// <summary>
    /// Compares the string forms, so value Darstellung.Hell with parameter "Hell" gives true, and a
    /// null value with a null parameter also gives true.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value?.ToString() == parameter?.ToString();

    /// <summary>
    /// Only a checked button writes back; unchecked buttons return UnsetValue, so the binding
    /// leaves the source unchanged; Enum.Parse throws for names outside the enum.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true && parameter is string name ? Enum.Parse(targetType, name) : DependencyProperty.UnsetValue;
}
