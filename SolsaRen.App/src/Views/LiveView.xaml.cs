using System.Windows;
using System.Windows.Controls;
using SolsaRen.App.ViewModels;

namespace SolsaRen.App.Views;

public partial class LiveView : UserControl
{
    /// <summary>Anteil der freien Höhe, den die Readback-Zeile höchstens einnimmt.</summary>
    private const double ReadbackAnteil = 0.6;

    public LiveView()
    {
        InitializeComponent();
        DataContextChanged += (_, _) =>
        {
            if (DataContext is MainViewModel vm)
            {
                // Switching views changes the layout without a size change of this control, so the
                // limit is recomputed here as well.
                vm.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(MainViewModel.IsCompact))
                    {
                        BegrenzeReadback();
                    }
                };
            }
        };
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        BegrenzeReadback();
    }

    /// <summary>
    ///   In der großen Ansicht bleibt die Readback-Zeile unter einem Anteil der freien Höhe,
    ///   in der kleinen ist sie unbegrenzt.
    /// </summary>
    private void BegrenzeReadback()
    {
        bool kompakt = (DataContext as MainViewModel)?.IsCompact ?? false;
        // The 48 is extra vertical space kept outside the readback row besides the status bar and
        // the hints.
        double frei = ActualHeight - Statusleiste.ActualHeight - Hinweise.ActualHeight - 48;
        // The limit never drops below 180, so for example 200 free gives 180, not 120.
        ReadbackZeile.MaxHeight = kompakt ? double.PositiveInfinity : Math.Max(180, frei * ReadbackAnteil);
    }
}
