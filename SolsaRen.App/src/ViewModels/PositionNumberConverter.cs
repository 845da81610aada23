using System.Globalization;
using System.Windows.Data;

namespace SolsaRen.App.ViewModels;

// Zahl in der Flugstreifenliste: Position von null gezählt, angezeigt ab „01“, feste zwei Stellen.
public sealed class PositionNumberConverter : IValueConverter
{
    /// <summary>
    /// A zero-based position 0 shows as "01" and 9 as "10"; any non-int value yields an empty
    /// string.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is int position ? (position + 1).ToString("00", CultureInfo.InvariantCulture) : string.Empty;

    /// <summary>
    /// The list number is display-only, so converting back is never supported.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
