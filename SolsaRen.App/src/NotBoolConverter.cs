using System.Globalization;
using System.Windows.Data;

namespace SolsaRen.App;

/// <summary>
///   Kehrt einen booleschen Wert um; alles andere ergibt false.
/// </summary>
public sealed class NotBoolConverter : IValueConverter
{
    /// <summary>
    /// Only a boxed false gives true; true, null and any non-bool give false.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is false;

    /// <summary>
    /// Same rule back, since the inversion is its own inverse.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is false;
}
