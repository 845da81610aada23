/*
 * Lets XAML mark a FrameworkElement so that each time it becomes visible it fades in and slides up
 * into place. Setting the attached property subscribes the element to IsVisibleChanged. The
 * handler then replaces the element's RenderTransform and starts opacity and offset animations
 * that share one duration and easing curve.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SolsaRen.App;

/// <summary>
/// Anhefteigenschaft, die beim Einblenden eine kurze Deckkraft- und
/// Verschiebungsanimation abspielt. Ein Element wird per
/// <c>Bewegung.Einblenden="True"</c> markiert; sobald es sichtbar
/// wird, startet die Animation.
/// </summary>
public static class Bewegung
{
    public static readonly DependencyProperty EinblendenProperty =
        DependencyProperty.RegisterAttached(
            "Einblenden", typeof(bool), typeof(Bewegung),
            new PropertyMetadata(false, OnEinblendenChanged));

    public static bool GetEinblenden(DependencyObject element) => (bool)element.GetValue(EinblendenProperty);
    public static void SetEinblenden(DependencyObject element, bool value) => element.SetValue(EinblendenProperty, value);

    private static readonly Duration Dauer = new(TimeSpan.FromMilliseconds(180));
    private static readonly IEasingFunction Kurve = new CubicEase { EasingMode = EasingMode.EaseOut };

    private static void OnEinblendenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement fe) return;
        // Always unsubscribes first, so setting True repeatedly never adds a second handler and
        // setting False leaves none.
        fe.IsVisibleChanged -= OnIsVisibleChanged;
        if ((bool)e.NewValue)
            fe.IsVisibleChanged += OnIsVisibleChanged;
    }

    private static void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Becoming hidden is ignored; only the change to visible animates.
        if (sender is not FrameworkElement fe || e.NewValue is not bool v || !v) return;

        // A fresh transform each time overwrites any RenderTransform set elsewhere; over 180 ms
        // with ease-out, opacity goes from 0 to 1 and Y from 8 px to 0.
        var transform = new TranslateTransform(0, 8);
        fe.RenderTransform = transform;

        fe.BeginAnimation(FrameworkElement.OpacityProperty,
            new DoubleAnimation(0.0, 1.0, Dauer) { EasingFunction = Kurve });
        transform.BeginAnimation(TranslateTransform.YProperty,
            new DoubleAnimation(8, 0, Dauer) { EasingFunction = Kurve });
    }
}
