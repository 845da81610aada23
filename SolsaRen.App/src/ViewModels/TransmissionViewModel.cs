using CommunityToolkit.Mvvm.ComponentModel;
using SolsaRen.App.Services;
using SolsaRen.Core;

namespace SolsaRen.App.ViewModels;

// Eine mitgeschnittene Sprechfunk-Zeile – die Fußleiste zeichnet ein Streifen, und ein Klick
// spielt den Satz erneut vor. Nur lesende Ansichtsdaten, darum das leichte MVVM-Basis-Objekt.
public sealed partial class TransmissionViewModel : ObservableObject
{
    private readonly LiveTransmission _transmission;
    private readonly FlightContext _context;

    // Lfd. Nr. des Spruchs im Schnitt, vergeben in der Reihenfolge der Ankunft.
    private static int _zaehler;
    /// <summary>
    /// The counter is static and shared by all instances, so numbers keep rising across the whole
    /// session; Interlocked keeps them unique if rows are created on several threads.
    /// </summary>
    public int Nr { get; } = Interlocked.Increment(ref _zaehler);

    [ObservableProperty] private bool _simGestellt;

    // Erstruf: wird ein frisch zugefunkter, noch unbeantworteter Satz selbst geprüft, wächst
    // ihm eine Zeile mit seinem eigenen Versprecher wie beim Erstruf angebaut.
    // Schon abgegebene Sätze behalten ihren Stempel von damals — Änderungen am Satz weiter hinten
    // schreiben sie nicht um.
    public bool HatErstruf => Erstruf.Length > 0;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HatErstruf))] private string _erstruf = string.Empty;

    // Frequenzwechsel: wird dieser Satz an uns gerichtet, hat er eine Frequenz genannt,
    // die nicht nur zum Mithören gedacht ist.
    public bool HatFrequenzwechsel => IsForUs
        && _transmission.Parsed.UsableInstructions.OfType<FrequencyChangeInstruction>().Any(f => !f.MonitorOnly);

    // Szene für einen Clip: Spruch, Readback, Prüfergebnis und Audio.
    public ClipSzene AlsClipSzene()
        => new(Text, Readback, Pruefung?.Meldung(Texts.Current.Language), PruefungOk, AudioPath, AudioDuration);

    // Bisher gehörte Pilotsätze zu diesem Spruch – sie werden gesammelt geprüft.
    private string _pilotText = string.Empty;

    public TransmissionViewModel(LiveTransmission transmission, FlightContext context, string? netzHinweis = null)
    {
        _transmission = transmission;
        _context = context;
        NetzHinweis = netzHinweis ?? string.Empty;
        // Sim values exist only for transmissions addressed to us; HatSimWerte and SimAnzeige
        // depend on this null.
        SimWerte = transmission.Parsed.IsForUs ? SimWerte.Aus(transmission.Parsed) : null;
    }

    public ParsedTransmission Parsed => _transmission.Parsed;

    public string NetzHinweis { get; }
    public bool HatNetzHinweis => NetzHinweis.Length > 0;

    // Ende des Spruchs: Beginn plus Funkdauer.
    public DateTime Ende => _transmission.Time + _transmission.AudioDuration;

    public SimWerte? SimWerte { get; }
    public bool HatSimWerte => SimWerte is not null;
    public string SimAnzeige => SimWerte?.Anzeige ?? string.Empty;

    // Zeile für die Sitzungsbilanz.
    public BilanzEintrag AlsBilanz()
        => new(Zeitpunkt, IsForUs, _transmission.Parsed.UsableInstructions.Count,
            AssignedFrequency.Length > 0 ? AssignedFrequency : null, Pruefung?.Prozent, SimGestellt);

    // Readback-Prüfung: die Pilotsätze zu diesem Spruch werden aneinandergehängt und gemeinsam
    // gegen den Spruch geprüft. Liefert die Prüfung kein Ergebnis, bleibt alles beim Alten.
    public bool NimmPilotSatz(string text)
    {
        // Each pilot sentence is appended to the earlier ones, so a readback spread over several
        // transmissions is checked as one text.
        var satz = $"{_pilotText} {text}".Trim();
        var ergebnis = ReadbackPruefung.Pruefe(_transmission.Parsed, satz, _context);
        // A null result leaves both the stored pilot text and the previous result unchanged, so a
        // rejected sentence is not carried into later checks.
        if (ergebnis is null)
            return false;
        _pilotText = satz;
        Pruefung = ergebnis;
        // Pruefung is a plain property, so every property derived from it has to be raised here by
        // hand or the view keeps showing stale values.
        OnPropertyChanged(nameof(Pruefung));
        OnPropertyChanged(nameof(HatPruefung));
        OnPropertyChanged(nameof(PruefungOk));
        OnPropertyChanged(nameof(PruefungWarnung));
        OnPropertyChanged(nameof(PruefMeldung));
        OnPropertyChanged(nameof(PilotGehoert));
        return true;
    }

    public string Time => _transmission.Time.ToString("HH:mm:ss");

    // Maschinenlesbarer Zeitpunkt — die Flugstreifen-Ablage nimmt den Tag mit auf.
    public DateTime Zeitpunkt => _transmission.Time;

    // Audio-Sidecar für den Sitzungsbericht — leer bei älteren Sitzungen bzw. im Wiederholungsmodus.
    public string AudioPath => _transmission.AudioPath;

    // Klick auf die Zeile spielt den Satz erneut vor (Wiederholungshilfe) — nur wenn
    // auch ein Audio gespeichert wurde.
    public bool CanReplay => !string.IsNullOrEmpty(_transmission.AudioPath);

    public TimeSpan AudioDuration => _transmission.AudioDuration;
    public string Text => _transmission.Text;
    public bool IsForUs => _transmission.Parsed.IsForUs;
    public bool IsUnderstood => _transmission.Parsed.IsUnderstood;
    public Speaker Speaker => SpeakerClassifier.Classify(_transmission.Parsed);
    public bool IsFromPilot => Speaker == Speaker.Pilot;

    // Readback-Vorschlag: nur für an uns gerichtete, verstandene Sprüche.
    public string Readback => IsForUs && IsUnderstood ? _transmission.Parsed.BuildReadback(_context) : string.Empty;
    // Readback-Prüfung: die Sprachkarte neben ihrer Verhaltenskarte — aber nur dort,
    // wo auch geantwortet wurde.
    public ReadbackErgebnis? Pruefung { get; private set; }
    public bool HatPruefung => Pruefung is not null;
    public bool PruefungOk => Pruefung?.IstKorrekt ?? false;
    public bool PruefungWarnung => Pruefung is { IstKorrekt: false };
    public string PruefMeldung => Pruefung?.Meldung(Texts.Current.Language) ?? string.Empty;

    // Gehört: was vom Piloten gehört wurde.
    public string PilotGehoert => Pruefung is not null ? Texts.Fill("PruefGehoert", Pruefung.Gehoert) : string.Empty;

    // Fachliche Beschreibung: was von Menschen oder Simulation erwartet wird.
    public string Explanation => IsUnderstood
        ? _transmission.Parsed.BuildExplanation(Texts.Current.Language)
        : Texts.Current["NichtVerstanden"];

    /// <summary>
    /// Empty lines are dropped, so a trailing newline adds no blank explanation row.
    /// </summary>
    public IReadOnlyList<string> ExplanationLines => Explanation.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

    public string ReadbackOrHint => HasReadback
        ? Readback
        : Texts.Current["KeinReadback"];

    public bool HasReadback => Readback.Length > 0;
    public bool IsForOthers => !IsForUs;
    public bool IsForUsUnclear => IsForUs && !HasReadback;

    /// <summary>
    /// When several frequency changes were given, the last non-empty one wins.
    /// </summary>
    public string AssignedFrequency => _transmission.Parsed.UsableInstructions
        .OfType<FrequencyChangeInstruction>()
        .Select(instruction => instruction.Frequency)
        .LastOrDefault(frequency => frequency.Length > 0) ?? string.Empty;

    // Wertekacheln unterm Gefechtsstreifen: der Wert des gerade Gesagten.
    public IReadOnlyList<ReadoutValue> ValueTiles => ReadoutValues.From(_transmission.Parsed);
    /// <summary>
    /// ValueTiles is rebuilt on every access, so this check does the mapping again.
    /// </summary>
    public bool HasValueTiles => ValueTiles.Count > 0;

    // Konfidenz des Whisper-Transkripts: nur anzuzeigen, wenn die Erkennung wackelt.
    public int ConfidencePercent => (int)Math.Round(_transmission.Confidence * 100);
    /// <summary>
    /// A transcript counts as shaky below 60 % confidence, or whenever it was not understood,
    /// whatever its confidence.
    /// </summary>
    public bool IsShaky => _transmission.Confidence < 0.6f || !IsUnderstood;
    public string ConfidenceCaption => $"{Texts.Current["Worterkennung"]} {ConfidencePercent} %";

    // Zeitverteilung im Tooltip: Funkdauer und Rechenzeit – die Gegenüberstellung zeigt,
    // ob ASR oder KI den Takt bestimmt.
    public string Timing => $"{_transmission.AudioDuration.TotalSeconds:F1}{Texts.Current["Funk"]}, {_transmission.ProcessingTime.TotalSeconds:F1}{Texts.Current["Rechenzeit"]}";
}
