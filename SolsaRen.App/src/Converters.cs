/*
 * Two one-way binding converters that map a value to Visibility; both return Binding.DoNothing
 * from ConvertBack, so nothing flows back to the source.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using SolsaRen.App.ViewModels;

namespace SolsaRen.App;

public sealed class SeiteSichtbarConverter : IValueConverter
{
    /// <summary>
    /// Visible only when the bound Seite equals the member named by the string parameter; a
    /// non-Seite value, a missing parameter or a name that fails to parse yields Collapsed.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is Seite s && parameter is string p && Enum.TryParse<Seite>(p, out var ziel) && s == ziel
            ? Visibility.Visible : Visibility.Collapsed;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;
}

public sealed class LeerVersteckenConverter : IValueConverter
{
    /// <summary>
    /// Null, whitespace-only and non-string values all count as empty and collapse.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => string.IsNullOrWhiteSpace(value as string) ? Visibility.Collapsed : Visibility.Visible;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
}
