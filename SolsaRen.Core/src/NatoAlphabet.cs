namespace SolsaRen.Core;

/// <summary>Das ICAO-Buchstabieralphabet in beide Richtungen.</summary>
public static class NatoAlphabet
{
    private static readonly string[] Woerter =
    [
        "Alpha", "Bravo", "Charlie", "Delta", "Echo", "Foxtrot", "Golf", "Hotel", "India", "Juliett", "Kilo", "Lima", "Mike",
        "November", "Oscar", "Papa", "Quebec", "Romeo", "Sierra", "Tango", "Uniform", "Victor", "Whiskey", "X-ray", "Yankee", "Zulu",
    ];

    /// <summary>Auch die Schreibweisen, die die Erkennung liefert und der Parser annimmt.</summary>
    private static readonly Dictionary<string, char> Buchstaben = new(
        Woerter.Select((w, i) => KeyValuePair.Create(w, (char)('A' + i)))
            .Concat([KeyValuePair.Create("Juliet", 'J'), KeyValuePair.Create("Xray", 'X'), KeyValuePair.Create("Whisky", 'W')]),
        StringComparer.OrdinalIgnoreCase);

    /// <summary>Das Wort zu einem Buchstaben; jedes andere Zeichen unverändert.</summary>
    public static string ToWord(char c) =>
        char.IsAsciiLetter(c) ? Woerter[char.ToUpperInvariant(c) - 'A'] : c.ToString();

    /// <summary>Der Großbuchstabe zu einem Wort des Alphabets, sonst <c>null</c>.</summary>
    public static char? ToLetter(string wort) =>
        Buchstaben.TryGetValue(wort.Trim(), out char buchstabe) ? buchstabe : null;

    /// <summary>Ersetzt jedes Wort des Alphabets durch seinen Buchstaben, alle anderen bleiben.</summary>
    public static IEnumerable<string> ResolveSpellingWords(IEnumerable<string> woerter) =>
        woerter.Select(w => ToLetter(w) is { } buchstabe ? buchstabe.ToString() : w);
}
