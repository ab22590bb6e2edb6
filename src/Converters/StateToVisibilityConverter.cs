using System.Globalization;
using System.Windows;
using System.Windows.Data;
using OkraDfu.Common;

namespace OkraDfu.Converters;

/// <summary>
/// Shows an element when the current <see cref="UiState"/> is one of the states
/// listed in <c>ConverterParameter</c> (comma-separated, case-insensitive),
/// otherwise collapses it.
/// </summary>
public sealed class StateToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null or non-UiState value, or a missing parameter, collapses the element.
        if (value is not UiState state || parameter is not string spec)
            return Visibility.Collapsed;

        // Empty tokens from a doubled or trailing comma are dropped, and a token that names no
        // UiState is simply ignored rather than raising.
        foreach (var token in spec.Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            if (Enum.TryParse<UiState>(token.Trim(), ignoreCase: true, out var s) && s == state)
                return Visibility.Visible;
        }
        return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
