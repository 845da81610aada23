using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using SolsaRen.App.Services;
using SolsaRen.App.ViewModels;
using Wpf.Ui.Controls;

namespace SolsaRen.App;

public partial class MainWindow
{
    /// <summary>
    /// Fixed outer size of the compact view; the full view keeps its own remembered size in
    /// _grosseGroesse.
    /// </summary>
    private const double KompaktBreite = 520;
    private const double KompaktHoehe = 380;
    private const double GrossMindestBreite = 760;
    private const double GrossMindestHoehe = 520;

    private readonly MainViewModel _viewModel;
    /// <summary>
    /// Last size of the full view, so switching back from compact restores it and closing saves it
    /// instead of the compact size.
    /// </summary>
    private Size _grosseGroesse;

    public MainWindow()
    {
        _viewModel = new MainViewModel();
        // The view model exists before InitializeComponent, so bindings in the XAML find it as
        // soon as DataContext is set.
        InitializeComponent();
        DataContext = _viewModel;

        if (WindowBackdrop.IsSupported(WindowBackdropType.Mica))
        {
            // Mica only shows through a transparent background; without Mica the backdrop is
            // switched off and the normal background stays.
            Background = System.Windows.Media.Brushes.Transparent;
        }
        else
        {
            WindowBackdropType = WindowBackdropType.None;
        }

        // Die Lage gilt für beide Ansichten. Die kleine Ansicht ist nur eine
        // Darstellung und schreibt ihre Größe nicht dorthin.
        _grosseGroesse = Fensterlage.Laden(this, _viewModel);

        // The minimums must match the view restored from the saved state, or a compact start would
        // be forced up to the full minimum.
        MinWidth = _viewModel.IsCompact ? 360 : GrossMindestBreite;
        MinHeight = _viewModel.IsCompact ? 260 : GrossMindestHoehe;
        PassInDenBildschirm();

        _viewModel.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(MainViewModel.IsCompact))
            {
                WechsleAnsicht(_viewModel.IsCompact);
            }
        };
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Saved while closing, when Width and Height are still valid; the full size is passed
        // separately because the window may be compact now.
        Fensterlage.Speichern(this, _viewModel, _grosseGroesse);
        base.OnClosing(e);
    }

    protected override void OnClosed(EventArgs e)
    {
        // Shutdown runs after closing has completed, so it happens only when closing was not
        // cancelled.
        _viewModel.Shutdown();
        base.OnClosed(e);
    }

    /// <summary>
    ///   Wechselt zwischen der kleinen und der großen Ansicht, sobald sich IsCompact ändert.
    /// </summary>
    private void WechsleAnsicht(bool kompakt)
    {
        // Maximiert hat das Fenster die volle Arbeitsfläche und bleibt dort. Erst zurück in
        // die Normalgröße.
        if (WindowState == WindowState.Maximized)
        {
            WindowState = WindowState.Normal;
        }

        if (kompakt)
        {
            // Erst die merken, dann klein machen — in der anderen Reihenfolge wären groß und
            // klein dasselbe Maß.
            _grosseGroesse = new Size(Width, Height);
            // The minimums are lowered before Width and Height shrink, otherwise the old minimums
            // would hold the window at full size.
            MinWidth = 360;
            MinHeight = 260;
            Width = KompaktBreite;
            Height = KompaktHoehe;
        }
        else
        {
            MinWidth = GrossMindestBreite;
            MinHeight = GrossMindestHoehe;
            // The remembered size is raised to the full minimums, for example a stored 600 wide
            // comes back as 760.
            Width = Math.Max(_grosseGroesse.Width, GrossMindestBreite);
            Height = Math.Max(_grosseGroesse.Height, GrossMindestHoehe);
        }

        PassInDenBildschirm();
    }

    /// <summary>
    ///   Begrenzt die Größe auf die Arbeitsfläche und schiebt das Fenster ganz in sie hinein.
    /// </summary>
    private void PassInDenBildschirm()
    {
        Rect arbeit = SystemParameters.WorkArea;
        Width = Math.Min(Width, arbeit.Width);
        Height = Math.Min(Height, arbeit.Height);

        // Left and Top are NaN until placed (for example by WindowStartupLocation), so there is
        // nothing to move yet.
        if (double.IsNaN(Left) || double.IsNaN(Top))
        {
            return;
        }

        // The upper bound is never below the lower one, so Clamp cannot throw when the window is
        // as wide as the work area.
        Left = Math.Clamp(Left, arbeit.Left, Math.Max(arbeit.Left, arbeit.Right - Width));
        Top = Math.Clamp(Top, arbeit.Top, Math.Max(arbeit.Top, arbeit.Bottom - Height));
    }

    /// <summary>Der Link im Hinweis öffnet die Download-Seite im Browser.</summary>
    private void OnOpenDownload(object sender, RoutedEventArgs e)
    {
        var url = new Uri(App.LicenceServer, "/download");
        try
        {
            // UseShellExecute lets the shell open the address with the default browser instead of
            // starting it as a program.
            Process.Start(new ProcessStartInfo(url.AbsoluteUri) { UseShellExecute = true });
        }
        catch (Exception exc) when (exc is Win32Exception or InvalidOperationException)
        {
            // Sehr selten: kein Browser zugeordnet — die Adresse zum Abschreiben geben
            System.Windows.MessageBox.Show(this, $"Please open {url} in your browser.",
                "SolsaRen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }
    }
}
