/*
 * Startup: installs logging for unhandled exceptions, runs data migration and update cleanup,
 * picks the licence server address, then shows the licence window and waits for it to close. The
 * main window is created only if that window reports a valid licence; otherwise the application
 * shuts down. The server address comes from an optional JSON file next to the executable and is
 * used only if it passes the host check, else the built-in default applies.
 */
using System.Windows;

namespace SolsaRen.App;

public partial class App : Application
{
    private const string DefaultLicenseServer = "https://lizenz.example";

    /// <summary>
    /// Holds the default until OnStartup replaces it with the result of ReadServerAddress.
    /// </summary>
    public static System.Uri LicenceServer { get; private set; } = new(DefaultLicenseServer);

    // Der Lizenzserver kommt aus einer Datei im Installationsordner, nicht aus dem
    // Programm.
    private static Uri ReadServerAddress()
    {
        // ProcessPath can be null, which yields an empty folder, and then the app's base directory
        // is used instead.
        var ordner = System.IO.Path.GetDirectoryName(Environment.ProcessPath);
        var datei = System.IO.Path.Combine(
            string.IsNullOrEmpty(ordner) ? AppContext.BaseDirectory : ordner, "lizenzserver.json");
        try
        {
            if (!System.IO.File.Exists(datei)) return new Uri(DefaultLicenseServer);

            using var dokument = System.Text.Json.JsonDocument.Parse(System.IO.File.ReadAllText(datei));
            // Any miss in this chain (no "server" property, not an absolute URI, host not allowed)
            // falls through to the default below, as do read and JSON parse errors.
            if (dokument.RootElement.TryGetProperty("server", out var eintrag)
                && Uri.TryCreate(eintrag.GetString(), UriKind.Absolute, out var adresse)
                && IstErlaubterServer(adresse))
                return adresse;
        }
        catch (Exception e) when (e is System.IO.IOException or System.Text.Json.JsonException) { }
        return new Uri(DefaultLicenseServer);
    }

    // Was über die geöffnete Datei ankommt, gilt erst wenn es eine gültige, offizielle
    // Adresse ist.
    private static bool IstErlaubterServer(Uri adresse)
    {
        // IdnHost gives the ASCII form and TrimEnd drops a trailing root dot, so a name ending in
        // a dot still matches; HTTPS on a non-default port such as 8443 is rejected.
        var host = adresse.IdnHost.TrimEnd('.');
        return adresse.Scheme == Uri.UriSchemeHttps
            && adresse.IsDefaultPort           // kein eingeschmuggelter Port
            && (host.Equals("lizenz.example", StringComparison.OrdinalIgnoreCase)
                || host.EndsWith(".lizenz.example", StringComparison.OrdinalIgnoreCase));
    }

    private async void OnStartup(object sender, StartupEventArgs e)
    {
        // Unbehandelte Ausnahmen protokollieren, statt den Prozess zu beenden.
        DispatcherUnhandledException += (_, args) =>
        {
            Services.Absturzschutz.Protokolliere("Oberfläche", args.Exception);
            args.Handled = true;
        };
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            if (args.ExceptionObject is Exception ausnahme)
                Services.Absturzschutz.Protokolliere("Hintergrund", ausnahme);
        };
        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            Services.Absturzschutz.Protokolliere("Aufgabe", args.Exception);
            args.SetObserved();
        };

        Services.Datenumzug.Ausfuehren();
        Services.Aktualisierer.Aufraeumen();
        LicenceServer = ReadServerAddress();

        var gate = new SolsaRen.App.Services.LicenseGate(LicenceServer);
        var window = new LicenseWindow(gate);
        // The licence window is shown modelessly, so its Closed event completes this task to
        // resume OnStartup; TrySetResult tolerates a repeated call.
        var closed = new System.Threading.Tasks.TaskCompletionSource();
        window.Closed += (_, _) => closed.TrySetResult();
        window.Show();
        await closed.Task;

        if (!window.IsLicensed)
        {
            Shutdown();
            return;
        }

        // From here on, closing the main window ends the application.
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        MainWindow = new MainWindow();
        MainWindow.Show();
    }
}
