using System.Text.Json;
using System.Text.Json.Serialization;

namespace SolsaRen.Core.Academy;

/// <summary>Ein Text in zwei Sprachen — die Anzeige richtet sich nach der gewählten.</summary>
/// <remarks>
/// Ist der deutsche Text leer, fällt die Anzeige auf den englischen zurück.
/// </remarks>
public sealed record Zweisprachig([property: JsonPropertyName("en")] string En, [property: JsonPropertyName("de")] string De)
{
    /// <summary>Der Text in der gewählten Sprache.</summary>
    public string In(Language sprache) => sprache == Language.German && De.Length > 0 ? De : En;

    /// <summary>
    /// Depends on the global current language, so the result of ToString changes when the language
    /// setting changes.
    /// </summary>
    public override string ToString() => In(Texts.Current.Language);
}

/// <summary>Eine Funkstelle mit Name und Frequenz.</summary>
public sealed record Funkstelle(
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("frequency")] string Frequency);

/// <summary>
/// Ein Platzhalter eines Schritts — Typ und Zahlenbereich im Fall einer Zahl, sonst eine der Wahlmöglichkeiten.
/// </summary>
public sealed record VariablenDefinition(
    [property: JsonPropertyName("type")] string Type,
    [property: JsonPropertyName("values")] IReadOnlyList<string>? Values = null,
    [property: JsonPropertyName("min")] int? Min = null,
    [property: JsonPropertyName("max")] int? Max = null);

/// <summary>Eine Übungsstunde an einem Flughafen: Funkstellen, Platzhalter und Phasen.</summary>
public sealed record Szenario(
    [property: JsonPropertyName("icao")] string Icao,
    [property: JsonPropertyName("callsign")] string Callsign,
    [property: JsonPropertyName("stations")] IReadOnlyDictionary<string, Funkstelle> Stations,
    [property: JsonPropertyName("variables")] IReadOnlyDictionary<string, VariablenDefinition> Variables,
    [property: JsonPropertyName("phases")] IReadOnlyList<Phase> Phases)
{
    /// <summary>
    /// Liest eine Stunde und prüft, was später scheitern würde; wirft <see cref="SzenarioFehler"/> mit dem
    /// Namen der Datei.
    /// </summary>
    public static Szenario Lies(string json, string name)
    {
        Szenario? roh;
        try
        {
            roh = JsonSerializer.Deserialize<Szenario>(json);
        }
        catch (JsonException ex)
        {
            throw new SzenarioFehler($"{name}: {ex.Message}");
        }

        if (roh is null || string.IsNullOrWhiteSpace(roh.Icao))
            throw new SzenarioFehler($"{name}: no ICAO code.");
        // Progress is keyed "ICAO/phase", and placeholders are looked up ignoring case like Belegung does.
        var szenario = roh with
        {
            Icao = roh.Icao.Trim().ToUpperInvariant(),
            Callsign = roh.Callsign ?? string.Empty,
            Stations = new Dictionary<string, Funkstelle>(roh.Stations ?? new Dictionary<string, Funkstelle>(), StringComparer.OrdinalIgnoreCase),
            Variables = new Dictionary<string, VariablenDefinition>(roh.Variables ?? new Dictionary<string, VariablenDefinition>(), StringComparer.OrdinalIgnoreCase),
            Phases = roh.Phases ?? [],
        };
        if (szenario.Phases.Count == 0)
            throw new SzenarioFehler($"{name}: no phases.");
        if (szenario.Variables.FirstOrDefault(v => v.Value?.Type is null) is { Key: { } ohneTyp })
            throw new SzenarioFehler($"{name}: variable '{ohneTyp}' has no type.");

        var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var phase in szenario.Phases)
        {
            if (string.IsNullOrWhiteSpace(phase?.Id) || !ids.Add(phase.Id))
                throw new SzenarioFehler($"{name}: empty or duplicate phase id '{phase?.Id}'.");
            if (phase.Title is null || phase.Steps is not { Count: > 0 })
                throw new SzenarioFehler($"{name}: phase '{phase.Id}' has no title or no steps.");
            foreach (var schritt in phase.Steps)
            {
                if (schritt?.Station is null || !szenario.Stations.ContainsKey(schritt.Station))
                    throw new SzenarioFehler($"{name}: phase '{phase.Id}' names an unknown station '{schritt?.Station}'.");
                if (schritt.Atc is null || schritt.Readback is null)
                    throw new SzenarioFehler($"{name}: phase '{phase.Id}' has a step without atc or readback.");
                if (Vorlage.Platzhalter(schritt.Atc).Concat(Vorlage.Platzhalter(schritt.Readback))
                        .FirstOrDefault(p => !Belegung.IstBekannt(p, szenario)) is { } unbekannt)
                    throw new SzenarioFehler($"{name}: phase '{phase.Id}' uses the unknown placeholder {{{unbekannt}}}.");
            }
        }
        return szenario;
    }
}

/// <summary>Ein Abschnitt einer Stunde, etwa Freigabe oder Rollen.</summary>
public sealed record Phase(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("title")] Zweisprachig Title,
    [property: JsonPropertyName("steps")] IReadOnlyList<Schritt> Steps);

/// <summary>Ein Schritt: was der Lotse an welcher Stelle sagt, und was zurückzumelden ist.</summary>
public sealed record Schritt(
    [property: JsonPropertyName("station")] string Station,
    [property: JsonPropertyName("atc")] string Atc,
    [property: JsonPropertyName("readback")] string Readback,
    [property: JsonPropertyName("hint")] Zweisprachig? Hint = null);

/// <summary>Eine Stunde, die nicht gelesen werden kann; die Meldung nennt die Datei und wird angezeigt.</summary>
public sealed class SzenarioFehler(string meldung) : Exception(meldung);
