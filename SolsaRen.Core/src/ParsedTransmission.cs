namespace SolsaRen.Core;

/// <summary>
/// Die Zerlegung eines verstandenen Funkspruchs — Antwort-Rückmeldung UND
/// On-Screen-Erklärung aus DERSELBEN Liste. Keine zweite Instanz kann sich davon entfernen,
/// was der Pilot tatsächlich gehört hat.
/// </summary>
public sealed record ParsedTransmission(
    string RawText, string NormalizedText, double CallsignScore, bool IsForUs,
    IReadOnlyList<AtcInstruction> Instructions)
{
    /// <summary>
    /// Nur die plausiblen Instruktionen; nur sie erscheinen in Rückmeldung und Erklärung.
    /// Verworfene bleiben in <see cref="Instructions"/>.
    /// </summary>
    public IReadOnlyList<AtcInstruction> UsableInstructions { get; } =
        [.. Instructions.Where(InstructionPlausibility.IsPlausible)];

    /// <summary>
    /// True when the plausibility filter removed at least one instruction.
    /// </summary>
    public bool HasDiscardedInstructions => UsableInstructions.Count < Instructions.Count;

    /// <summary>Verstanden, wenn überhaupt eine plausible Instruktion blieb.</summary>
    public bool IsUnderstood => UsableInstructions.Count > 0;

    /// <summary>
    /// Die Rückmeldung — dieselben Instruktionen wie die Erklärung, nach Position geordnet und
    /// dedupliziert; das Rufzeichen nur einmal, am Ende.
    /// </summary>
    public string BuildReadback(FlightContext context)
    {
        var gesehen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        List<string> stuecke =
        [
            .. UsableInstructions.OrderBy(i => i.Position).Select(i => i.Readback()).Where(s => !string.IsNullOrWhiteSpace(s) && gesehen.Add(s.Trim())),
        ];
        // The spoken callsign is preferred; the plain callsign is only used when the spoken one is
        // blank.
        string call = string.IsNullOrWhiteSpace(context.SpokenCallsign) ? context.Callsign : context.SpokenCallsign;
        // With no phrases the readback is just the callsign, or empty when there is none.
        if (stuecke.Count == 0) return string.IsNullOrWhiteSpace(call) ? string.Empty : call;
        string anteil = string.Join(FunkPhrasen.KommaInnere(), stuecke);
        return string.IsNullOrWhiteSpace(call) ? anteil : anteil + FunkPhrasen.KommaInnere() + call;
    }

    /// <summary>Das Erklärfenster — identische Zerlegung wie die Rückmeldung.</summary>
    public string BuildExplanation(Language language = Language.English) => string.Join(
        Environment.NewLine,
        UsableInstructions.OrderBy(i => i.Position).Select(i => i.Explanation(language)));
}
