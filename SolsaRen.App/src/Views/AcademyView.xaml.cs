using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SolsaRen.App.ViewModels;

namespace SolsaRen.App.Views;

public partial class AcademyView : UserControl
{
    private Window _fenster;

    public AcademyView()
    {
        InitializeComponent();

        // Die Sprechtaste hört am Fenster mit, damit sie auch ohne Fokus auf der Ansicht greift.
        Loaded += (_, _) =>
        {
            // Resolved on Loaded, because the view has no window before it is in the visual tree.
            _fenster = Window.GetWindow(this);
            if (_fenster != null)
            {
                _fenster.PreviewKeyDown += OnTasteRunter;
                _fenster.PreviewKeyUp += OnTasteHoch;
            }
        };
        Unloaded += (_, _) =>
        {
            if (_fenster != null)
            {
                // Unhooked on Unloaded, so a reloaded view does not register twice and a removed
                // one stops taking keys.
                _fenster.PreviewKeyDown -= OnTasteRunter;
                _fenster.PreviewKeyUp -= OnTasteHoch;
            }
        };
    }

    private AcademyViewModel Academy => (DataContext as MainViewModel)?.Academy;

    private void OnTasteRunter(object sender, KeyEventArgs e)
    {
        // The handler is window-wide, so a hidden Academy view must ignore keys meant for other
        // views.
        if (!IsVisible || Academy is not { } academy)
        {
            return;
        }

        // In Textfeldern wird getippt, außer die Sprechtaste wird gerade neu gelernt.
        if (!academy.Sprechtaste.LerntGerade && Keyboard.FocusedElement is TextBoxBase)
        {
            return;
        }

        // Mit Alt kommt die Taste als Key.System; die eigentliche steht in SystemKey.
        if (academy.Sprechtaste.TasteRunter(e.Key == Key.System ? e.SystemKey : e.Key))
        {
            // Handled stops the key from reaching the focused control, for example a button
            // reacting to Space.
            e.Handled = true;
        }
    }

    private void OnTasteHoch(object sender, KeyEventArgs e)
    {
        if (IsVisible && Academy is { } academy)
        {
            // Key up skips the text-box check, so a release that began as push-to-talk still ends
            // it after focus moves.
            if (academy.Sprechtaste.TasteHoch(e.Key == Key.System ? e.SystemKey : e.Key))
            {
                e.Handled = true;
            }
        }
    }
}
