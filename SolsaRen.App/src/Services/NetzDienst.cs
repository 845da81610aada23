using System.Net.Http;
using System.Text.Json;
using SolsaRen.Core;

namespace SolsaRen.App.Services;

/// <summary>
/// Holt die vollständigen Datendateien von VATSIM und IVAO. Die Bordfunk-Werte selbst lesen die
/// reine Kernlogik; hier wird nur geladen, nie gedeutet.
/// </summary>
public sealed class NetzDienst : IDisposable
{
    public static string VatsimAdresse { get; set; } = "https://data.vatsim.net/v3/vatsim-data.json";
    public static string IvaoAdresse { get; set; } = "https://api.ivao.aero/v2/tracker/whazzup";

    private readonly HttpClient _http;

    public NetzDienst()
    {
        // Responses are decompressed automatically; a download taking more than 20 seconds fails
        // with TaskCanceledException and is reported as null.
        _http = new HttpClient(new HttpClientHandler { AutomaticDecompression = System.Net.DecompressionMethods.All })
        {
            Timeout = TimeSpan.FromSeconds(20)
        };
        _http.DefaultRequestHeaders.UserAgent.ParseAdd($"SolsaRen/{LicenseGate.Version} (+https://vendor.example)");
    }

    /// <summary>Lädt den Datenbestand eines Netzes. Fehler → <see langword="null"/> (keine stillen Teilstände).</summary>
    public async Task<NetzStand?> LadeAsync(Netz netz, CancellationToken abbruch = default)
    {
        try
        {
            // Any value other than Vatsim loads the IVAO feed.
            var text = await _http.GetStringAsync(netz == Netz.Vatsim ? VatsimAdresse : IvaoAdresse, abbruch);
            return netz == Netz.Vatsim ? NetzLeser.Vatsim(text) : NetzLeser.Ivao(text);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            return null;
        }
    }

    public void Dispose() => _http.Dispose();
}
