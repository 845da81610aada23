/*
 * Shows a borderless, always-on-top call notice near the top of the primary screen's work area and
 * closes it after a given time. The constructor builds a text panel inside a pulsing border and
 * then hooks three moments. When the native handle exists, it adds extended styles so clicks pass
 * through and the window never activates. Once laid out, it centres itself. Each timer tick closes
 * it. Zeige must be called to start the timer and show the window, and closing by any route stops
 * the timer.
 */
using System.Windows;
using System.Windows.Media;

namespace SolsaRen.App;

/// <summary>
/// Hinweis auf einen Anruf. Unaufdringlich und passiv: Das Fenster stiehlt nie den
/// Fokus und reagiert nicht auf Zeigergesten.
/// </summary>
public sealed class AnrufHinweis : Window
{
    /// <summary>
    /// Win32 index and extended-style bits used by the SourceInitialized handler; the three bits
    /// are OR-ed onto the styles the window already has, not written over them.
    /// </summary>
    private const int GwlExStyle = -20;
    private const int WsExTransparent = 0x20;
    private const int WsExToolWindow = 0x80;
    private const int WsExNoActivate = 0x08000000;

    /// <summary>
    /// Lifetime timer: its first Tick closes the window, and the Closed handler stops it so it
    /// cannot fire again.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _ende = new();

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
    private static extern int GetWindowLong(nint fenster, int index);

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
    private static extern int SetWindowLong(nint fenster, int index, int wert);

    public AnrufHinweis(string titel, string text)
    {
        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        Topmost = true;
        ShowInTaskbar = false;
        ShowActivated = false;   // den Fokus im aktiven Fenster lassen
        Focusable = false;
        ResizeMode = ResizeMode.NoResize;
        SizeToContent = SizeToContent.WidthAndHeight;
        WindowStartupLocation = WindowStartupLocation.Manual;

        var akzent = Color.FromRgb(245, 181, 68);
        var panel = new System.Windows.Controls.StackPanel { MaxWidth = 900 };
        panel.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = titel,
            FontSize = 26,
            FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush(akzent),
            FontFamily = new FontFamily("Segoe UI Variable Display, Segoe UI"),
        });
        // The second line is added only for non-blank text, so a title-only notice has no empty
        // gap under the title.
        if (!string.IsNullOrWhiteSpace(text))
        {
            panel.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = text,
                FontSize = 22,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 6, 0, 0),
                TextWrapping = TextWrapping.Wrap,
                Foreground = new SolidColorBrush(Color.FromRgb(232, 238, 245)),
                FontFamily = new FontFamily("Segoe UI Variable Display, Segoe UI"),
            });
        }

        var rahmen = new System.Windows.Controls.Border
        {
            Background = new SolidColorBrush(Color.FromArgb(0xEE, 20, 18, 12)),
            BorderBrush = new SolidColorBrush(akzent),
            BorderThickness = new Thickness(3),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(26, 16, 26, 18),
            Margin = new Thickness(20),
            Child = panel,
            Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                BlurRadius = 30, ShadowDepth = 0, Opacity = 0.6,
            },
        };
        // Atmender Rand lenkt den Blick auf den Hinweis.
        {
            // Fades the border between the accent colour and the same colour at alpha 0x55; with
            // AutoReverse each half takes 600 ms, so one full pulse lasts 1.2 s and repeats
            // indefinitely.
            var puls = new System.Windows.Media.Animation.ColorAnimation(
                akzent, Color.FromArgb(0x55, akzent.R, akzent.G, akzent.B), TimeSpan.FromMilliseconds(600));
            puls.AutoReverse = true;
            puls.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
            rahmen.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, puls);
        }
        Content = rahmen;

        SourceInitialized += (_, _) =>
        {
            // The window handle exists only from SourceInitialized on, so the style change cannot
            // be made earlier in the constructor.
            var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            var stil = GetWindowLong(hwnd, GwlExStyle);
            SetWindowLong(hwnd, GwlExStyle, stil | WsExTransparent | WsExToolWindow | WsExNoActivate);
        };

        // Waagrecht mittig, knapp unter dem oberen Rand des Hauptschirms.
        Loaded += (_, _) =>
        {
            var flaeche = SystemParameters.WorkArea;
            // ActualWidth is known only after layout, hence Loaded; e.g. a 1920-wide work area and
            // a 600-wide window give Left = (1920 - 600) / 2 = 660.
            Left = flaeche.Left + (flaeche.Width - ActualWidth) / 2;
            Top = flaeche.Top + 40;
        };

        _ende.Tick += (_, _) => Close();
        Closed += (_, _) => _ende.Stop();
    }

    public void Zeige(TimeSpan dauer)
    {
        // The duration is set before Start so the countdown for this showing uses it.
        _ende.Interval = dauer;
        _ende.Start();
        Show();
    }
}
