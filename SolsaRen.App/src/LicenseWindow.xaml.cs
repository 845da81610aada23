/*
 * Lets the user enter a licence key, checks it on the server through LicenseGate and reports the
 * outcome; App reads IsLicensed after the window closes. A saved key is shown and, once loaded,
 * rechecked without activation. Checks by button or Enter request activation. Input is screened
 * locally before any server call. Only a valid licence that includes Standard saves the key and
 * closes the window.
 */
using System.Windows;
using SolsaRen.App.Services;
using SolsaRen.Licensing;

namespace SolsaRen.App;

public partial class LicenseWindow : Window
{
    private readonly LicenseGate _gate;

    public LicenseWindow(LicenseGate gate)
    {
        _gate = gate;
        InitializeComponent();
        KeyBox.Text = gate.LoadKey();
        ServerNote.Text = $"Checked at {gate.ServerAddress.Host} · Version {LicenseGate.Version}";
        // The shop link is the root of the configured server, so it follows whichever address App
        // chose.
        var shop = new Uri(gate.ServerAddress, "/");
        ShopLink.NavigateUri = shop;
        ShopLinkText.Text = shop.Host;
        Loaded += OnLoaded;
    }

    private void OnOpenShop(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true }); }
        catch (Exception error) when (error is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            Message.Text = $"Please open {e.Uri.Host} in your browser.";
        }
        // Marked handled so the request ends here whether or not the browser started.
        e.Handled = true;
    }

    public bool IsLicensed { get; private set; }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // A stored key is rechecked with aktivieren false; without one, the user starts at the
        // empty key box.
        if (_gate.LoadKey().Length > 0)
        {
            await CheckAsync(_gate.LoadKey(), aktivieren: false);
        }
        else
        {
            KeyBox.Focus();
        }
    }

    private async void OnCheck(object sender, RoutedEventArgs e)
        => await CheckAsync(KeyBox.Text, aktivieren: true);

    private async void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Enter)
            await CheckAsync(KeyBox.Text, aktivieren: true);
    }

    private async Task CheckAsync(string input, bool aktivieren)
    {
        // Zahlungsnachweis und E-Mail-Adresse abfangen, bevor der Server gefragt wird.
        var key = LicenseKey.Normalize(input);
        // The payment-reference test runs on the raw input before the empty-key test, so that case
        // gets its own message.
        if (LicenseKey.LooksLikePaymentReference(input))
        {
            Message.Text =
                "That is the number from your payment receipt, not the licence key. The key looks like " +
                "SKY-XXXX-XXXX-XXXX or ATCA-XXXXX-XXXXX-XXXXX-XXXXX. Lost it? Get it sent again at " +
                "lizenz.example/schluessel with the e-mail address you paid with.";
            KeyBox.Focus();
            return;
        }
        if (key.Length == 0)
        {
            // A zero-length normalized key means the input was not key-shaped; an '@' suggests an
            // e-mail address was pasted.
            Message.Text = input.Contains('@')
                ? "Please enter the licence key, not your e-mail address. Lost the key? Get it sent " +
                  "again at lizenz.example/schluessel."
                : "That key is incomplete. It looks like SKY-XXXX-XXXX-XXXX or " +
                  "ATCA-XXXXX-XXXXX-XXXXX-XXXXX.";
            KeyBox.Focus();
            return;
        }

        // Locked during the request so a second click or Enter cannot start an overlapping check;
        // finally unlocks them again.
        CheckButton.IsEnabled = false;
        KeyBox.IsEnabled = false;
        Message.Text = "Checking with the licence server…";
        try
        {
            var result = await _gate.CheckAsync(key, aktivieren);
            // A valid response is still refused when the licence lacks Standard: the key is not
            // saved and the window stays open.
            if (result.IsValid && !LicenseGate.Hat(Produkt.STANDARD))
            {
                Message.Text = "This licence does not include SolsaRen Standard. Write to us on Discord.";
                return;
            }
            if (result.IsValid)
            {
                // IsLicensed is set before Close because App reads it when Closed fires.
                _gate.SaveKey(key);
                IsLicensed = true;
                Close();
                return;
            }
            ShowMessage(result);
        }
        finally
        {
            CheckButton.IsEnabled = true;
            KeyBox.IsEnabled = true;
            // Focus returns to the key box after any failure, but not once the window has closed.
            if (!IsLicensed) KeyBox.Focus();
        }
    }

    private void ShowMessage(LicenseResponse result)
    {
        // Some states get a hint appended; NotActivated replaces the server's message, and
        // unlisted states show it unchanged.
        Message.Text = result.State switch
        {
            LicenseState.ServerUnreachable
                => result.Message + "\nCheck your internet connection and try again.",
            LicenseState.BoundToOtherDevice
                => result.Message + "\nNo access to the other computer? Send us your key on Discord " +
                   "(discord.gg/example) and we release it.",
            LicenseState.NotActivated
                => "This computer was released from your licence. Press \"Check and start\" to activate it again.",
            LicenseState.Unknown
                => result.Message + "\nLost your key? lizenz.example/schluessel sends it again. Not bought yet? See the link below.",
            _ => result.Message
        };
    }

    private void OnCancel(object sender, RoutedEventArgs e) => Close();
}
