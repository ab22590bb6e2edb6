/*
 * Negates a bool value in both binding directions. Any input that is not a bool, including null,
 * becomes false instead of throwing.
 */
using System.Globalization;
using System.Windows.Data;

namespace OkraDfu.Converters;

/// <summary>Maps true to false and vice versa.</summary>
public sealed class InverseBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is bool b ? !b : false;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => value is bool b ? !b : false;
}
