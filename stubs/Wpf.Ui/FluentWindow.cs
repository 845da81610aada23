// Stand-in for the WPF-UI library (Wpf.Ui), which is not served: a plain Window with the backdrop
// property SolsaRen sets. No backdrop is drawn.
using System.Windows;

namespace Wpf.Ui.Controls;

/// <summary>The window backdrops SolsaRen asks for.</summary>
public enum WindowBackdropType
{
    None,
    Mica,
}

/// <summary>A window with a backdrop type; the stand-in draws none.</summary>
public class FluentWindow : Window
{
    public static readonly DependencyProperty WindowBackdropTypeProperty = DependencyProperty.Register(
        nameof(WindowBackdropType), typeof(WindowBackdropType), typeof(FluentWindow), new PropertyMetadata(WindowBackdropType.None));

    public WindowBackdropType WindowBackdropType
    {
        get => (WindowBackdropType)GetValue(WindowBackdropTypeProperty);
        set => SetValue(WindowBackdropTypeProperty, value);
    }
}

/// <summary>Which backdrops can be drawn: none, by the stand-in.</summary>
public static class WindowBackdrop
{
    public static bool IsSupported(WindowBackdropType backdropType) => false;
}
