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
