/*
 * Runs the academy training loop. The user picks a phase or the daily task, the controller voice
 * speaks each step's ATC line, the push-to-talk key records a readback, and speech recognition
 * turns it into text that Bewertung scores against the step's template. A single UebungsZustand
 * value decides what key events and commands may do, and its setter re-announces every flag
 * derived from it. Progress is loaded from FortschrittSpeicher at construction and saved with
 * every booking; with the leaderboard switched on, each booking is then reported to the licence
 * server and the ranking reloaded. Leaving or returning to the selection cancels and replaces a
 * shared token, so pending speech or recognition ends without scoring or booking.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolsaRen.App.Services;
using SolsaRen.Core;
using SolsaRen.Core.Academy;
using SolsaRen.Licensing;

namespace SolsaRen.App.ViewModels;

/// <summary>Die Akademie: Szenario lesen, sprechen, vergleichen, verbessern – und bei jedem Schritt hörst du direkt den Lotsen,
/// der sagt, was die Vorlage verlangt.</summary>
public sealed partial class AcademyViewModel : ObservableObject, IDisposable
{
    public ObservableCollection<FlughafenZeile> Flughaefen { get; } = [];

    private readonly Func<string> _rufzeichen;
    private readonly Funkstimme _stimme = new();
    private readonly AcademyMikrofon _mikrofon = new();
    private readonly SzenarioKatalog _katalog = SzenarioKatalog.Laden();
    private readonly Fortschritt _fortschritt;
    /// <summary>
    /// Scores of the steps confirmed with Weiter in the current run. They are cleared on every
    /// start and averaged for PhasenErgebnis and for the phase booking.
    /// </summary>
    private readonly List<int> _phasenNoten = [];
    private readonly FortschrittSpeicher _speicher = new();
    /// <summary>
    /// Replaced, not only cancelled, by Verlassen and ZurAuswahl: awaiting calls on the old token
    /// end with OperationCanceledException, and later calls get a fresh, uncancelled one.
    /// </summary>
    private CancellationTokenSource _abbruch = new();

    public ObservableCollection<PhasenZeile> Phasen { get; } = [];
    public ObservableCollection<SolsaRen.Licensing.BestenlistenZeile> Bestenliste { get; } = [];
    public Sprechtaste Sprechtaste { get; } = new();

    public IAsyncRelayCommand<PhasenZeile> StartPhaseCommand { get; }
    public IAsyncRelayCommand NochmalHoerenCommand { get; }
    public IAsyncRelayCommand WiederholenCommand { get; }
    public IAsyncRelayCommand WeiterCommand { get; }
    public IRelayCommand ZurAuswahlCommand { get; }
    public IAsyncRelayCommand NochEinmalCommand { get; }
    public IRelayCommand SprechtasteLernenCommand { get; }
    public IAsyncRelayCommand StartTagesaufgabeCommand { get; }
    public IAsyncRelayCommand LadeBestenlisteCommand { get; }

    /// <summary>Der Fortschritt direkt über der Runde.</summary>
    public string LevelText => string.Format(SolsaRen.Core.Texts.Current["LevelText"], _fortschritt.Level);
    public string PunkteText => string.Format(SolsaRen.Core.Texts.Current["XpText"], _fortschritt.Punkte);
    public double LevelProzent => _fortschritt.LevelAnteil * 100;
    /// <summary>
    /// SerieHeute is evaluated against the current date on every read, so the shown streak follows
    /// the day change once the bindings are refreshed.
    /// </summary>
    public string SerieText => string.Format(SolsaRen.Core.Texts.Current["SerieText"], _fortschritt.SerieHeute(Heute));
    public bool HatSerie => _fortschritt.SerieHeute(Heute) > 0;

    /// <summary>Der Spruch des Tages. Gibt es keinen, ist er null.</summary>
    private Tagesaufgabe.Aufgabe? HeutigeAufgabe => Tagesaufgabe.Fuer(_katalog.Szenarien, Heute);
    public bool HatTagesaufgabe => HeutigeAufgabe is not null;
    public string TagesaufgabeTitel => HeutigeAufgabe is { } a ? $"{a.Szenario.Icao} · {a.Phase.Title.In(SolsaRen.Core.Texts.Current.Language)}" : string.Empty;
    public bool TagesaufgabeErledigt => _fortschritt.TagesaufgabeErledigt(Heute);
    public string TagesaufgabeStatus =>
        TagesaufgabeErledigt
            ? string.Format(SolsaRen.Core.Texts.Current["TagesaufgabeErledigt"], _fortschritt.TagesaufgabeErgebnis)
            : SolsaRen.Core.Texts.Current["TagesaufgabeVorschau"];
    /// <summary>Leer, solange keine Rangliste geladen ist.</summary>
    public bool HatBestenliste => Bestenliste.Count > 0;
    /// <summary>
    /// Uses local time, so the day, and with it streak and daily task, turns over at local
    /// midnight.
    /// </summary>
    private static DateOnly Heute => DateOnly.FromDateTime(DateTime.Now);

    private string _bestenlisteMeldung = string.Empty;
    public string BestenlisteMeldung { get => _bestenlisteMeldung; private set => SetProperty(ref _bestenlisteMeldung, value); }

    public bool BestenlisteAn
    {
        get => _fortschritt.Bestenliste;
        set
        {
            // Without this check, re-setting the same value would save and report again.
            if (value == _fortschritt.Bestenliste)
                return;
            // Switching on needs a non-blank call sign, because the report sends it as the
            // leaderboard name.
            if (value && string.IsNullOrWhiteSpace(_rufzeichen()))
            {
                BestenlisteMeldung = SolsaRen.Core.Texts.Current["BestenlisteRufzeichenFehlt"];
                // Raised even though nothing changed, so a toggle that has already flipped in the
                // view reads the stored false back and snaps back.
                OnPropertyChanged(nameof(BestenlisteAn));
                return;
            }
            _fortschritt.Bestenliste = value;
            // Saved before reporting, so the flag is kept even if the report fails.
            _speicher.Speichern(_fortschritt);
            OnPropertyChanged(nameof(BestenlisteAn));
            // The report carries the new flag, so switching off is sent to the server too. It is
            // not awaited, so the setter returns at once.
            MeldeBestenlisteAsync();
        }
    }

    public string Gewinn { get; private set; } = string.Empty;

    public bool HatAcademy => LicenseGate.Hat(Produkt.ACADEMY);
    public bool IstGesperrt => !HatAcademy;

    /// <summary>Szenario-Dateien, die nicht gelesen oder gedeutet werden konnten. Sie stehen nie stillschweigend in der Auswahl.</summary>
    public IReadOnlyList<string> SzenarioFehler => _katalog.Fehler;
    public bool HatSzenarioFehler => _katalog.Fehler.Count > 0;

    /// <summary>Ohne Stimme zeigt die Akademie den Lotsentext immer an.</summary>
    public bool HatStimme => _stimme.HatStimme;
    public bool KeineStimme => !_stimme.HatStimme;
    /// <summary>
    /// With no voice the getter yields true whatever was stored, because the text is then the only
    /// way to get the instruction.
    /// </summary>
    public bool ZeigeText { get => _zeigeText || !HatStimme; set => SetProperty(ref _zeigeText, value); }
    private bool _zeigeText = true;

    /// <summary>Ohne Mikrofon kann nicht gesendet werden.</summary>
    public bool KeinMikrofon => !AcademyMikrofon.HatMikrofon;

    public bool ZeigeHinweis { get => _zeigeHinweis; set => SetProperty(ref _zeigeHinweis, value); }
    private bool _zeigeHinweis = true;
    public string SprechtasteAnzeige => Sprechtaste.LerntGerade ? SolsaRen.Core.Texts.Current["SprechtasteLernen"] : Sprechtaste.Belegung.Anzeige;

    public UebungsZustand Zustand
    {
        get => _zustand;
        private set
        {
            // SetProperty returns false for an equal value; the derived flags are then not raised
            // again.
            if (!SetProperty(ref _zustand, value))
                return;
            OnPropertyChanged(nameof(InAuswahl));
            OnPropertyChanged(nameof(InUebung));
            OnPropertyChanged(nameof(ZeigtErgebnis));
            OnPropertyChanged(nameof(PhaseFertig));
            OnPropertyChanged(nameof(Anweisung));
            OnPropertyChanged(nameof(Sendet));
            OnPropertyChanged(nameof(Arbeitet));
        }
    }
    private UebungsZustand _zustand = UebungsZustand.Auswahl;
    public bool InAuswahl => Zustand == UebungsZustand.Auswahl;
    /// <summary>
    /// True in every state except Auswahl and PhaseFertig.
    /// </summary>
    public bool InUebung => Zustand is not (UebungsZustand.Auswahl or UebungsZustand.PhaseFertig);
    public bool ZeigtErgebnis => Zustand == UebungsZustand.Ergebnis;
    public bool PhaseFertig => Zustand == UebungsZustand.PhaseFertig;
    public bool Sendet => Zustand == UebungsZustand.Aufnahme;
    public bool Arbeitet => Zustand is UebungsZustand.LotseSpricht or UebungsZustand.Auswertung;

    /// <summary>Die Phase, die gerade geübt wird. Ohne sie geht „Noch einmal" ins Leere.</summary>
    private PhasenZeile? _aktuelleZeile;
    private bool _tagesaufgabe;
    private Szenario? _szenario;
    private Phase? _phase;
    private Belegung? _belegung;
    private int _schritt;
    private Ergebnis? _ergebnis;

    /// <summary>
    /// Indexes the phase's steps with _schritt; null only while no phase is set.
    /// </summary>
    private Schritt? AktuellerSchritt => _phase?.Steps[_schritt];

    public string Titel => _phase is null || _szenario is null ? string.Empty : $"{_szenario.Icao} · {_phase.Title}";
    public string SchrittText => _phase is null ? string.Empty : string.Format(SolsaRen.Core.Texts.Current["SchrittVon"], _schritt + 1, _phase.Steps.Count);
    /// <summary>
    /// Both values are looked up in the Belegung under keys built from the step's station: a
    /// station X gives the keys FS_X and FREQ_X.
    /// </summary>
    public string Funkstelle => AktuellerSchritt is not { } s || _szenario is null || _belegung is null ? string.Empty : $"{_belegung[$"FS_{s.Station}"].Anzeige} · {_belegung[$"FREQ_{s.Station}"].Anzeige}";
    public string LotsenText => AktuellerSchritt is not { } s || _belegung is null ? string.Empty : Vorlage.Anzeige(s.Atc, _belegung);
    public string Hinweis => AktuellerSchritt?.Hint?.In(SolsaRen.Core.Texts.Current.Language) ?? string.Empty;
    public string Anweisung => Zustand switch
    {
        UebungsZustand.LotseSpricht => SolsaRen.Core.Texts.Current["LotseSpricht"],
        UebungsZustand.WarteAufAntwort => string.Format(SolsaRen.Core.Texts.Current["DuBistDran"], Sprechtaste.Belegung.Anzeige),
        UebungsZustand.Aufnahme => SolsaRen.Core.Texts.Current["DuSendest"],
        UebungsZustand.Auswertung => _ladeStatus.Length > 0 ? _ladeStatus : SolsaRen.Core.Texts.Current["WirdBewertet"],
        _ => string.Empty,
    };

    public string Meldung { get => _meldung; private set => SetProperty(ref _meldung, value); }
    private string _meldung = string.Empty;
    private string _ladeStatus = string.Empty;
    public double Pegel { get => _pegel; private set => SetProperty(ref _pegel, value); }
    private double _pegel;

    public int Gesamt => _ergebnis?.Gesamt ?? 0;
    public bool IstBestanden => _ergebnis?.IstBestanden ?? false;
    public IReadOnlyList<Kategorie> Kategorien => _ergebnis is null ? [] :
    [
        new(SolsaRen.Core.Texts.Current["KatVollstaendig"], _ergebnis.Vollstaendigkeit),
        new(SolsaRen.Core.Texts.Current["KatPhraseologie"], _ergebnis.Phraseologie),
        new(SolsaRen.Core.Texts.Current["KatReihenfolge"], _ergebnis.Reihenfolge),
        new(SolsaRen.Core.Texts.Current["KatWerte"], _ergebnis.Werte),
    ];
    public IReadOnlyList<DiffWort> Vergleich => _ergebnis?.Vergleich ?? [];
    public string Tipp => _ergebnis?.Tipp ?? string.Empty;
    public string Erkannt => _ergebnis?.Erkannt ?? string.Empty;
    public string SollReadback => AktuellerSchritt is not { } s || _belegung is null ? string.Empty : Vorlage.Anzeige(s.Readback, _belegung);

    /// <summary>
    /// In a phase this is the rounded mean of the step scores: 80, 85 and 92 average 85.67 and show
    /// 86. Math.Round rounds halves to even, so 84.5 shows 84.
    /// </summary>
    public string PhasenErgebnis => _phasenNoten.Count == 0 ? string.Empty :
        _tagesaufgabe
            ? string.Format(SolsaRen.Core.Texts.Current["TagesaufgabeErledigt"], _fortschritt.TagesaufgabeErgebnis)
            : string.Format(SolsaRen.Core.Texts.Current["PhaseGeschafft"], (int)Math.Round(_phasenNoten.Average()));

    public AcademyViewModel(Func<string> rufzeichen)
    {
        _rufzeichen = rufzeichen;
        _fortschritt = _speicher.Laden();
        // Pressing and releasing the key drive recording; both handlers check the state
        // themselves, so stray key events do nothing.
        Sprechtaste.Gedrueckt += (_, _) => SendeStart();
        Sprechtaste.Losgelassen += async (_, _) => await SendeEndeAsync();
        Sprechtaste.Gelernt += (_, _) => OnPropertyChanged(nameof(SprechtasteAnzeige));
        // The level is posted to the dispatcher so Pegel changes on the UI thread.
        _mikrofon.Pegel += (_, p) => Application.Current?.Dispatcher.BeginInvoke(() => Pegel = p);

        StartPhaseCommand = new AsyncRelayCommand<PhasenZeile>(StartePhaseAsync);
        // Only executable while a Belegung exists; AlleGeaendert re-queries this after each
        // change.
        NochmalHoerenCommand = new AsyncRelayCommand(SprichAsync, () => _belegung is not null);
        WiederholenCommand = new AsyncRelayCommand(WiederholeAsync);
        WeiterCommand = new AsyncRelayCommand(WeiterAsync);
        ZurAuswahlCommand = new RelayCommand(ZurAuswahl);
        // Repeats the daily task or the last chosen phase row; with neither, StartePhaseAsync
        // receives null and returns.
        NochEinmalCommand = new AsyncRelayCommand(() => _tagesaufgabe ? StarteTagesaufgabeAsync() : StartePhaseAsync(_aktuelleZeile));
        StartTagesaufgabeCommand = new AsyncRelayCommand(StarteTagesaufgabeAsync);
        LadeBestenlisteCommand = new AsyncRelayCommand(LadeBestenlisteAsync);
        SprechtasteLernenCommand = new RelayCommand(() => { Sprechtaste.StarteLernen(); OnPropertyChanged(nameof(SprechtasteAnzeige)); });

        // Ändert sich die Lizenz, werden die Sperr-Anzeigen neu gemeldet.
        LicenseGate.Geaendert += (_, _) => Application.Current?.Dispatcher.BeginInvoke(() =>
        {
            OnPropertyChanged(nameof(HatAcademy));
            OnPropertyChanged(nameof(IstGesperrt));
        });

        // Row titles and texts are localized when rows are built, so a language change rebuilds
        // the whole selection.
        SolsaRen.Core.Texts.Current.PropertyChanged += (_, _) => FuelleAuswahl();
        FuelleAuswahl();
    }

    public void Betreten()
    {
        // Refreshes every computed text on entry, since date, licence and progress may have
        // changed while the academy was hidden.
        AlleGeaendert();
        // Beim Eintritt leise aktualisieren – ohne spürbaren Lade-Schnitt, kein Blockieren einer Übung.
        LadeBestenlisteAsync();
    }

    /// <summary>Zurück zum Live-Betrieb: eine laufende Antwort wird weder bewertet noch gebucht.</summary>
    public void Verlassen()
    {
        // Cancel first, then replace: the running speech or recognition sees the cancellation, and
        // the next start is not born cancelled.
        _abbruch.Cancel();
        _abbruch = new CancellationTokenSource();
        _stimme.Stopp();
        _mikrofon.Stoppe();
        // Only leaving the academy releases the recognition model; ZurAuswahl keeps it loaded.
        _mikrofon.GibModellFrei();
        // An interrupted step falls back to waiting for the answer, so on return the user can
        // replay or answer instead of seeing a busy state that never ends. Ergebnis and
        // PhaseFertig stay as they are.
        if (Zustand is UebungsZustand.LotseSpricht or UebungsZustand.Aufnahme or UebungsZustand.Auswertung)
            Zustand = UebungsZustand.WarteAufAntwort;
    }

    public void Dispose()
    {
        _abbruch.Cancel();
        _stimme.Dispose();
        _mikrofon.Dispose();
        Sprechtaste.Dispose();
    }

    private void FuelleAuswahl()
    {
        Phasen.Clear();
        Flughaefen.Clear();
        foreach (var s in _katalog.Szenarien)
        {
            foreach (var p in s.Phases)
            {
                // Progress is keyed by ICAO and phase id joined with a slash, for example
                // EDDF/taxi; without an entry there is no best score and the row is not done.
                var stand = _fortschritt.Phasen.GetValueOrDefault(s.Icao + "/" + p.Id);
                Phasen.Add(new PhasenZeile(s, p, $"{s.Icao} · {p.Title.In(SolsaRen.Core.Texts.Current.Language)}",
                    p.Steps.Count == 1 ? SolsaRen.Core.Texts.Current["Schritt1"] : string.Format(SolsaRen.Core.Texts.Current["Schritte"], p.Steps.Count),
                    stand is { Abgeschlossen: > 0 } ? string.Format(SolsaRen.Core.Texts.Current["Bestwert"], stand.Bestwert) : string.Empty,
                    stand is { Abgeschlossen: > 0 }));
            }
            // Je Flughafen: wie viele seiner Phasen abgeschlossen sind.
            var erledigt = _fortschritt.AbgeschlosseneVon(s);
            // Math.Max(1, …) keeps a scenario without phases at 0 of 0 and 0 percent instead of
            // dividing by zero; 3 of 4 done gives 75.
            Flughaefen.Add(new FlughafenZeile(s.Icao, string.Format(SolsaRen.Core.Texts.Current["FlughafenFortschritt"], erledigt, s.Phases.Count),
                100.0 * erledigt / Math.Max(1, s.Phases.Count)));
        }
        AlleGeaendert();
    }

    private async Task StarteTagesaufgabeAsync()
    {
        // The daily task is gated by the live licence, phases by the academy licence; SprichAsync
        // repeats the same choice.
        if (HeutigeAufgabe is not { } aufgabe || !Lizenzwache.DarfLive())
            return;
        _tagesaufgabe = true;
        _aktuelleZeile = null;
        (_szenario, _phase) = (aufgabe.Szenario, aufgabe.Phase);
        // A seeded Random assigns the same values on every retry of the task, whereas phases draw
        // new ones from Random.Shared on each start.
        _belegung = new Belegung(_szenario, _rufzeichen(), new Random(aufgabe.Saat));
        // The daily task starts at its given step; WeiterAsync ends it after that single step.
        _schritt = aufgabe.Schritt;
        _phasenNoten.Clear();
        await StarteSchrittAsync();
    }

    private async Task StartePhaseAsync(PhasenZeile? zeile)
    {
        if (zeile is null || !Lizenzwache.DarfAcademy())
            return;
        _tagesaufgabe = false;
        _aktuelleZeile = zeile;
        (_szenario, _phase) = (zeile.Szenario, zeile.Phase);
        _belegung = new Belegung(_szenario, _rufzeichen(), Random.Shared);
        _schritt = 0;
        _phasenNoten.Clear();
        await StarteSchrittAsync();
    }

    private async Task StarteSchrittAsync()
    {
        // Clears the previous result and message so the new step starts without the old scores
        // showing.
        _ergebnis = null;
        Meldung = string.Empty;
        AlleGeaendert();
        await SprichAsync();
    }

    /// <summary>Der Lotse spricht den ATC-Teil des Schritts.</summary>
    private async Task SprichAsync()
    {
        if (AktuellerSchritt is not { } schritt || _belegung is null)
            return;
        // Checked again on every spoken step and replay, because the licence can change during a
        // running phase.
        if (!(_tagesaufgabe ? Lizenzwache.DarfLive() : Lizenzwache.DarfAcademy()))
        {
            // Die Lizenz ist weg, die Phase ist noch offen: nicht mehr still Stimme ausgeben, aber auch nicht im lautlosen
            // Anfangszustand stecken bleiben. Der Pilot sieht, dass er antworten soll – und was die Lizenzzeile daneben verlangt.
            Zustand = UebungsZustand.WarteAufAntwort;
            return;
        }
        Zustand = UebungsZustand.LotseSpricht;
        try
        {
            await _stimme.SprichAsync(Vorlage.Gesprochen(schritt.Atc, _belegung), _abbruch.Token);
        }
        catch (OperationCanceledException) { return; }
        // Only moves on if nothing changed the state meanwhile; otherwise a state set elsewhere,
        // such as Auswahl after ZurAuswahl, would be overwritten.
        if (Zustand == UebungsZustand.LotseSpricht)
            Zustand = UebungsZustand.WarteAufAntwort;
    }

    private void SendeStart()
    {
        // Sending is also allowed from Ergebnis, so a new attempt at the same step can start
        // straight from the result screen.
        if (Zustand is not (UebungsZustand.WarteAufAntwort or UebungsZustand.Ergebnis) || KeinMikrofon)
            return;
        Meldung = string.Empty;
        Zustand = UebungsZustand.Aufnahme;
        _mikrofon.Starte();
    }

    private async Task SendeEndeAsync()
    {
        if (Zustand != UebungsZustand.Aufnahme || AktuellerSchritt is not { } schritt || _belegung is null)
            return;
        var audio = _mikrofon.Stoppe();
        Pegel = 0;
        // A recording with no audio returns to waiting with a hint instead of being scored.
        if (audio.Length == 0)
        {
            Meldung = SolsaRen.Core.Texts.Current["ZuKurz"];
            Zustand = UebungsZustand.WarteAufAntwort;
            return;
        }
        Zustand = UebungsZustand.Auswertung;
        // Created here so its callback runs on the UI thread. Only reports with a known fraction
        // update the text; 0.42 shows as 42 percent in the current culture's format.
        var fortschritt = new Progress<SolsaRen.Speech.ModelDownloadProgress>(p =>
        {
            if (p.Fraction is { } anteil)
            {
                _ladeStatus = $"{SolsaRen.Core.Texts.Current["LadeModell"]} {anteil:P0}";
                OnPropertyChanged(nameof(Anweisung));
            }
        });
        string erkannt;
        try
        {
            // Passes the written and spoken call sign of this run to the recognizer's prompt.
            var kontext = new FlightContext { Callsign = _belegung.Rufzeichen, SpokenCallsign = _belegung["callsign"].Gesprochen };
            erkannt = await _mikrofon.LiesAsync(audio, kontext.BuildRecognitionPrompt(), fortschritt, _abbruch.Token);
        }
        catch (OperationCanceledException) { return; }
        catch (Exception ex)
        {
            Meldung = SolsaRen.Core.Texts.Current["StartFehler"] + " " + ex.Message;
            Zustand = UebungsZustand.WarteAufAntwort;
            return;
        }
        finally
        {
            // Runs on success, error and cancellation alike, so a stale download text never
            // outlives the evaluation.
            _ladeStatus = string.Empty;
        }
        // Scored against the step's readback template filled with this run's Belegung.
        _ergebnis = Bewertung.Bewerte(schritt.Readback, _belegung, erkannt);
        Zustand = UebungsZustand.Ergebnis;
        AlleGeaendert();
    }

    private async Task WiederholeAsync()
    {
        _ergebnis = null;
        AlleGeaendert();
        await SprichAsync();
    }

    private async Task WeiterAsync()
    {
        if (_phase is null)
            return;
        // Gesamt is 0 when no result exists, so pressing Weiter without an answer books a zero.
        _phasenNoten.Add(Gesamt);
        if (_tagesaufgabe)
        {
            // The daily task books once and ends the run after its single step.
            Verbuche(_fortschritt.VerbucheTagesaufgabe(Gesamt, Heute));
            Zustand = UebungsZustand.PhaseFertig;
            AlleGeaendert();
            return;
        }
        // Each confirmed step is booked; only the last step of a phase adds the phase booking.
        var gewinn = _fortschritt.VerbucheSpruch(Gesamt, Heute);
        if (_schritt + 1 < _phase.Steps.Count)
        {
            Verbuche(gewinn);
            _schritt++;
            await StarteSchrittAsync();
            return;
        }
        // Phase booking uses the rounded mean of all step scores, the current one included.
        gewinn += _fortschritt.VerbuchePhase(_szenario!.Icao, _phase.Id, (int)Math.Round(_phasenNoten.Average()));
        Verbuche(gewinn);
        Zustand = UebungsZustand.PhaseFertig;
        // Rebuilds the rows so best score, done mark and airport progress show the new booking;
        // this also raises all computed properties.
        FuelleAuswahl();
    }

    private void Verbuche(int gewinn)
    {
        // Saved before the leaderboard report, so the local progress survives a failed report.
        _speicher.Speichern(_fortschritt);
        Gewinn = string.Format(SolsaRen.Core.Texts.Current["Gewinn"], gewinn);
        OnPropertyChanged(nameof(Gewinn));
        // Melden, bevor die Rangliste neu eingelesen wird – sonst fehlt der eigene neue Punktestand.
        if (_fortschritt.Bestenliste)
            MeldeBestenlisteAsync();
    }

    /// <summary>Der eigene Stand geht an den Server. Danach folgt eine frische Liste.</summary>
    private async Task MeldeBestenlisteAsync()
    {
        var gate = new LicenseGate(App.LicenceServer);
        using var client = new LicenseClient(App.LicenceServer);
        // Sends the saved licence key, the hardware id and the call sign trimmed and upper-cased,
        // so " dabc " and "DABC" report under the same name.
        var antwort = await client.MeldeBestenlisteAsync(new BestenlistenMeldung(
            gate.LoadKey(), SolsaRen.Licensing.HardwareId.Current, _rufzeichen().Trim().ToUpperInvariant(),
            _fortschritt.Punkte, _fortschritt.Level, _fortschritt.SerieHeute(Heute), _fortschritt.Bestenliste));
        // Success clears the message; a refusal shows the server's text. The list is reloaded
        // either way.
        BestenlisteMeldung = antwort.Ok ? string.Empty : antwort.Message;
        await LadeBestenlisteAsync();
    }

    /// <summary>Lädt die Rangliste vom Server.</summary>
    private async Task LadeBestenlisteAsync()
    {
        using var client = new LicenseClient(App.LicenceServer);
        var zeilen = await client.LadeBestenlisteAsync();
        // Replaces the whole list with the server's rows.
        Bestenliste.Clear();
        foreach (var z in zeilen)
            Bestenliste.Add(z);
        OnPropertyChanged(nameof(HatBestenliste));
    }

    private void ZurAuswahl()
    {
        _abbruch.Cancel();
        _abbruch = new CancellationTokenSource();
        _stimme.Stopp();
        _mikrofon.Stoppe();
        // Clearing phase and Belegung empties all step texts and disables the replay command.
        _phase = null;
        _belegung = null;
        _ergebnis = null;
        Zustand = UebungsZustand.Auswahl;
        AlleGeaendert();
    }

    private void AlleGeaendert()
    {
        // These properties are computed from fields that raise no notifications of their own, so
        // every change to those fields has to end here.
        foreach (var n in new[] { nameof(Titel), nameof(SchrittText), nameof(Funkstelle), nameof(LotsenText), nameof(Hinweis), nameof(Anweisung), nameof(Gesamt),
            nameof(IstBestanden), nameof(Kategorien), nameof(Vergleich), nameof(Tipp), nameof(Erkannt), nameof(SollReadback), nameof(PhasenErgebnis), nameof(ZeigeText),
            nameof(HatAcademy), nameof(IstGesperrt), nameof(SprechtasteAnzeige), nameof(LevelText), nameof(PunkteText), nameof(LevelProzent), nameof(SerieText),
            nameof(HatSerie), nameof(TagesaufgabeTitel), nameof(TagesaufgabeErledigt), nameof(TagesaufgabeStatus), nameof(HatTagesaufgabe), nameof(BestenlisteAn) })
            OnPropertyChanged(n);
        NochmalHoerenCommand.NotifyCanExecuteChanged();
    }
}
