using System.Net.Http;
using SolsaRen.Core;

namespace SolsaRen.App.Services;

/// <summary>Holt den letzten SimBrief-Flugplan eines Nutzers als JSON und liest ihn.</summary>
public static class SimbriefAbruf
{
    /// <summary>Die Abrufadresse der SimBrief-API.</summary>
    public static Uri Adresse { get; set; } = new("https://www.simbrief.com/api/xml.fetcher.php");

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };

    /// <summary>Inhaltliche Fehler werfen <see cref="SimbriefFehler"/>, Netzfehler gehen weiter.</summary>
    public static async Task<SimbriefPlan> LadeAsync(string user, CancellationToken cancellationToken)
    {
        var adresse = new UriBuilder(Adresse) { Query = $"username={Uri.EscapeDataString(user.Trim())}&json=1" }.Uri;
        // An unknown user comes back as an error status with a JSON body naming the error.
        using var antwort = await Http.GetAsync(adresse, cancellationToken);
        return SimbriefLeser.Lies(await antwort.Content.ReadAsStringAsync(cancellationToken));
    }
}
