using SolsaRen.Licensing;

namespace SolsaRen.App.Services;

/// <summary>
/// Der Aufrufer des <see cref="LicenseClient"/> im Programm: speichert Schlüssel und Berechtigungs-Token im
/// Datenordner, vertraut einem Token erst nach Signatur- und Rechnerprüfung und hält den Stand für alle Instanzen.
/// </summary>
public sealed class LicenseGate(Uri serverAddress, TimeSpan? timeout = null)
{
    private static readonly string Ordner = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolsaRen");

    private static string SchluesselPfad => Path.Combine(Ordner, "lizenz.key");

    /// <summary>Wo der geprüfte Berechtigungs-Token liegt.</summary>
    public static string TokenPfad => Path.Combine(Ordner, "berechtigung.token");

    /// <summary>Die Fassung dieses Programms.</summary>
    public static string Version { get; } = typeof(LicenseGate).Assembly.GetName().Version?.ToString(3) ?? "1.0.0";

    /// <summary>Die neuere Fassung, die der Server nannte; leer ohne Update.</summary>
    public static string NeuereFassung { get; private set; } = string.Empty;

    /// <summary>Die geprüfte Berechtigung dieses Rechners, sonst null.</summary>
    public static BerechtigungsDaten? Aktuell { get; private set; }

    /// <summary>Der Server war nicht erreichbar, es gilt der gespeicherte Token.</summary>
    public static bool IstOffline { get; private set; }

    public static event EventHandler? Geaendert;

    public Uri ServerAddress { get; } = serverAddress;

    /// <summary>Eine geprüfte Berechtigung für diesen Rechner, die das Produkt jetzt enthält.</summary>
    public static bool Hat(Produkt produkt) =>
        Aktuell is { } daten && Lizenzpruefung.GiltHier(daten) && daten.Has(produkt, DateTime.UtcNow);

    public string LoadKey()
    {
        try
        {
            return File.Exists(SchluesselPfad) ? File.ReadAllText(SchluesselPfad).Trim() : string.Empty;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return string.Empty;
        }
    }

    public void SaveKey(string key)
    {
        Directory.CreateDirectory(Ordner);
        File.WriteAllText(SchluesselPfad, key);
    }

    public async Task<LicenseResponse> CheckAsync(string key, bool aktivieren, CancellationToken cancellationToken = default)
    {
        using var client = new LicenseClient(ServerAddress, timeout);
        var antwort = await client.PruefeV2Async(key, Version, aktivieren, cancellationToken);
        LicenseResponse ergebnis;
        if (antwort.State == LicenseState.ServerUnreachable)
        {
            // Offline a stored token counts only while it still holds for this machine.
            Aktuell = Gespeichert();
            IstOffline = Aktuell is not null;
            ergebnis = Aktuell is null
                ? new LicenseResponse(antwort.State, antwort.Message)
                : new LicenseResponse(LicenseState.Valid, antwort.Message, Aktuell.ValidUntil);
        }
        else
        {
            IstOffline = false;
            var daten = BerechtigungsToken.Lesen(antwort.Token);
            if (antwort.State == LicenseState.Valid && daten is not null && Lizenzpruefung.GiltHier(daten))
            {
                Directory.CreateDirectory(Ordner);
                File.WriteAllText(TokenPfad, antwort.Token);
                Aktuell = daten;
            }
            else if (antwort.State != LicenseState.Valid)
            {
                // A definite refusal ends the stored entitlement.
                if (File.Exists(TokenPfad))
                    File.Delete(TokenPfad);
                Aktuell = null;
            }
            else
            {
                Aktuell = Gespeichert();
            }
            ergebnis = new LicenseResponse(antwort.State, antwort.Message, antwort.ExpiresAt, antwort.NewerVersion);
        }
        NeuereFassung = antwort.NewerVersion?.Trim() ?? string.Empty;
        Geaendert?.Invoke(null, EventArgs.Empty);
        return ergebnis;
    }

    /// <summary>Prüft den gespeicherten Schlüssel erneut, ohne zu aktivieren.</summary>
    public Task<LicenseResponse> AktualisierenAsync(CancellationToken cancellationToken) =>
        CheckAsync(LoadKey(), false, cancellationToken);

    public async Task<EinloeseAntwort> LoeseEinAsync(string code, CancellationToken cancellationToken)
    {
        using var client = new LicenseClient(ServerAddress, timeout);
        var antwort = await client.LoeseEinAsync(LoadKey(), code, cancellationToken);
        if (antwort.IsOk)
            await AktualisierenAsync(cancellationToken);
        return antwort;
    }

    public async Task<FreigabeAntwort> GibFreiAsync(string deviceId, CancellationToken cancellationToken)
    {
        using var client = new LicenseClient(ServerAddress, timeout);
        var antwort = await client.GibFreiAsync(LoadKey(), deviceId, cancellationToken);
        if (antwort.Ok)
            await AktualisierenAsync(cancellationToken);
        return antwort;
    }

    private static BerechtigungsDaten? Gespeichert()
    {
        try
        {
            return File.Exists(TokenPfad) && BerechtigungsToken.Lesen(File.ReadAllText(TokenPfad)) is { } daten
                && Lizenzpruefung.GiltHier(daten) ? daten : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
