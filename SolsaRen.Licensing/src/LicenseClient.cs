using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SolsaRen.Licensing;

/// <summary>
/// HTTP-Client gegen den SolsaRen-Lizenzserver. Hält nur einen HttpClient.
/// Netzwerk- und Protokollfehler werden in <see cref="LicenseState.ServerUnreachable"/>
/// übersetzt; der Aufrufer (<c>LicenseGate</c> im Programm) entscheidet über Cache & Kulanz.
/// </summary>
public sealed class LicenseClient : IDisposable
{
    /// <summary>
    /// Upper bound on attempts per call; nothing in this class reads it, so each request is sent
    /// exactly once.
    /// </summary>
    private const int MaxVersuche = 2;

    /// <summary>
    /// Web defaults give camelCase, case-insensitive property names; the string enum converter
    /// makes states like LicenseState travel as names instead of numbers, so both sides must agree
    /// on enum member names.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() }
    };

    private readonly HttpClient _http;
    private readonly Uri _serverAddress;

    public LicenseClient(Uri serverAddress, TimeSpan? timeout = null)
    {
        _serverAddress = serverAddress;
        // BaseAddress lets every call pass a relative endpoint path. Timeout defaults to 5
        // seconds; when it expires HttpClient throws TaskCanceledException, which the callers turn
        // into an answer.
        _http = new HttpClient
        {
            BaseAddress = serverAddress,
            Timeout = timeout ?? TimeSpan.FromSeconds(5)
        };
    }

    /// <summary>Wohin der Client spricht – für "Verbindung wird geprüft (...)"-Anzeigen.</summary>
    public Uri ServerAddress => _serverAddress;

    /// <summary>
    /// Version-2-Prüfung; mit <paramref name="aktivieren"/> wird die Kennung dieses Rechners
    /// zugleich freigeschaltet.
    /// </summary>
    public async Task<AktivierungsAntwort> PruefeV2Async(
        string key,
        string version,
        bool aktivieren,
        CancellationToken cancellationToken = default)
    {
        // HardwareId.Fruehere travels along so the server can match an activation made under an
        // earlier machine ID.
        var anfrage = new AktivierungsAnfrage(LicenseKey.Normalize(key), HardwareId.Current,
            Environment.MachineName, version, HardwareId.Fruehere);
        return await PostAsync(
            aktivieren ? HttpEndpoints.V2.PruefenUndAktivieren : HttpEndpoints.V2.Pruefen,
            anfrage,
            fehler => new AktivierungsAntwort(LicenseState.ServerUnreachable, fehler),
            cancellationToken);
    }

    /// <summary>
    /// Löst einen Freigabe-/Reaktivierungscode am Server ein und schaltet die Kennung im Erfolgsfall.
    /// </summary>
    public async Task<EinloeseAntwort> LoeseEinAsync(string key, string code, CancellationToken cancellationToken = default)
    {
        var anfrage = new EinloeseAnfrage(
            LicenseKey.Normalize(key), HardwareId.Current, code);
        return await PostAsync(
            HttpEndpoints.V2.Einloesen, anfrage,
            fehler => new EinloeseAntwort(EinloeseStatus.LizenzUngueltig, fehler),
            cancellationToken)
            ?? new EinloeseAntwort(EinloeseStatus.LizenzUngueltig, Strings.FehlerUnbekannt);
    }

    /// <summary>
    /// Gibt ein Gerät wieder frei – deaktiviert die Kennung auf dem Server.
    /// </summary>
    public async Task<FreigabeAntwort> GibFreiAsync(string key, string deviceId, CancellationToken cancellationToken = default)
    {
        var anfrage = new FreigabeAnfrage(
            LicenseKey.Normalize(key), HardwareId.Current, deviceId);
        return await PostAsync(
            HttpEndpoints.V2.Freigeben, anfrage,
            fehler => new FreigabeAntwort(false, fehler),
            cancellationToken)
            ?? new FreigabeAntwort(false, Strings.FehlerUnbekannt);
    }

    /// <summary>
    /// Spendet die eigenen Sim-Ergebnisse diesem Produkt für dessen Bestenliste. Key und
    /// Maschinen-Kennung werden vor dem Senden eingesetzt.
    /// </summary>
    public async Task<BestenlistenAntwort> MeldeBestenlisteAsync(BestenlistenMeldung meldung, CancellationToken cancellationToken = default)
    {
        // Caller-supplied Key and Machine are always overwritten, so a report can only be sent for
        // this computer.
        var volleMeldung = meldung with { Key = LicenseKey.Normalize(meldung.Key), Machine = HardwareId.Current };
        return await PostAsync(
            HttpEndpoints.V2.Bestenliste, volleMeldung,
            fehler => new BestenlistenAntwort(false, fehler),
            cancellationToken)
            ?? new BestenlistenAntwort(false, Strings.BestenlisteNichtGemeldet);
    }

    /// <summary>
    /// Lädt die öffentliche Bestenliste. Ein nicht erreichbarer Server,
    /// ein Protokollfehler und eine leere Spendertabelle laufen alle auf dieselbe Darstellung
    /// hinaus – eine leere Liste – und werden bewusst nicht als getrennte Fälle durchgereicht.
    /// </summary>
    public async Task<IReadOnlyList<BestenlistenZeile>> LadeBestenlisteAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // A JSON null body maps to an empty list, the same as a failure.
            return await _http.GetFromJsonAsync<List<BestenlistenZeile>>(
                HttpEndpoints.V2.Bestenliste, JsonOptions, cancellationToken) ?? [];
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            return [];
        }
    }

    /// <summary>Prüft den übergebenen Lizenzschlüssel. Wirft nie – Fehler werden als Antwort geliefert.</summary>
    public async Task<LicenseResponse> CheckAsync(string key, string version, CancellationToken cancellationToken = default)
    {
        var request = new LicenseRequest(LicenseKey.Normalize(key), HardwareId.Current, version, HardwareId.Fruehere);
        // Unlike the V2 check, the exception text is discarded and a generic message is returned.
        return await PostAsync(
            HttpEndpoints.V1.Check, request,
            _ => new LicenseResponse(LicenseState.ServerUnreachable, Strings.FehlerUnbekannt),
            cancellationToken);
    }

    /// <summary>
    /// Gemeinsames Muster der Aufrufe: ein Endpunkt nimmt eine Anfrage als JSON entgegen und
    /// liefert eine Antwort als JSON.
    /// <paramref name="protokollfehler"/> baut den Wert, der bei einem Netzwerk-, Protokoll-
    /// oder Abbruch-Fehler zurückgegeben wird – die einzige Stelle, die je Ergebnistyp
    /// unterschiedlich ist.
    /// </summary>
    private async Task<TAntwort> PostAsync<TAntwort>(
        string endpoint,
        object anfrage,
        Func<string, TAntwort> protokollfehler,
        CancellationToken cancellationToken) where TAntwort : class
    {
        try
        {
            using var response = await _http.PostAsJsonAsync(endpoint, anfrage, JsonOptions, cancellationToken);
            // The status code is never checked: an error page that still parses as TAntwort is
            // returned as a normal answer, while a non-JSON body raises JsonException and a
            // literal null body yields "Leere Antwort vom Server."
            return await response.Content.ReadFromJsonAsync<TAntwort>(JsonOptions, cancellationToken)
                   ?? protokollfehler("Leere Antwort vom Server.");
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            // A cancelled token also lands here as TaskCanceledException, so caller-requested
            // cancellation is reported like an unreachable server rather than rethrown.
            return protokollfehler(ex.Message);
        }
    }

    public void Dispose() => _http.Dispose();
}
