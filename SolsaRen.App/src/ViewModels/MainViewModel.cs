/*
 * Drives the main WPF window. It picks an audio source, which is either a detected process or, in
 * device mode, a system-wide output device. It then starts the live transcription service and
 * turns each received LiveTransmission into a TransmissionViewModel at the top of a capped
 * history. Items addressed to our callsign fan out to simulator tuning, readback checking through
 * the pilot microphone, first-call suggestions, the stream overlay and a call alert. A one-minute
 * timer pulls online network data that can supply the flight plan, relevant controllers, ATIS and
 * frequency corrections. Almost every user setting is written straight into the shared
 * Einstellungen object and saved, except while _ladenLaeuft is set during loading.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Data;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using SolsaRen.App.Services;
using SolsaRen.Audio;
using SolsaRen.Core;
using SolsaRen.Licensing;
using SolsaRen.Speech;
using System.Windows;
using System.Threading.Tasks;

namespace SolsaRen.App.ViewModels;

/// <summary>
/// ViewModel der Live-Oberfläche.
/// Prozessauswahl -> automatischer Modelldownload -> Whisper.cpp-Sidecar -> Verlauf
/// </summary>
public sealed class MainViewModel : ObservableObject
{
    /// <summary>
    /// Cap on the history. OnTransmissionReceived trims the oldest entries from the end once more
    /// than 200 are held.
    /// </summary>
    private const int MaxLogEntries = 200;

    /// <summary>
    /// Longest gap allowed between the end of a transmission for us and the start of a microphone
    /// segment for FindeReadbackZiel to treat the segment as its readback.
    /// </summary>
    private static readonly TimeSpan ReadbackFenster = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Interval of the timer that reloads network data in LadeNetzAsync.
    /// </summary>
    private static readonly TimeSpan NetzTakt = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Delay before Alarmiere shows the popup while the microphone is recording, giving a readback
    /// check time to arrive first.
    /// </summary>
    private static readonly TimeSpan AlarmWartezeit = TimeSpan.FromSeconds(6);

    /// <summary>
    /// Builds every command and wires the service, text and licence events. It then copies the
    /// stored settings into backing fields rather than going through the setters, with _ladenLaeuft
    /// set so the save helpers return early. Only after that does it push the flight context to the
    /// service and scan for sources.
    /// </summary>
    public MainViewModel()
    {
        Academy = new AcademyViewModel(() => Callsign);
        // Disabled while a start is in progress. RaiseCommandStates re-queries this whenever
        // _isBusy changes.
        StartStopCommand = new AsyncRelayCommand(StartOrStopAsync, () => !_isBusy);
        RefreshSourcesCommand = new RelayCommand(() =>
        {
            // A manual refresh drops the user's earlier pick, so RefreshSources selects
            // automatically again.
            _quelleManuell = false;
            RefreshSources();
        }, () => !IsRunning);
        DemoCommand = new RelayCommand(ShowDemo);
        CopyReadbackCommand = new RelayCommand(CopyReadback, () => Latest?.HasReadback ?? false);
        NavigateCommand = new RelayCommand<string>(Navigate);
        OpenRecordingsCommand = new RelayCommand(OpenRecordings);
        OpenLinkCommand = new RelayCommand<string>(OpenLink);
        DismissErrorCommand = new RelayCommand(() => ErrorMessage = string.Empty);
        RedeemCommand = new AsyncRelayCommand(RedeemAsync, () => !string.IsNullOrWhiteSpace(RedeemCode));
        ReleaseDeviceCommand = new AsyncRelayCommand<string>(ReleaseDeviceAsync);
        RefreshLicenseCommand = new AsyncRelayCommand(RefreshLicenseAsync);
        HinweisVerstandenCommand = new RelayCommand(HinweisVerstanden);
        // Steps through UiStufen and stops at both ends. For example, index 6 (2.0) stays at 6 and
        // index 0 stays at 0.
        SkalaGroesserCommand = new RelayCommand(() => UiSkalaIndex = Math.Min(UiStufen.Length - 1, UiSkalaIndex + 1));
        SkalaKleinerCommand = new RelayCommand(() => UiSkalaIndex = Math.Max(0, UiSkalaIndex - 1));
        // 1.0 is UiStufen index 1, so UiSkalaIndex follows the reset.
        SkalaNormalCommand = new RelayCommand(() => UiSkala = 1.0);
        ReplayCommand = new RelayCommand<TransmissionViewModel>(Replay);
        ExportLogCommand = new RelayCommand(ExportiereProtokoll);
        ImportSimbriefCommand = new AsyncRelayCommand(ImportiereSimbriefAsync);
        UpdateInstallierenCommand = new AsyncRelayCommand(InstalliereUpdateAsync, () => !_updateLaeuft);
        DiscordRolleCommand = new RelayCommand(HoleDiscordRolle);

        InitialisiereFunk();
        InitialisiereOverlayUndClip();
        InitialisiereNetz();

        // Licence changes go through Dispatch before the lists are rebuilt. A text change rebuilds
        // them as well.
        LicenseGate.Geaendert += (_, _) => Dispatch(AktualisiereLizenz);
        Texts.Current.PropertyChanged += (_, _) => AktualisiereLizenz();
        AktualisiereLizenz();

        // These properties compose their text from Texts.Current, so a language change has to
        // re-announce them.
        Texts.Current.PropertyChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(CallsignDisplay));
            OnPropertyChanged(nameof(SpokenCallsignDisplay));
            OnPropertyChanged(nameof(StartStopCaption));
            OnPropertyChanged(nameof(ComputeLocation));
            OnPropertyChanged(nameof(ClientDisplay));
            OnPropertyChanged(nameof(FrequencyDisplay));
            OnPropertyChanged(nameof(UpdateHinweis));
            OnPropertyChanged(nameof(UpdateBandText));
            OnPropertyChanged(nameof(RechenartText));
        };

        TransmissionsView = CollectionViewSource.GetDefaultView(Transmissions);
        // The two filters combine. ControllerOnly hides the pilot's own transmissions, and
        // MineOnly keeps only those addressed to us. Both setters call Refresh because the filter
        // reads the fields only when it is re-run.
        TransmissionsView.Filter = item =>
            item is TransmissionViewModel t &&
            (!_controllerOnly || !t.IsFromPilot) &&
            (!_mineOnly || t.IsForUs);
        Transmissions.CollectionChanged += OnTransmissionsChanged;

        // Status and level updates go through Dispatch because they set bound properties.
        _service.TransmissionReceived += OnTransmissionReceived;
        _service.StatusChanged += (_, text) => Dispatch(() => Status = text);
        _service.LevelChanged += (_, level) => Dispatch(() => Level = level);

        // While this is set, MerkeFlugdaten, SpeichereDarstellung and SpeichereTonquelle return
        // without saving. LadeGeraete sets its field directly and saves nothing either.
        _ladenLaeuft = true;
        _geraetemodus = _einstellungen.IstGeraetemodus;
        if (_geraetemodus)
            LadeGeraete();

        // An unparsable or missing stored level falls back to the enum's default value.
        _leistung = Enum.TryParse<Leistungsstufe>(_einstellungen.Leistung, out var l)
            ? l : default;
        _zeigeCompactHinweis = !_einstellungen.HinweisGesehen;
        _uiSkala = _einstellungen.UiSkala;
        _readbackSkala = _einstellungen.ReadbackSkala;

        _callsign = _einstellungen.Rufzeichen.Trim();
        // A stored spoken form takes precedence. An empty one is derived from the written
        // callsign, which matches MerkeFlugdaten storing only spellings that differ from the
        // derived form.
        _spokenCallsign = _einstellungen.RufzeichenGesprochen.Trim().Length > 0
            ? _einstellungen.RufzeichenGesprochen.Trim()
            : CallsignResolver.ToSpoken(_callsign);
        // A callsign that only comes from the saved settings may still be replaced by one read
        // from a client window title in TryDetectCallsign.
        _rufzeichenNurGemerkt = _callsign.Length > 0;
        _departure = _einstellungen.Von.Trim();
        _arrival = _einstellungen.Nach.Trim();
        _serverUrl = _einstellungen.Server.Trim();
        _simbriefName = _einstellungen.SimbriefName.Trim();
        _ladenLaeuft = false;

        // Pushes the loaded callsign and airports into the service before the first source scan,
        // which may detect a callsign and choose a network.
        UpdateContext();
        RefreshSources();
    }

    public ICollectionView TransmissionsView { get; }

    public ObservableCollection<AudioSourceProcess> Sources { get; } = new();
    public ObservableCollection<TransmissionViewModel> Transmissions { get; } = new();
    public ObservableCollection<AusgabeGeraet> Ausgabegeraete { get; } = new();
    public ObservableCollection<ProduktZeile> LicenseProducts { get; } = new();
    public ObservableCollection<GeraetZeile> LicenseDevices { get; } = new();
    public ObservableCollection<MikrofonEintrag> Mikrofone { get; } = new();
    public ObservableCollection<NetzLotse> NetzLotsen { get; } = new();

    public IAsyncRelayCommand StartStopCommand { get; }
    public IRelayCommand RefreshSourcesCommand { get; }
    public IRelayCommand DemoCommand { get; }
    public IRelayCommand CopyReadbackCommand { get; }
    public IRelayCommand<TransmissionViewModel> ReplayCommand { get; }
    public IRelayCommand ExportLogCommand { get; }
    public IRelayCommand<string> NavigateCommand { get; }
    public IRelayCommand OpenRecordingsCommand { get; }
    public IRelayCommand<string> OpenLinkCommand { get; }
    public IRelayCommand DismissErrorCommand { get; }

    private Seite _selectedPage;
    /// <summary>
    /// Page switches have side effects. Leaving settings saves the flight data and re-announces the
    /// first-call suggestion. Entering settings starts a simulator check without awaiting it. The
    /// academy is told when it is entered or left.
    /// </summary>
    public Seite SelectedPage
    {
        get => _selectedPage;
        set
        {
            var alte = _selectedPage;
            if (!SetProperty(ref _selectedPage, value))
                return;
            if (alte == Seite.Einstellungen)
            {
                MerkeFlugdaten();
                OnPropertyChanged(nameof(ErsterFunkspruch));
                OnPropertyChanged(nameof(HatErsterFunkspruch));
            }
            if (value == Seite.Einstellungen)
                PruefeSimAsync();
            if (alte == Seite.Academy) Academy.Verlassen();
            else if (value == Seite.Academy) Academy.Betreten();
        }
    }

    public AcademyViewModel Academy { get; }

    private bool _controllerOnly;
    public bool ControllerOnly
    {
        get => _controllerOnly;
        // The view's filter lambda reads _controllerOnly only on a refresh, so a change must call
        // Refresh.
        set { if (SetProperty(ref _controllerOnly, value)) TransmissionsView.Refresh(); }
    }

    private bool _mineOnly;
    public bool MineOnly
    {
        get => _mineOnly;
        set { if (SetProperty(ref _mineOnly, value)) TransmissionsView.Refresh(); }
    }

    private bool _isCompact;
    public bool IsCompact
    {
        get => _isCompact;
        set
        {
            // ShowFull, ShowNoClient and ShowCallsignHint depend on this flag and are
            // re-announced. Turning compact mode on also sets SelectedPage to Live, which runs
            // that setter's side effects, such as saving flight data when leaving settings.
            if (!SetProperty(ref _isCompact, value)) return;
            OnPropertyChanged(nameof(ShowFull));
            OnPropertyChanged(nameof(ShowNoClient));
            OnPropertyChanged(nameof(ShowCallsignHint));
            if (value) SelectedPage = Seite.Live;
        }
    }
    public bool ShowFull => !_isCompact;

    private bool _keepOnTop;
    public bool KeepOnTop { get => _keepOnTop; set => SetProperty(ref _keepOnTop, value); }

    /// <summary>
    /// There is no backing field, so RaiseCommandStates announces this and its dependents after
    /// every start or stop.
    /// </summary>
    public bool IsRunning => _service.IsRunning;
    public bool ShowSetup => !IsRunning;
    public bool IsStarting => _isBusy;

    public string StartStopCaption => Texts.Current[IsRunning ? "Stopp" : "Mithoeren"];
    public AudioSourceProcess? SelectedSource
    {
        get => _selectedSource;
        // Only user choices mark the source as manual. RefreshSources sets _automatischeWahl
        // around its own assignment so that its pick does not.
        set { if (SetProperty(ref _selectedSource, value) && !_automatischeWahl) _quelleManuell = true; }
    }

    private bool _geraetemodus;
    public bool Geraetemodus
    {
        get => _geraetemodus;
        set
        {
            if (!SetProperty(ref _geraetemodus, value)) return;
            // Entering device mode reloads the output device list. Both directions persist the
            // mode through SpeichereTonquelle.
            if (value) LadeGeraete();
            SpeichereTonquelle();
        }
    }

    private AusgabeGeraet? _ausgewaehltesGeraet;
    public AusgabeGeraet? AusgewaehltesGeraet
    {
        get => _ausgewaehltesGeraet;
        // Persists the chosen device id with the current mode.
        set { if (SetProperty(ref _ausgewaehltesGeraet, value)) SpeichereTonquelle(); }
    }

    private Leistungsstufe _leistung;
    /// <summary>Die Leistungsstufe als Zahl (0–2), damit der Wähler ein Schieber sein kann.</summary>
    public int LeistungIndex
    {
        get => (int)_leistung;
        set
        {
            // Out-of-range input is clamped, so 5 becomes 2 and -1 becomes 0. An unchanged level
            // returns before notifying or saving.
            var neu = (Leistungsstufe)Math.Clamp(value, 0, 2);
            if (neu == _leistung) return;
            _leistung = neu;
            OnPropertyChanged(nameof(LeistungIndex));
            // Saving is skipped while the constructor loads the settings.
            if (!_ladenLaeuft)
            {
                _einstellungen.Leistung = _leistung.ToString();
                _einstellungen.Speichern();
            }
        }
    }

    /// <summary>
    /// Vulkan and Cuda count as graphics card and Cpu as processor. Any other stored value,
    /// including an empty one, shows the unknown text.
    /// </summary>
    public string RechenartText => _einstellungen.LetzteRechenart switch
    {
        "Vulkan" or "Cuda" => Texts.Current["RechenartGpu"],
        "Cpu" => Texts.Current["RechenartCpu"],
        _ => Texts.Current["RechenartUnbekannt"],
    };

    private bool _zeigeCompactHinweis;

    /// <summary>Einmaliger Hinweis im kompakten Modus.</summary>
    public bool ZeigeCompactHinweis
    {
        get => _zeigeCompactHinweis;
        private set => SetProperty(ref _zeigeCompactHinweis, value);
    }

    public IRelayCommand HinweisVerstandenCommand { get; }

    /// <summary>
    /// Hides the compact-mode hint and records that it was seen, so the constructor starts with it
    /// hidden next time.
    /// </summary>
    private void HinweisVerstanden()
    {
        ZeigeCompactHinweis = false;
        _einstellungen.HinweisGesehen = true;
        _einstellungen.Speichern();
    }

    /// <summary>
    /// Ordered steps for the larger/smaller commands. The UiSkala setter itself accepts any value
    /// from 0.75 to 2.5.
    /// </summary>
    private static readonly double[] UiStufen = { 0.9, 1.0, 1.15, 1.25, 1.5, 1.75, 2.0 };

    /// <summary>
    /// Readback steps. The ReadbackSkala setter clamps to 0.8–2.0, while the steps start at 1.0.
    /// </summary>
    private static readonly double[] ReadbackStufen = { 1.0, 1.15, 1.25, 1.5, 1.75, 2.0 };

    public IRelayCommand SkalaGroesserCommand { get; }
    public IRelayCommand SkalaKleinerCommand { get; }
    public IRelayCommand SkalaNormalCommand { get; }

    private double _uiSkala = 1.0;

    public double UiSkala
    {
        get => _uiSkala;
        private set
        {
            // Clamping happens before the comparison, so 3.0 becomes 2.5 and is announced and
            // saved only if it differs from the current value.
            if (SetProperty(ref _uiSkala, Math.Clamp(value, 0.75, 2.5)))
            {
                OnPropertyChanged(nameof(UiSkalaIndex));
                SpeichereDarstellung();
            }
        }
    }

    /// <summary>
    /// Reports the step nearest the stored scale, so a saved value between steps still selects one.
    /// Writing an index sets that step's exact value.
    /// </summary>
    public int UiSkalaIndex
    {
        get => NaechsterIndex(UiStufen, _uiSkala);
        set => UiSkala = UiStufen[Math.Clamp(value, 0, UiStufen.Length - 1)];
    }

    private double _readbackSkala = 1.0;

    public double ReadbackSkala
    {
        get => _readbackSkala;
        private set
        {
            // Clamped before comparison, like UiSkala. The two font sizes depend on this value and
            // are re-announced with it.
            if (SetProperty(ref _readbackSkala, Math.Clamp(value, 0.8, 2.0)))
            {
                OnPropertyChanged(nameof(ReadbackSkalaIndex));
                OnPropertyChanged(nameof(ReadbackFontSize));
                OnPropertyChanged(nameof(ReadbackFontSizeCompact));
                SpeichereDarstellung();
            }
        }
    }

    public int ReadbackSkalaIndex
    {
        get => NaechsterIndex(ReadbackStufen, _readbackSkala);
        set => ReadbackSkala = ReadbackStufen[Math.Clamp(value, 0, ReadbackStufen.Length - 1)];
    }

    /// <summary>
    /// Both sizes scale with the readback factor. For example, 1.5 gives 42 and 31.5.
    /// </summary>
    public double ReadbackFontSize => 28.0 * _readbackSkala;
    public double ReadbackFontSizeCompact => 21.0 * _readbackSkala;

    /// <summary>
    /// Linear search for the step closest to wert, and the strict comparison keeps the earlier step
    /// on a tie. With UiStufen and 1.3, the distances are 0.4, 0.3, 0.15, 0.05 and 0.2, so index 3
    /// (1.25) is returned.
    /// </summary>
    private static int NaechsterIndex(double[] stufen, double wert)
    {
        int besserer = 0;
        double besterAbstand = double.MaxValue;
        for (int i = 0; i < stufen.Length; i++)
        {
            double d = Math.Abs(stufen[i] - wert);
            if (d < besterAbstand) { besterAbstand = d; besserer = i; }
        }
        return besserer;
    }

    /// <summary>
    /// Saves both scales together. Returns early while the constructor loads.
    /// </summary>
    private void SpeichereDarstellung()
    {
        if (_ladenLaeuft) return;
        _einstellungen.UiSkala = _uiSkala;
        _einstellungen.ReadbackSkala = _readbackSkala;
        _einstellungen.Speichern();
    }

    /// <summary>
    /// Until MerkeRechenart has stored Vulkan or Cuda, StartOrStopAsync passes false to
    /// Leistungswahl.Modell.
    /// </summary>
    private bool GrafikkarteBekannt =>
        _einstellungen.LetzteRechenart is "Vulkan" or "Cuda";

    /// <summary>
    /// Called after a successful start. Records the runtime WhisperRuntimeSelector reports as
    /// loaded, but saves only when it is non-empty and different from the stored one.
    /// </summary>
    private void MerkeRechenart()
    {
        var loaded = WhisperRuntimeSelector.LoadedRuntime;
        if (string.IsNullOrEmpty(loaded) || loaded == _einstellungen.LetzteRechenart)
            return;
        _einstellungen.LetzteRechenart = loaded;
        _einstellungen.Speichern();
        OnPropertyChanged(nameof(RechenartText));
    }

    /// <summary>Ist gerade ein Client erkannt?</summary>
    public bool HasClient => _clientName.Length > 0;
    /// <summary>
    /// The no-client banner is hidden while listening and in compact mode.
    /// </summary>
    public bool ShowNoClient => !HasClient && !IsRunning && !IsCompact;

    /// <summary>Der blaue Rufzeichen-Hinweis: nur sinnvoll, wenn noch kein Rufzeichen da ist.</summary>
    public bool ShowCallsignHint => !HasCallsign && !IsCompact;

    /// <summary>
    /// _clientName is set by RefreshSources from the first detected pilot client.
    /// </summary>
    public string ClientDisplay => HasClient ? _clientName : Texts.Current["KeinClientKurz"];

    private TransmissionViewModel? _latest;
    public TransmissionViewModel? Latest
    {
        get => _latest;
        // Copying the readback depends on Latest, so the command's state is re-queried on each
        // change.
        private set { if (SetProperty(ref _latest, value)) CopyReadbackCommand.NotifyCanExecuteChanged(); }
    }

    public bool HasTransmissions => Transmissions.Count > 0;
    public bool ShowEmptyFeed => !HasTransmissions && !IsStarting;
    /// <summary>
    /// Shows a dash until a transmission for us carries an assigned frequency.
    /// </summary>
    public string FrequencyDisplay => _lastFrequency.Length > 0 ? _lastFrequency : "—";

    /// <summary>
    /// Joins the letter, QNH and runways with " · ", skipping an empty QNH or runway text. Without
    /// ATIS data it shows a dash.
    /// </summary>
    public string AtisDisplay =>
        _atis is { } a
            ? string.Join(" · ", new[] { a.Kennung.ToString(), a.Qnh, a.Pisten }.Where(t => t.Length > 0))
            : "—";

    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        private set => SetProperty(ref _errorMessage, value);
    }

    public bool JustCopied
    {
        get => _justCopied;
        private set => SetProperty(ref _justCopied, value);
    }

    public string Callsign
    {
        get => _callsign;
        set
        {
            // Any change clears the remembered-only flag and replaces the spoken form with the
            // derived one. This includes a change from TryDetectCallsign, a SimBrief import or the
            // user, so a custom spelling is lost. UpdateContext then pushes the new values to the
            // service.
            if (!SetProperty(ref _callsign, value)) return;
            _rufzeichenNurGemerkt = false;
            SpokenCallsign = CallsignResolver.ToSpoken(value);
            OnPropertyChanged(nameof(CallsignDisplay));
            UpdateContext();
        }
    }

    public string SpokenCallsign
    {
        get => _spokenCallsign;
        set
        {
            // A direct edit of the spoken form keeps the written callsign and only refreshes the
            // context.
            if (SetProperty(ref _spokenCallsign, value))
            {
                OnPropertyChanged(nameof(SpokenCallsignDisplay));
                UpdateContext();
            }
        }
    }

    public string CallsignDisplay =>
        !string.IsNullOrWhiteSpace(Callsign) ? Callsign.ToUpperInvariant() : Texts.Current["RufzeichenFrage"];

    public string SpokenCallsignDisplay =>
        !string.IsNullOrWhiteSpace(SpokenCallsign) ? SpokenCallsign : Texts.Current["RufzeichenHinweis"];

    public bool HasCallsign => !string.IsNullOrWhiteSpace(Callsign);

    public string Departure
    {
        get => _departure;
        // Each airport change rebuilds the context, which may drop plan details in BuildContext
        // when the airports no longer match the plan.
        set { if (SetProperty(ref _departure, value)) UpdateContext(); }
    }

    public string Arrival
    {
        get => _arrival;
        set { if (SetProperty(ref _arrival, value)) UpdateContext(); }
    }

    public string SimbriefName
    {
        get => _simbriefName;
        set => SetProperty(ref _simbriefName, value);
    }

    public string SimbriefStatus
    {
        get => _simbriefStatus;
        private set => SetProperty(ref _simbriefStatus, value);
    }

    public bool SimbriefIstFehler
    {
        get => _simbriefFehler;
        private set => SetProperty(ref _simbriefFehler, value);
    }

    public IAsyncRelayCommand ImportSimbriefCommand { get; }

    /// <summary>
    /// Loads the SimBrief plan for SimbriefName. The callsign is replaced only when the plan
    /// carries one, while departure and arrival are always taken, even when empty. The plan is kept
    /// in _plan so BuildContext can add names, route and type while the airports still match. Only
    /// SimbriefFehler, HTTP and cancellation errors are turned into a status text.
    /// </summary>
    private async Task ImportiereSimbriefAsync()
    {
        if (string.IsNullOrWhiteSpace(SimbriefName))
        {
            SimbriefIstFehler = true;
            SimbriefStatus = Texts.Current["SimbriefFehltName"];
            return;
        }
        SimbriefIstFehler = false;
        SimbriefStatus = Texts.Current["SimbriefLaedt"];
        try
        {
            var plan = await SimbriefAbruf.LadeAsync(SimbriefName, CancellationToken.None);
            _plan = plan;
            if (plan.Callsign.Length > 0)
                Callsign = plan.Callsign;
            Departure = plan.Departure;
            Arrival = plan.Arrival;
            // Needed because the Departure and Arrival setters skip UpdateContext when the
            // airports are unchanged. Without it, a new plan for the same airports would not reach
            // the service.
            UpdateContext();
            // Persists the imported callsign and airports immediately rather than waiting for a
            // page change or shutdown.
            MerkeFlugdaten();
            SimbriefStatus = Texts.Fill("SimbriefOk",
                plan.Callsign.Length > 0 ? plan.Callsign : "—",
                plan.Departure.Length > 0 ? plan.Departure : "—",
                plan.Arrival.Length > 0 ? plan.Arrival : "—",
                plan.Route.Count);
        }
        catch (SimbriefFehler ex)
        {
            SimbriefIstFehler = true;
            SimbriefStatus = Texts.Fill("SimbriefFehler", ex.Message);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            SimbriefIstFehler = true;
            SimbriefStatus = Texts.Current["SimbriefNichtErreichbar"];
        }
    }

    public string ServerUrl
    {
        get => _serverUrl;
        set { if (SetProperty(ref _serverUrl, value)) OnPropertyChanged(nameof(ComputeLocation)); }
    }

    /// <summary>
    /// Any non-blank server address means recognition runs on that server, and an empty one means
    /// local.
    /// </summary>
    public string ComputeLocation =>
        ServerUrl.Trim().Length > 0 ? Texts.Current["OrtServer"] : Texts.Current["OrtLokal"];

    public bool HasUpdate => LicenseGate.NeuereFassung.Length > 0;

    /// <summary>
    /// Fills the update text with the newer version first and the running version second.
    /// </summary>
    public string UpdateHinweis =>
        HasUpdate
            ? string.Format(Texts.Current["UpdateDa"], LicenseGate.NeuereFassung, LicenseGate.Version)
            : string.Empty;

    public string Version => LicenseGate.Version;

    public IAsyncRelayCommand UpdateInstallierenCommand { get; }

    public string UpdateStatus
    {
        get => _updateStatus;
        private set { if (SetProperty(ref _updateStatus, value)) OnPropertyChanged(nameof(UpdateBandText)); }
    }

    /// <summary>
    /// A running or failed update's own status replaces the plain "update available" hint.
    /// </summary>
    public string UpdateBandText => UpdateStatus.Length > 0 ? UpdateStatus : UpdateHinweis;

    public bool UpdateFehlgeschlagen
    {
        get => _updateFehlgeschlagen;
        private set => SetProperty(ref _updateFehlgeschlagen, value);
    }

    /// <summary>
    /// Downloads and installs the newer version. It refuses while listening. It opens the download
    /// page instead when the program cannot replace itself. Flight data are saved before the
    /// installer starts, and the main window is closed 800 ms later.
    /// </summary>
    private async Task InstalliereUpdateAsync()
    {
        string fassung = LicenseGate.NeuereFassung;
        if (fassung.Length == 0)
            return;
        if (IsRunning)
        {
            UpdateStatus = Texts.Current["UpdateLaeuftNoch"];
            return;
        }
        if (!Aktualisierer.KannSelbstAktualisieren)
        {
            UpdateFehlgeschlagen = true;
            UpdateStatus = Texts.Fill("UpdateFehler", Texts.Current["UpdateOrdnerGeschuetzt"]);
            OpenLink(DownloadUrl);
            return;
        }

        _updateLaeuft = true;
        // _updateLaeuft disables the command until the finally block clears it again.
        UpdateInstallierenCommand.NotifyCanExecuteChanged();
        UpdateFehlgeschlagen = false;
        try
        {
            var fortschritt = new Progress<double>(anteil =>
                UpdateStatus = Texts.Fill("UpdateLaedt", fassung, anteil.ToString("P0")));
            UpdateStatus = Texts.Fill("UpdateLaedt", fassung, string.Empty);
            string datei = await Aktualisierer.LadeAsync(App.LicenceServer, fassung, fortschritt, CancellationToken.None);
            UpdateStatus = Texts.Fill("UpdateFertig", fassung);
            MerkeFlugdaten();
            Aktualisierer.Installiere(datei);
            await Task.Delay(800);
            Application.Current.MainWindow?.Close();
        }
        catch (Exception ex) when (ex is AktualisierungsFehler or IOException or UnauthorizedAccessException
                                       or HttpRequestException or TaskCanceledException or Win32Exception)
        {
            UpdateFehlgeschlagen = true;
            // Ends the message with exactly one period, so both "Timeout" and "Timeout." become
            // "Timeout.".
            UpdateStatus = Texts.Fill("UpdateFehler", ex.Message.TrimEnd('.') + ".");
        }
        finally
        {
            _updateLaeuft = false;
            UpdateInstallierenCommand.NotifyCanExecuteChanged();
        }
    }

    public string DownloadUrl => new Uri(App.LicenceServer, "/download").AbsoluteUri;
    public string ShopUrl => new Uri(App.LicenceServer, "/#price").AbsoluteUri;

    public IRelayCommand DiscordRolleCommand { get; }

    /// <summary>
    /// Copies the stored licence key to the clipboard when there is one, then opens the Discord
    /// page in either case. A COMException from the clipboard only skips the confirmation message.
    /// </summary>
    private void HoleDiscordRolle()
    {
        string schluessel = new LicenseGate(App.LicenceServer, null).LoadKey();
        if (schluessel.Length > 0)
        {
            try
            {
                Clipboard.SetText(schluessel);
                LicenseMessage = Texts.Current["DiscordSchluesselKopiert"];
                LicenseMessageIsError = false;
            }
            catch (COMException)
            {
            }
        }
        OpenLink(new Uri(App.LicenceServer, "/discord").AbsoluteUri);
    }

    public IAsyncRelayCommand RedeemCommand { get; }
    public IAsyncRelayCommand<string> ReleaseDeviceCommand { get; }
    public IAsyncRelayCommand RefreshLicenseCommand { get; }

    /// <summary>
    /// Falls back to 2 devices when no licence data is loaded.
    /// </summary>
    public string DevicesText =>
        string.Format(Texts.Current["GeraeteText"], LicenseGate.Aktuell?.MaxDevices ?? 2);

    public bool HasDevices => LicenseDevices.Count > 0;

    /// <summary>
    /// Shown only while the licence gate is offline and has cached data, with that data's expiry
    /// date.
    /// </summary>
    public string OfflineHinweis =>
        LicenseGate.IstOffline && LicenseGate.Aktuell is { } daten
            ? string.Format(Texts.Current["OfflineHinweis"], LizenzAnzeige.Datum(daten.ValidUntil))
            : string.Empty;

    public string PassErinnerung => LizenzAnzeige.Erinnerung(LicenseGate.Aktuell, DateTime.UtcNow);

    public string RedeemCode
    {
        get => _redeemCode;
        set { if (SetProperty(ref _redeemCode, value)) RedeemCommand.NotifyCanExecuteChanged(); }
    }

    public string LicenseMessage
    {
        get => _licenseMessage;
        private set => SetProperty(ref _licenseMessage, value);
    }

    public bool LicenseMessageIsError
    {
        get => _licenseMessageIsError;
        private set => SetProperty(ref _licenseMessageIsError, value);
    }

    /// <summary>
    /// Reads the stored key anew on each access. It masks every dash-separated group except the
    /// first and last with bullets of equal length, so "AAAA-BBBB-CCCC-DDDD" shows as
    /// "AAAA-••••-••••-DDDD". Fewer than three groups, including an empty key, show a dash.
    /// </summary>
    public string LicenseKeyShown
    {
        get
        {
            string schluessel = new LicenseGate(App.LicenceServer, null).LoadKey();
            string[] gruppen = schluessel.Split('-');
            if (gruppen.Length < 3)
                return "—";
            return string.Join('-', gruppen.Select((g, i) =>
                i == 0 || i == gruppen.Length - 1 ? g : new string('•', g.Length)));
        }
    }

    private double _level;
    /// <summary>
    /// The incoming value passes through _meter.Update, and that result is what gets compared and
    /// stored.
    /// </summary>
    public double Level { get => _level; private set => SetProperty(ref _level, _meter.Update(value)); }

    private readonly LiveAtcService _service = new();
    private readonly LevelMeter _meter = new();
    private readonly Wiedergabe _wiedergabe = new();

    /// <summary>
    /// Loaded once and shared by every setting property. Each setter changes a field and calls
    /// Speichern itself.
    /// </summary>
    private readonly Einstellungen _einstellungen = Einstellungen.Laden();
    private readonly PilotMikrofon _mikro = new();
    private string _status = Texts.Current["Bereit"];
    private string _callsign = string.Empty;
    private string _spokenCallsign = string.Empty;
    private string _departure = string.Empty;
    private string _arrival = string.Empty;
    private string _serverUrl = string.Empty;
    private string _lastFrequency = string.Empty;
    private string _errorMessage = string.Empty;
    private string _clientName = string.Empty;
    private string _redeemCode = string.Empty;
    private AudioSourceProcess? _selectedSource;
    /// <summary>
    /// True after the user picks a source, which makes StartOrStopAsync and RefreshSources keep
    /// that pick.
    /// </summary>
    private bool _quelleManuell;
    /// <summary>
    /// Set only inside RefreshSources so that its own SelectedSource assignment is not taken as a
    /// user choice.
    /// </summary>
    private bool _automatischeWahl;
    private string _simStatus = string.Empty;
    /// <summary>
    /// Guard for the save helpers while the constructor copies settings into fields.
    /// </summary>
    private bool _ladenLaeuft;
    private bool _isBusy;
    private bool _justCopied;
    private string _licenseMessage = string.Empty;
    private bool _licenseMessageIsError;
    private string _simbriefName = string.Empty;
    private string _simbriefStatus = string.Empty;
    /// <summary>
    /// True while the callsign comes only from saved settings. TryDetectCallsign may then replace
    /// it with one read from a window title.
    /// </summary>
    private bool _rufzeichenNurGemerkt;
    private bool _simbriefFehler;
    /// <summary>
    /// Flight plan from SimBrief, or one built from network data in Uebernimm. BuildContext uses it
    /// only while its airports match.
    /// </summary>
    private SimbriefPlan? _plan;
    private AtisInfo? _atis;
    private bool _updateLaeuft;
    private bool _updateFehlgeschlagen;
    private MikrofonEintrag? _mikrofon;
    private NetzStand? _netzStand;
    /// <summary>
    /// Prevents overlapping network loads when the timer, a callsign change and a network switch
    /// coincide.
    /// </summary>
    private bool _netzLaedt;
    private string _updateStatus = string.Empty;
    private AnrufHinweis? _hinweis;
    /// <summary>
    /// The single transmission whose property changes forward to the overlay and close the alert
    /// popup.
    /// </summary>
    private TransmissionViewModel? _beobachtet;
    private bool _clipLaeuft;
    private bool _overlayKopiert;
    private readonly StreamOverlay _overlay = new();
    private readonly NetzDienst _netz = new();
    private readonly DispatcherTimer _netzUhr = new() { Interval = NetzTakt };
    /// <summary>
    /// Controllers considered relevant for the current flight. GleicheFrequenzAb reads this off the
    /// UI thread.
    /// </summary>
    private IReadOnlyList<NetzLotse> _netzRelevant = Array.Empty<NetzLotse>();
    private string _netzStatus = string.Empty;
    /// <summary>
    /// Departure, arrival and route of the last applied network flight plan, so the same plan is
    /// applied only once.
    /// </summary>
    private string _letzterNetzPlan = string.Empty;

    /// <summary>
    /// Every 4 s the first-call text of a recent frequency change is refreshed with simulator
    /// state.
    /// </summary>
    private readonly DispatcherTimer _erstrufTakt = new() { Interval = TimeSpan.FromSeconds(4) };

    /// <summary>
    /// Saves the flight data before anything is disposed. The live service is disposed last.
    /// </summary>
    public void Shutdown()
    {
        MerkeFlugdaten();
        _mikro.Dispose();
        _overlay.Dispose();
        _netz.Dispose();
        _hinweis?.Close();
        _wiedergabe.Dispose();
        Academy.Dispose();
        _service.Dispose();
    }

    /// <summary>
    /// Stores callsign and airport codes trimmed and upper-cased. The spoken callsign is stored
    /// empty when it equals the derived form, ignoring case, so only a custom spelling survives a
    /// restart.
    /// </summary>
    private void MerkeFlugdaten()
    {
        if (_ladenLaeuft) return;
        string rufzeichen = Callsign.Trim().ToUpperInvariant();
        string gesprochen = SpokenCallsign.Trim();
        _einstellungen.Rufzeichen = rufzeichen;
        _einstellungen.RufzeichenGesprochen =
            string.Equals(gesprochen, CallsignResolver.ToSpoken(rufzeichen), StringComparison.OrdinalIgnoreCase)
                ? string.Empty
                : gesprochen;
        _einstellungen.Von = Departure.Trim().ToUpperInvariant();
        _einstellungen.Nach = Arrival.Trim().ToUpperInvariant();
        _einstellungen.Server = ServerUrl.Trim();
        _einstellungen.SimbriefName = SimbriefName.Trim();
        _einstellungen.Speichern();
    }

    /// <summary>
    /// Stopping ends the microphone, the service and the meter. Starting checks a source (unless in
    /// device mode), then the licence, then the optional server address. It then starts the service
    /// with the model and thread count chosen from the performance level, and finally the
    /// microphone.
    /// </summary>
    private async Task StartOrStopAsync()
    {
        if (IsRunning)
        {
            _mikro.Stoppe();
            _service.Stop();
            _meter.Reset();
            Level = 0;
            RaiseCommandStates();
            return;
        }

        if (!Geraetemodus)
        {
            // Unless the user picked a source, the list is rescanned so the start uses the current
            // processes.
            if (!_quelleManuell)
                RefreshSources();
            if (SelectedSource is null)
            {
                Status = Texts.Current["KeineQuelle"];
                ErrorMessage = Texts.Current["KeineQuelle"];
                return;
            }
        }

        // The licence check runs before _isBusy is set. A refused start therefore leaves the
        // command enabled and switches to the licence page.
        if (!Lizenzwache.DarfLive())
        {
            SelectedPage = Seite.Lizenz;
            Status = Texts.Current["LizenzGesperrt"];
            ErrorMessage = Status;
            return;
        }

        _isBusy = true;
        ErrorMessage = string.Empty;
        RaiseCommandStates();
        MerkeFlugdaten();
        try
        {
            UpdateContext();
            string server = ServerUrl.Trim();
            // An empty server field means a null ServerAddress. Text that is not an absolute URL
            // ends the start with an error showing the entered text.
            if (server.Length > 0)
            {
                if (!Uri.TryCreate(server, UriKind.Absolute, out var adresse))
                {
                    Status = Texts.Current["ServerUnverstaendlich"] + " " + server;
                    ErrorMessage = Status;
                    return;
                }
                _service.ServerAddress = adresse;
            }
            else
            {
                _service.ServerAddress = null;
            }

            // Reports without a known fraction are ignored. Others are dispatched as a percentage,
            // for example 0.5 shows 50 percent.
            var fortschritt = new Progress<ModelDownloadProgress>(p =>
            {
                if (p.Fraction is { } fraction)
                    Dispatch(() => Status = $"{Texts.Current["LadeModell"]} {fraction:P0}");
            });
            // Model and thread count both come from the chosen level. The model choice also
            // depends on whether a graphics-card runtime was remembered.
            var modell = Leistungswahl.Modell(_leistung, GrafikkarteBekannt);
            int threads = Leistungswahl.Threads(_leistung);

            if (Geraetemodus)
            {
                var geraet = AusgewaehltesGeraet;
                // Device mode captures system-wide through SystemWideId. With no device chosen,
                // the name falls back to a generic text and the id to null.
                await _service.StartAsync(AudioSourceProcess.SystemWideId, modell, fortschritt, CancellationToken.None,
                    geraet?.Name ?? Texts.Current["TonquelleGeraet"], geraet?.Id, threads);
            }
            else
            {
                await _service.StartAsync(SelectedSource!.ProcessId, modell, fortschritt, CancellationToken.None,
                    SelectedSource.ProcessName, null, threads);
            }

            // Reached only after StartAsync returns. StarteOderStoppeMikro starts the microphone
            // only if IsRunning is now true and readback checking is on.
            MerkeRechenart();
            StarteOderStoppeMikro();
        }
        catch (Exception ex)
        {
            Status = Texts.Current["StartFehler"] + " " + ex.Message;
            ErrorMessage = Status;
        }
        finally
        {
            _isBusy = false;
            RaiseCommandStates();
        }
    }

    /// <summary>
    /// Rebuilds the source list and reselects. A manual pick survives if the same process id and
    /// name are still listed. Otherwise the first known pilot client is chosen, else the first
    /// entry, else null. The first detected client drives the status, callsign detection and
    /// network choice.
    /// </summary>
    private void RefreshSources()
    {
        var clients = PilotClientLocator.FindPilotClients();
        var quellen = PilotClientLocator.ListSources();

        // Marks the coming SelectedSource assignment as automatic. The finally block resets the
        // flag even if filling the list throws.
        _automatischeWahl = true;
        try
        {
            Sources.Clear();
            foreach (var quelle in quellen)
                Sources.Add(quelle);

            var bisher = _quelleManuell
                ? Sources.FirstOrDefault(s =>
                    s.ProcessId == _selectedSource?.ProcessId && s.ProcessName == _selectedSource?.ProcessName)
                : null;
            SelectedSource = bisher
                ?? Sources.FirstOrDefault(s => s.IsKnownPilotClient)
                ?? Sources.FirstOrDefault();
        }
        finally
        {
            _automatischeWahl = false;
        }

        // Only the first detected client is named. An empty name makes HasClient false.
        _clientName = clients.Count > 0 ? clients[0].ProcessName : string.Empty;
        OnPropertyChanged(nameof(HasClient));
        OnPropertyChanged(nameof(ShowNoClient));
        OnPropertyChanged(nameof(ClientDisplay));

        if (clients.Count == 0)
        {
            Status = Texts.Current["KeinClient"];
            return;
        }

        Status = clients[0].ProcessName + " " + Texts.Current["Gefunden"];
        TryDetectCallsign(clients);
        WaehleNetzNachClient(clients);
    }

    /// <summary>
    /// Keeps the current device by id, else the saved id, else the system default, else the first.
    /// The field is set directly, so nothing is saved, and the change is announced by hand.
    /// </summary>
    private void LadeGeraete()
    {
        string? vorher = _ausgewaehltesGeraet?.Id ?? _einstellungen.AudioGeraetId;
        Ausgabegeraete.Clear();
        foreach (var geraet in AudioRenderDevices.Liste())
            Ausgabegeraete.Add(geraet);
        _ausgewaehltesGeraet = Ausgabegeraete.FirstOrDefault(g => g.Id == vorher)
            ?? Ausgabegeraete.FirstOrDefault(g => g.IstStandard)
            ?? Ausgabegeraete.FirstOrDefault();
        OnPropertyChanged(nameof(AusgewaehltesGeraet));
    }

    /// <summary>
    /// Persists mode and device id together. An unselected device is stored as an empty id.
    /// </summary>
    private void SpeichereTonquelle()
    {
        if (_ladenLaeuft) return;
        _einstellungen.AudioModus = _geraetemodus ? Einstellungen.ModusGeraet : Einstellungen.ModusAuto;
        _einstellungen.AudioGeraetId = _ausgewaehltesGeraet?.Id ?? string.Empty;
        _einstellungen.Speichern();
    }

    /// <summary>
    /// Returns unless the callsign is empty or only remembered. Takes the first client whose window
    /// title yields a callsign. If that equals the current one, only the flag is cleared. Otherwise
    /// the Callsign setter applies it, which also clears the flag, so later scans leave a non-empty
    /// callsign alone.
    /// </summary>
    private void TryDetectCallsign(IReadOnlyList<AudioSourceProcess> clients)
    {
        if (!string.IsNullOrWhiteSpace(Callsign) && !_rufzeichenNurGemerkt)
            return;

        foreach (var client in clients)
        {
            string? erkannt = CallsignResolver.ExtractFromWindowTitle(client.WindowTitle);
            if (erkannt is null)
                continue;
            if (string.Equals(erkannt, Callsign, StringComparison.OrdinalIgnoreCase))
            {
                _rufzeichenNurGemerkt = false;
                return;
            }
            Callsign = erkannt;
            Status = $"{Texts.Current["Rufzeichen"]} {erkannt} — {client.ProcessName}";
            return;
        }
    }

    /// <summary>
    /// Builds a sample controller message for the current spoken callsign, or a built-in one when
    /// none is set, and parses it with the current context. It then feeds the result through the
    /// normal receive path with confidence 0.91, a length of 6.2 s and a null last argument.
    /// </summary>
    private void ShowDemo()
    {
        var context = BuildContext();
        string text = (string.IsNullOrWhiteSpace(context.SpokenCallsign) ? "Lufthansa four alpha bravo" : context.SpokenCallsign)
            + ", descend flight level one zero zero, reduce speed two five zero knots, contact Langen Radar one two eight decimal nine five";
        var parsed = new AtcTransmissionParser().Parse(text, context);
        OnTransmissionReceived(this, new LiveTransmission(DateTime.Now, text, 0.91f,
            TimeSpan.FromSeconds(6.2), TimeSpan.FromSeconds(0.2), parsed, null));
        Status = Texts.Current["ProbeLaeuft"];
    }

    /// <summary>
    /// The frequency correction and the view model are built on the calling thread, and only
    /// collection and property updates run through Dispatch. Every item is sent to the overlay.
    /// Only items for us become Latest and trigger sim tuning, the follow-up steps and the
    /// frequency display.
    /// </summary>
    private void OnTransmissionReceived(object? sender, LiveTransmission transmission)
    {
        var (spruch, hinweis) = GleicheFrequenzAb(transmission);
        var item = new TransmissionViewModel(spruch, BuildContext(), hinweis);
        Dispatch(() =>
        {
            // Newest first. With more than 200 entries, the oldest are removed from the end.
            Transmissions.Insert(0, item);
            while (Transmissions.Count > MaxLogEntries)
                Transmissions.RemoveAt(Transmissions.Count - 1);

            // Any transmission, not just ours, can replace the ATIS shown.
            if (AtisLeser.Lies(item.Text) is { } atis)
            {
                _atis = atis;
                OnPropertyChanged(nameof(AtisDisplay));
            }

            MeldeOverlay(item);
            if (!item.IsForUs)
                return;

            Latest = item;
            StelleAutomatisch(item);
            NachSpruchAnUns(item);
            // The displayed frequency changes only when this transmission assigned one.
            if (item.AssignedFrequency.Length > 0)
            {
                _lastFrequency = item.AssignedFrequency;
                OnPropertyChanged(nameof(FrequencyDisplay));
            }
        });
    }

    /// <summary>
    /// These properties are computed from Transmissions and must be re-announced on every insert or
    /// removal.
    /// </summary>
    private void OnTransmissionsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        OnPropertyChanged(nameof(ErsterFunkspruch));
        OnPropertyChanged(nameof(HatErsterFunkspruch));
        OnPropertyChanged(nameof(HasTransmissions));
        OnPropertyChanged(nameof(ShowEmptyFeed));
    }

    /// <summary>
    /// Without an argument, replays Latest or else the newest replayable item. Before playback, the
    /// service is asked to ignore input for the clip length plus 700 ms, so a 6.2 s clip gives 6.9
    /// s.
    /// </summary>
    private void Replay(TransmissionViewModel? spruch)
    {
        spruch ??= Latest ?? Transmissions.FirstOrDefault(t => t.CanReplay);
        string? pfad = spruch?.AudioPath;
        if (string.IsNullOrEmpty(pfad))
        {
            Status = Texts.Current["KeineAufnahme"];
            return;
        }
        // AudioPath was non-empty above, so spruch is known to be non-null here.
        _service.IgnoriereEingang(spruch!.AudioDuration + TimeSpan.FromMilliseconds(700));
        Status = _wiedergabe.Spiele(pfad) ? Texts.Current["SpieltAb"] : Texts.Current["KeineAufnahme"];
    }

    /// <summary>
    /// Suggests Documents\SolsaRen as the starting folder when it can be created, and otherwise the
    /// dialog opens in its default folder. Rows are written in collection order, newest first, as
    /// UTF-8 with a byte order mark. The saved file is then selected in Explorer, and a failure to
    /// launch Explorer is ignored.
    /// </summary>
    private void ExportiereProtokoll()
    {
        if (Transmissions.Count == 0)
        {
            Status = Texts.Current["ProtokollLeer"];
            return;
        }

        string ordner = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SolsaRen");
        var dialog = new SaveFileDialog
        {
            FileName = FlugProtokoll.Dateiname(Callsign.Trim().ToUpperInvariant(), DateTime.Now),
            DefaultExt = ".txt",
            Filter = "Text (*.txt)|*.txt",
            AddExtension = true,
        };
        try
        {
            Directory.CreateDirectory(ordner);
            dialog.InitialDirectory = ordner;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }

        if (dialog.ShowDialog() != true)
            return;

        string inhalt = FlugProtokoll.Erstelle(
            Transmissions.Select(t => new ProtokollZeile(t.Zeitpunkt, t.Text, t.Readback, t.IsForUs)),
            Callsign.Trim().ToUpperInvariant(),
            Departure.Trim().ToUpperInvariant(),
            Arrival.Trim().ToUpperInvariant(),
            Texts.Current.Language);
        try
        {
            File.WriteAllText(dialog.FileName, inhalt, new UTF8Encoding(true));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Status = Texts.Fill("ProtokollFehler", ex.Message);
            return;
        }

        Status = Texts.Fill("ProtokollGespeichert", dialog.FileName);
        try
        {
            // /select opens Explorer with the file highlighted. The path is quoted so spaces
            // survive.
            Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + dialog.FileName + "\"") { UseShellExecute = true });
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
        {
        }
    }

    /// <summary>
    /// async void so the command can show the copied state for 1.4 s. If Clipboard.SetText throws a
    /// COMException, nothing is shown.
    /// </summary>
    private async void CopyReadback()
    {
        if (Latest is not { HasReadback: true } spruch)
            return;
        try
        {
            Clipboard.SetText(spruch.Readback);
        }
        catch (COMException)
        {
            return;
        }
        JustCopied = true;
        await Task.Delay(1400);
        JustCopied = false;
    }

    private void Navigate(string? ziel)
    {
        // The page name must match a Seite member exactly, and anything else is ignored.
        if (Enum.TryParse<Seite>(ziel, out var seite))
            SelectedPage = seite;
    }

    private void OpenRecordings()
    {
        // Uses the running session's folder, or otherwise the recordings folder under local
        // application data. If creating or opening it fails, the path is shown in the status line
        // instead.
        string ordner = _service.SessionDirectory
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolsaRen", "recordings");
        try
        {
            Directory.CreateDirectory(ordner);
            Process.Start(new ProcessStartInfo(ordner) { UseShellExecute = true });
        }
        catch (Exception ex) when (ex is IOException or Win32Exception or UnauthorizedAccessException)
        {
            Status = ordner;
        }
    }

    /// <summary>
    /// Rebuilds both licence lists from the current licence data and re-announces every licence-
    /// and update-related text, since all of them read LicenseGate directly.
    /// </summary>
    private void AktualisiereLizenz()
    {
        var jetzt = DateTime.UtcNow;
        LicenseProducts.Clear();
        foreach (var produkt in LizenzAnzeige.Produkte(LicenseGate.Aktuell, jetzt))
            LicenseProducts.Add(produkt);
        LicenseDevices.Clear();
        foreach (var geraet in LizenzAnzeige.Geraete(LicenseGate.Aktuell))
            LicenseDevices.Add(geraet);
        OnPropertyChanged(nameof(HasDevices));
        OnPropertyChanged(nameof(DevicesText));
        OnPropertyChanged(nameof(OfflineHinweis));
        OnPropertyChanged(nameof(PassErinnerung));
        OnPropertyChanged(nameof(LicenseKeyShown));
        OnPropertyChanged(nameof(HasUpdate));
        OnPropertyChanged(nameof(UpdateHinweis));
        OnPropertyChanged(nameof(UpdateBandText));
    }

    /// <summary>
    /// The code field is cleared only on success, and the RedeemCode setter then disables the
    /// command again.
    /// </summary>
    private async Task RedeemAsync()
    {
        var antwort = await new LicenseGate(App.LicenceServer, null).LoeseEinAsync(RedeemCode, CancellationToken.None);
        LicenseMessage = LizenzAnzeige.EinloeseSatz(antwort.Status);
        LicenseMessageIsError = !antwort.IsOk;
        if (antwort.IsOk)
            RedeemCode = string.Empty;
    }

    private async Task ReleaseDeviceAsync(string? deviceId)
    {
        if (string.IsNullOrWhiteSpace(deviceId))
            return;
        var antwort = await new LicenseGate(App.LicenceServer, null).GibFreiAsync(deviceId, CancellationToken.None);
        // On failure the server's own message is shown, and on success a fixed confirmation.
        LicenseMessage = antwort.Ok ? Texts.Current["FreigabeOk"] : antwort.Message;
        LicenseMessageIsError = !antwort.Ok;
    }

    private async Task RefreshLicenseAsync()
    {
        var antwort = await new LicenseGate(App.LicenceServer, null).AktualisierenAsync(CancellationToken.None);
        // A valid licence clears any earlier message. An invalid one shows the returned message as
        // an error.
        LicenseMessage = antwort.IsValid ? string.Empty : antwort.Message;
        LicenseMessageIsError = !antwort.IsValid;
    }

    /// <summary>
    /// Only absolute URIs are opened. If the shell cannot open one, the address is shown in the
    /// status line instead.
    /// </summary>
    private void OpenLink(string? ziel)
    {
        if (!Uri.TryCreate(ziel, UriKind.Absolute, out var uri))
            return;
        try
        {
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
        {
            Status = uri.AbsoluteUri;
        }
    }

    /// <summary>
    /// Plan details are added only while the plan's departure and arrival match the fields,
    /// ignoring case. After the user changes either airport, names, route and type are left empty.
    /// </summary>
    private FlightContext BuildContext()
    {
        string von = Departure.Trim().ToUpperInvariant();
        string nach = Arrival.Trim().ToUpperInvariant();
        bool planPasst = _plan is { } plan
            && string.Equals(plan.Departure, von, StringComparison.OrdinalIgnoreCase)
            && string.Equals(plan.Arrival, nach, StringComparison.OrdinalIgnoreCase);
        return new FlightContext
        {
            Callsign = Callsign.Trim(),
            SpokenCallsign = SpokenCallsign.Trim(),
            Departure = von,
            Arrival = nach,
            DepartureName = planPasst ? _plan!.DepartureName : string.Empty,
            ArrivalName = planPasst ? _plan!.ArrivalName : string.Empty,
            Route = planPasst ? _plan!.Route : Array.Empty<string>(),
            AircraftType = planPasst ? _plan!.AircraftType : string.Empty,
        };
    }

    /// <summary>
    /// Every change to callsign or airports ends here, so the service always parses with current
    /// values.
    /// </summary>
    private void UpdateContext()
    {
        _service.Context = BuildContext();
        OnPropertyChanged(nameof(HasCallsign));
        OnPropertyChanged(nameof(ShowCallsignHint));
    }

    /// <summary>
    /// Announces everything that depends on IsRunning or _isBusy and re-queries both commands'
    /// enabled state.
    /// </summary>
    private void RaiseCommandStates()
    {
        OnPropertyChanged(nameof(IsRunning));
        OnPropertyChanged(nameof(ShowSetup));
        OnPropertyChanged(nameof(IsStarting));
        OnPropertyChanged(nameof(ShowEmptyFeed));
        OnPropertyChanged(nameof(ShowNoClient));
        OnPropertyChanged(nameof(StartStopCaption));
        StartStopCommand.NotifyCanExecuteChanged();
        RefreshSourcesCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Runs inline when there is no application or when already on the UI thread. Otherwise it
    /// queues the action with BeginInvoke and returns without waiting, so callers cannot rely on it
    /// having run.
    /// </summary>
    private static void Dispatch(Action action)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is null || dispatcher.CheckAccess())
        {
            action();
            return;
        }
        dispatcher.BeginInvoke(action);
    }

    public IAsyncRelayCommand<TransmissionViewModel> ImSimStellenCommand { get; private set; } = null!;
    public IRelayCommand SimConnectWaehlenCommand { get; private set; } = null!;
    public IAsyncRelayCommand SimPruefenCommand { get; private set; } = null!;
    public IRelayCommand FlugTeilenCommand { get; private set; } = null!;

    /// <summary>
    /// Creates the simulator commands and selects the saved microphone by number, or the first
    /// listed one when that number is not found.
    /// </summary>
    private void InitialisiereFunk()
    {
        ImSimStellenCommand = new AsyncRelayCommand<TransmissionViewModel>(StelleImSimAsync);
        SimConnectWaehlenCommand = new RelayCommand(WaehleSimConnect);
        SimPruefenCommand = new AsyncRelayCommand(PruefeSimAsync);
        FlugTeilenCommand = new RelayCommand(TeileFlug);

        foreach (var mikrofon in PilotMikrofon.Liste())
            Mikrofone.Add(mikrofon);
        _mikrofon = Mikrofone.FirstOrDefault(m => m.Nummer == _einstellungen.MikrofonNummer)
            ?? Mikrofone.FirstOrDefault();

        // Starts a readback check without awaiting it. That method touches collections only
        // through the dispatcher.
        _mikro.SatzFertig += (_, satz) => _ = PruefeReadbackAsync(satz);
        _mikro.Gestoert += (_, text) => Dispatch(() => Status = Texts.Fill("MikroGestoert", text));
    }

    /// <summary>
    /// Each option backs one radio button. Setting one true stores that mode, while false is
    /// ignored in SetzeSimModus.
    /// </summary>
    public bool SimModusAus
    {
        get => _einstellungen.SimModus == Einstellungen.SimAus;
        set => SetzeSimModus(value, Einstellungen.SimAus);
    }

    public bool SimModusKlick
    {
        get => _einstellungen.SimModus == Einstellungen.SimKlick;
        set => SetzeSimModus(value, Einstellungen.SimKlick);
    }

    public bool SimModusAuto
    {
        get => _einstellungen.SimModus == Einstellungen.SimAuto;
        set => SetzeSimModus(value, Einstellungen.SimAuto);
    }

    public bool ZeigeSimKnopf => _einstellungen.SimModus != Einstellungen.SimAus;

    public string SimStatus
    {
        get => _simStatus;
        private set => SetProperty(ref _simStatus, value);
    }

    /// <summary>
    /// Ignores deselection and repeats, then saves and re-announces all three options and the
    /// button's visibility.
    /// </summary>
    private void SetzeSimModus(bool gewaehlt, string modus)
    {
        if (!gewaehlt || _einstellungen.SimModus == modus)
            return;
        _einstellungen.SimModus = modus;
        _einstellungen.Speichern();
        OnPropertyChanged(nameof(SimModusAus));
        OnPropertyChanged(nameof(SimModusKlick));
        OnPropertyChanged(nameof(SimModusAuto));
        OnPropertyChanged(nameof(ZeigeSimKnopf));
    }

    /// <summary>
    /// Without an argument, tunes the values of Latest. Items without simulator values are skipped.
    /// The item's tuned flag and the status follow the simulator's answer.
    /// </summary>
    private async Task StelleImSimAsync(TransmissionViewModel? spruch)
    {
        spruch ??= Latest;
        if (spruch?.SimWerte is not { } werte)
            return;
        var antwort = await SimFunk.StelleAsync(werte, _einstellungen.SimConnectPfad);
        spruch.SimGestellt = antwort.Ok;
        Status = antwort.Meldung;
    }

    /// <summary>
    /// Acts only in auto mode, for items with simulator values that are not marked shaky. The
    /// simulator check runs on the thread pool. If SimFunk.Laeuft returns its default value nothing
    /// is tuned, and otherwise tuning is marshalled to the UI thread, where Unwrap awaits the inner
    /// task.
    /// </summary>
    private void StelleAutomatisch(TransmissionViewModel spruch)
    {
        if (_einstellungen.SimModus != Einstellungen.SimAuto || !spruch.HatSimWerte || spruch.IsShaky)
            return;
        Task.Run(async () =>
        {
            if (SimFunk.Laeuft() == default)
                return;
            await Application.Current.Dispatcher.InvokeAsync(() => StelleImSimAsync(spruch)).Task.Unwrap();
        });
    }

    /// <summary>
    /// Simulator detection and the SimConnect DLL search run together on the thread pool. The
    /// message depends on which simulator was found and whether a DLL path was found.
    /// </summary>
    private async Task PruefeSimAsync()
    {
        SimStatus = Texts.Current["SimSucht"];
        string? pfad = _einstellungen.SimConnectPfad;
        var (art, dll) = await Task.Run(() => (SimFunk.Laeuft(), SimConnectSuche.Finde(pfad)));
        SimStatus = art switch
        {
            SimArt.Msfs => dll is null ? Texts.Current["SimStatusMsfsOhneDll"] : Texts.Fill("SimStatusMsfs", dll),
            SimArt.XPlane => Texts.Current["SimStatusXPlane"],
            _ => dll is null ? Texts.Current["SimStatusKeinerOhneDll"] : Texts.Fill("SimStatusKeiner", dll),
        };
    }

    private void WaehleSimConnect()
    {
        var dialog = new OpenFileDialog
        {
            Filter = "SimConnect.dll|SimConnect.dll|DLL (*.dll)|*.dll",
            FileName = "SimConnect.dll",
        };
        if (dialog.ShowDialog() != true)
            return;
        // A file that fails the 64-bit check is rejected and the stored path is kept.
        if (!SimConnectSuche.Ist64Bit(dialog.FileName))
        {
            SimStatus = Texts.Current["SimConnectFalsch"];
            return;
        }
        _einstellungen.SimConnectPfad = dialog.FileName;
        _einstellungen.Speichern();
        PruefeSimAsync();
    }

    /// <summary>
    /// Toggling starts or stops the microphone at once, but StarteOderStoppeMikro records only
    /// while the service is running.
    /// </summary>
    public bool ReadbackPruefen
    {
        get => _einstellungen.ReadbackPruefen;
        set
        {
            if (_einstellungen.ReadbackPruefen == value)
                return;
            _einstellungen.ReadbackPruefen = value;
            _einstellungen.Speichern();
            OnPropertyChanged(nameof(ReadbackPruefen));
            StarteOderStoppeMikro();
        }
    }

    public MikrofonEintrag? AusgewaehltesMikrofon
    {
        get => _mikrofon;
        set
        {
            // Null is ignored. A new microphone is stopped and restarted so that recording
            // switches to it.
            if (value is null || !SetProperty(ref _mikrofon, value))
                return;
            _einstellungen.MikrofonNummer = value.Nummer;
            _einstellungen.Speichern();
            _mikro.Stoppe();
            StarteOderStoppeMikro();
        }
    }

    /// <summary>
    /// Passes -1 when no microphone is selected.
    /// </summary>
    private void StarteOderStoppeMikro()
    {
        if (IsRunning && _einstellungen.ReadbackPruefen)
        {
            _mikro.Starte(_mikrofon?.Nummer ?? -1);
            return;
        }
        _mikro.Stoppe();
    }

    /// <summary>
    /// Looks for the controller transmission this microphone segment answers. It tries up to 8
    /// times with a 500 ms pause after each miss, about 4 s in total, because the transmission may
    /// not be listed yet. A segment that mostly overlaps a received transmission is dropped at
    /// once. Only after a match is the audio transcribed and handed to the target on the UI thread.
    /// </summary>
    private async Task PruefeReadbackAsync(RadioSegment satz)
    {
        DateTime start = satz.StartedAt;
        DateTime ende = satz.StartedAt + satz.Duration;
        TransmissionViewModel? ziel = null;
        for (int versuch = 0; versuch < 8; versuch++)
        {
            var (treffer, ueberlappt) = await Application.Current.Dispatcher.InvokeAsync(() => FindeReadbackZiel(start, ende));
            if (ueberlappt)
                return;
            ziel = treffer;
            if (ziel is not null)
                break;
            await Task.Delay(500);
        }
        if (ziel is null)
            return;

        string? text = await _service.LiesPilotAsync(satz.Pcm, CancellationToken.None);
        if (text is null)
            return;

        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            // The status is updated only when the target accepts the pilot text.
            if (ziel.NimmPilotSatz(text))
                Status = ziel.PruefMeldung;
        });
    }

    /// <summary>
    /// A segment overlapping any listed transmission by more than half its length counts as
    /// overlapped. Otherwise the newest understood transmission for us is chosen that ended at most
    /// 1 s after the segment started and at most 30 s before it. Example: a segment at 10:00:05
    /// matches one that ended at 10:00:02, a 3 s gap.
    /// </summary>
    private (TransmissionViewModel? Ziel, bool Ueberlappt) FindeReadbackZiel(DateTime start, DateTime ende)
    {
        double dauer = (ende - start).TotalSeconds;
        foreach (var spruch in Transmissions)
        {
            double gemeinsam = (Min(ende, spruch.Ende) - Max(start, spruch.Zeitpunkt)).TotalSeconds;
            // A zero-length segment never counts as overlapping.
            if (dauer > 0 && gemeinsam > dauer * 0.5)
                return (null, true);
        }
        return (Transmissions.FirstOrDefault(t =>
            t.IsForUs && t.IsUnderstood &&
            t.Ende <= start + TimeSpan.FromSeconds(1) &&
            start - t.Ende <= ReadbackFenster), false);
    }

    private static DateTime Min(DateTime a, DateTime b) => a < b ? a : b;
    private static DateTime Max(DateTime a, DateTime b) => a > b ? a : b;

    /// <summary>
    /// Renders a summary card of the flight into Documents\SolsaRen and copies the image to the
    /// clipboard. A clipboard failure is ignored, and a file error ends with a message. The saved
    /// file is then selected in Explorer.
    /// </summary>
    private void TeileFlug()
    {
        var bilanz = FlugBilanz.Aus(Transmissions.Select(t => t.AlsBilanz()));
        if (!bilanz.HatInhalt)
        {
            Status = Texts.Current["KarteLeer"];
            return;
        }

        var daten = KartenDaten(bilanz);
        string pfad = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SolsaRen", FlugKarte.Dateiname(daten));
        try
        {
            var bild = FlugKarte.Zeichne(daten);
            FlugKarte.SpeichereAls(bild, pfad);
            try
            {
                Clipboard.SetImage(bild);
            }
            catch (COMException)
            {
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Status = Texts.Fill("KarteFehler", ex.Message);
            return;
        }

        Status = Texts.Fill("KarteGespeichert", pfad);
        try
        {
            Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + pfad + "\"") { UseShellExecute = true });
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
        {
        }
    }

    public bool HatNetzLotsen => NetzLotsen.Count > 0;

    public string NetzStatus
    {
        get => _netzStatus;
        private set => SetProperty(ref _netzStatus, value);
    }

    /// <summary>
    /// Reloads every 60 s and on each callsign change. The first load is queued on the dispatcher,
    /// so when the constructor runs on the UI thread it sees the callsign loaded later in the
    /// constructor.
    /// </summary>
    private void InitialisiereNetz()
    {
        _netzUhr.Tick += async (_, _) => await LadeNetzAsync();
        _netzUhr.Start();
        PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(Callsign))
                _ = LadeNetzAsync();
        };
        Application.Current?.Dispatcher.BeginInvoke(new Func<Task>(async () => await LadeNetzAsync()));
    }

    public bool NetzAus
    {
        // An empty setting also counts as no network, so WaehleNetzNachClient can still pick one.
        get => _einstellungen.NetzQuelle is Einstellungen.NetzKeins or "";
        set => SetzeNetz(value, Einstellungen.NetzKeins);
    }

    public bool NetzVatsim
    {
        get => _einstellungen.NetzQuelle == Einstellungen.NetzVatsim;
        set => SetzeNetz(value, Einstellungen.NetzVatsim);
    }

    public bool NetzIvao
    {
        get => _einstellungen.NetzQuelle == Einstellungen.NetzIvao;
        set => SetzeNetz(value, Einstellungen.NetzIvao);
    }

    /// <summary>
    /// Maps the stored choice to a network, and null means none.
    /// </summary>
    private Netz? GewaehltesNetz => _einstellungen.NetzQuelle switch
    {
        Einstellungen.NetzVatsim => Netz.Vatsim,
        Einstellungen.NetzIvao => Netz.Ivao,
        _ => null,
    };

    /// <summary>
    /// Ignores deselection and repeats. Dropping the snapshot and the last applied plan makes the
    /// next load apply the new network's plan afresh.
    /// </summary>
    private void SetzeNetz(bool gewaehlt, string quelle)
    {
        if (!gewaehlt || _einstellungen.NetzQuelle == quelle)
            return;
        _einstellungen.NetzQuelle = quelle;
        _einstellungen.Speichern();
        OnPropertyChanged(nameof(NetzAus));
        OnPropertyChanged(nameof(NetzVatsim));
        OnPropertyChanged(nameof(NetzIvao));
        _netzStand = null;
        _letzterNetzPlan = string.Empty;
        _ = LadeNetzAsync();
    }

    /// <summary>
    /// Chooses a network only while the setting is still empty, unlike an explicit choice of none,
    /// by matching substrings of the lower-cased client process names. The first matching client
    /// decides, and the IVAO names are checked before the VATSIM names for each client.
    /// </summary>
    private void WaehleNetzNachClient(IReadOnlyList<AudioSourceProcess> clients)
    {
        if (_einstellungen.NetzQuelle.Length > 0)
            return;
        foreach (var client in clients)
        {
            string name = client.ProcessName.ToLowerInvariant();
            if (name.Contains("altitude") || name.Contains("pilot_core") || name.Contains("pilotui") || name.Contains("ivao"))
            {
                SetzeNetz(true, Einstellungen.NetzIvao);
                return;
            }
            if (name.Contains("vpilot") || name.Contains("xpilot") || name.Contains("swift") || name.Contains("vatsim"))
            {
                SetzeNetz(true, Einstellungen.NetzVatsim);
                return;
            }
        }
    }

    /// <summary>
    /// Clears the list when no network is chosen.
    /// </summary>
    private async Task LadeNetzAsync()
    {
        if (GewaehltesNetz is not { } netz)
        {
            LeereNetz(string.Empty);
            return;
        }
        // Overlapping loads are skipped. Without a callsign the list is cleared and a hint naming
        // the network is shown.
        if (_netzLaedt || string.IsNullOrWhiteSpace(Callsign))
        {
            if (string.IsNullOrWhiteSpace(Callsign))
                LeereNetz(Texts.Fill("NetzOhneRufzeichen", NetzName(netz)));
            return;
        }

        _netzLaedt = true;
        try
        {
            var stand = await _netz.LadeAsync(netz, CancellationToken.None);
            // A failed load keeps the previous snapshot and list and only changes the status.
            if (stand is null)
            {
                NetzStatus = Texts.Fill("NetzNichtErreichbar", NetzName(netz));
                return;
            }
            Uebernimm(stand);
        }
        finally
        {
            _netzLaedt = false;
        }
    }

    /// <summary>
    /// Takes a network snapshot: the flight plan, the relevant controllers, the ATIS and a status
    /// line.
    /// </summary>
    private void Uebernimm(NetzStand stand)
    {
        _netzStand = stand;
        string rufzeichen = Callsign.Trim().ToUpperInvariant();
        var pilot = stand.Pilot(rufzeichen);

        // A plan is applied only when both airports have four characters, and only once per
        // departure, arrival and route combination. A user's later edit therefore survives
        // snapshots that repeat the same plan.
        if (pilot is { Von.Length: 4, Nach.Length: 4 })
        {
            string flugplan = $"{pilot.Von}>{pilot.Nach}>{pilot.Route}";
            if (flugplan != _letzterNetzPlan)
            {
                _letzterNetzPlan = flugplan;
                bool gleicherPlan = _plan is { } plan
                    && string.Equals(plan.Departure, pilot.Von, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(plan.Arrival, pilot.Nach, StringComparison.OrdinalIgnoreCase);
                // A loaded SimBrief plan for the same airports is kept, as it carries names that
                // the network plan lacks.
                if (!gleicherPlan)
                    _plan = new SimbriefPlan(rufzeichen, pilot.Von, string.Empty, pilot.Nach, string.Empty,
                        pilot.Flugzeug, NetzAuswertung.Wegpunkte(pilot.Route));
                Departure = pilot.Von;
                Arrival = pilot.Nach;
                MerkeFlugdaten();
                UpdateContext();
                Status = Texts.Fill("NetzPlanUebernommen", NetzName(stand.Netz), pilot.Von, pilot.Nach);
            }
        }

        _netzRelevant = NetzAuswertung.Relevante(stand, Departure, Arrival, pilot);
        NetzLotsen.Clear();
        foreach (var lotse in _netzRelevant)
            NetzLotsen.Add(lotse);
        OnPropertyChanged(nameof(HatNetzLotsen));

        // Without a pilot entry, the aircraft counts as on the ground. On the ground the departure
        // ATIS is tried first, and in the air the arrival ATIS, each falling back to the other
        // airport. An ATIS whose letter is '?' is ignored.
        bool amBoden = pilot?.AmBoden ?? true;
        var atis = (amBoden ? stand.AtisFuer(Departure, false) : stand.AtisFuer(Arrival, true))
            ?? stand.AtisFuer(amBoden ? Arrival : Departure, amBoden);
        if (atis is not null && atis.Kennung != '?')
        {
            _atis = new AtisInfo(atis.Kennung, atis.Qnh, atis.Pisten, atis.Flughafen);
            OnPropertyChanged(nameof(AtisDisplay));
            OnPropertyChanged(nameof(ErsterFunkspruch));
            OnPropertyChanged(nameof(HatErsterFunkspruch));
        }

        // With a pilot entry the status includes the number of relevant controllers, and without
        // one it reports the callsign as offline.
        NetzStatus = pilot is null
            ? Texts.Fill("NetzNichtOnline", NetzName(stand.Netz), rufzeichen)
            : Texts.Fill("NetzOnline", NetzName(stand.Netz), rufzeichen, _netzRelevant.Count);
    }

    /// <summary>
    /// Clears snapshot and relevant list. The bound collection is touched only when it holds items.
    /// </summary>
    private void LeereNetz(string status)
    {
        _netzStand = null;
        _netzRelevant = Array.Empty<NetzLotse>();
        if (NetzLotsen.Count > 0)
        {
            NetzLotsen.Clear();
            OnPropertyChanged(nameof(HatNetzLotsen));
        }
        NetzStatus = status;
    }

    private static string NetzName(Netz netz) => netz == Netz.Vatsim ? "VATSIM" : "IVAO";

    /// <summary>
    /// Replaces each frequency in a change instruction with the one NetzAuswertung.Abgleichen
    /// returns for the relevant controllers. If none changes, the original is returned unchanged.
    /// Otherwise it returns a copy with new instructions and a hint naming the last corrected
    /// frequency.
    /// </summary>
    private (LiveTransmission Spruch, string? Hinweis) GleicheFrequenzAb(LiveTransmission spruch)
    {
        // Without a network snapshot or any relevant controllers there is nothing to match
        // against. The snapshot is read once, as the UI thread may clear it meanwhile.
        var stand = _netzStand;
        if (_netzRelevant.Count == 0 || stand is null)
            return (spruch, null);

        string? hinweis = null;
        // ToList runs the lambda now, and that is what sets hinweis before the check below.
        var anweisungen = spruch.Parsed.Instructions.Select(anweisung =>
        {
            if (anweisung is not FrequencyChangeInstruction { Frequency.Length: > 0 } wechsel)
                return anweisung;
            string abgeglichen = NetzAuswertung.Abgleichen(wechsel.Frequency, _netzRelevant);
            if (abgeglichen == wechsel.Frequency)
                return anweisung;
            hinweis = Texts.Fill("NetzFrequenzKorrigiert", NetzName(stand.Netz), wechsel.Frequency, abgeglichen);
            return wechsel with { Frequency = abgeglichen };
        }).ToList();

        if (hinweis is null)
            return (spruch, null);

        var parsed = spruch.Parsed;
        // Only the instructions are replaced. Raw text, normalized text, score and IsForUs are
        // carried over.
        return (spruch with
        {
            Parsed = new ParsedTransmission(parsed.RawText, parsed.NormalizedText, parsed.CallsignScore, parsed.IsForUs, anweisungen)
        }, hinweis);
    }

    public IRelayCommand OverlayKopierenCommand { get; private set; } = null!;
    public IAsyncRelayCommand FlugClipCommand { get; private set; } = null!;

    /// <summary>
    /// Starts the overlay if it was on last time and starts the first-call refresh timer.
    /// </summary>
    private void InitialisiereOverlayUndClip()
    {
        OverlayKopierenCommand = new RelayCommand(KopiereOverlayAdresse);
        FlugClipCommand = new AsyncRelayCommand(ErstelleClipAsync, () => !_clipLaeuft);

        if (_einstellungen.StreamOverlay)
            _overlay.Starte();

        _erstrufTakt.Tick += async (_, _) =>
        {
            // Only a frequency change less than 3 minutes old in Latest is refreshed.
            if (Latest is { HatFrequenzwechsel: true } spruch && DateTime.Now - spruch.Zeitpunkt < TimeSpan.FromMinutes(3))
                await AktualisiereErstrufAsync(spruch);
        };
        _erstrufTakt.Start();
    }

    /// <summary>
    /// The item is watched before its Erstruf is set, so an "Erstruf" notification from that
    /// assignment is already forwarded to the overlay. The first-call text is built without
    /// simulator state and refreshed once the state has been read.
    /// </summary>
    private void NachSpruchAnUns(TransmissionViewModel spruch)
    {
        Beobachte(spruch);
        if (spruch.HatFrequenzwechsel)
        {
            spruch.Erstruf = Erstruf.NachWechsel(spruch.Parsed, LetzteFreigabe(), BuildContext(), null) ?? string.Empty;
            _ = AktualisiereErstrufAsync(spruch);
        }
        Alarmiere(spruch);
        MeldeOverlay(spruch);
    }

    /// <summary>
    /// Keeps exactly one subscription by detaching from the previously watched item first.
    /// </summary>
    private void Beobachte(TransmissionViewModel spruch)
    {
        if (_beobachtet is not null)
            _beobachtet.PropertyChanged -= BeobachteterGeaendert;
        _beobachtet = spruch;
        spruch.PropertyChanged += BeobachteterGeaendert;
    }

    private void BeobachteterGeaendert(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is not TransmissionViewModel spruch)
            return;
        // A new first call or check result is sent to the overlay, and a check result also closes
        // the call alert.
        if (e.PropertyName is "Erstruf" or "Pruefung")
            MeldeOverlay(spruch);
        if (e.PropertyName == "Pruefung")
            _hinweis?.Close();
    }

    /// <summary>
    /// Offered only until the first transmission for us arrives, using the current context and the
    /// ATIS letter when known.
    /// </summary>
    public string ErsterFunkspruch =>
        Transmissions.Any(t => t.IsForUs)
            ? string.Empty
            : Erstruf.Freigabe(BuildContext(), _atis?.Kennung) ?? string.Empty;

    public bool HatErsterFunkspruch => ErsterFunkspruch.Length > 0;

    /// <summary>
    /// Transmissions are newest first, and within each one the instructions are ordered by
    /// descending position. The first climb, descend or maintain found is therefore the latest
    /// altitude clearance.
    /// </summary>
    private AtcInstruction? LetzteFreigabe() =>
        Transmissions
            .Where(t => t.IsForUs)
            .SelectMany(t => t.Parsed.UsableInstructions.OrderByDescending(i => i.Position))
            .FirstOrDefault(i => i is ClimbInstruction or DescendInstruction or MaintainAltitudeInstruction);

    /// <summary>
    /// Without simulator state nothing changes. A null result keeps the previous text.
    /// </summary>
    private async Task AktualisiereErstrufAsync(TransmissionViewModel spruch)
    {
        var zustand = await SimFunk.LiesZustandAsync(_einstellungen.SimConnectPfad);
        if (zustand is null)
            return;
        spruch.Erstruf = Erstruf.NachWechsel(spruch.Parsed, LetzteFreigabe(), BuildContext(), zustand) ?? spruch.Erstruf;
    }

    /// <summary>
    /// The setting is saved as on even when the overlay fails to start, in which case only the
    /// status reports it. On success, the latest item is sent at once.
    /// </summary>
    public bool StreamOverlayAn
    {
        get => _einstellungen.StreamOverlay;
        set
        {
            if (_einstellungen.StreamOverlay == value)
                return;
            _einstellungen.StreamOverlay = value;
            _einstellungen.Speichern();
            if (value)
            {
                if (!_overlay.Starte())
                    Status = Texts.Current["OverlayBelegt"];
                else if (Latest is { } spruch)
                    MeldeOverlay(spruch);
            }
            else
            {
                _overlay.Stoppe();
            }
            OnPropertyChanged(nameof(StreamOverlayAn));
            OnPropertyChanged(nameof(OverlayAdresse));
        }
    }

    public string OverlayAdresse => _overlay.Adresse ?? string.Empty;

    public bool OverlayKopiert
    {
        get => _overlayKopiert;
        private set => SetProperty(ref _overlayKopiert, value);
    }

    /// <summary>
    /// Sends nothing while the overlay is off. A missing check or first call is sent as null. The
    /// labels are sent in the current language with every update.
    /// </summary>
    private void MeldeOverlay(TransmissionViewModel spruch)
    {
        if (!_overlay.Laeuft)
            return;
        _overlay.Melde(new OverlayZustand(
            spruch.Nr,
            spruch.IsForUs,
            Callsign.Trim().ToUpperInvariant(),
            spruch.Text,
            spruch.Readback,
            spruch.HatPruefung ? spruch.PruefMeldung : null,
            spruch.PruefungOk,
            spruch.HatErstruf ? spruch.Erstruf : null,
            new Dictionary<string, string>
            {
                ["anDich"] = Texts.Current["OverlayAnDich"],
                ["anAndere"] = Texts.Current["OverlayAnAndere"],
                ["readback"] = Texts.Current["OverlayReadback"],
                ["erstruf"] = Texts.Current["OverlayErstruf"],
            }));
    }

    /// <summary>
    /// Shows the copied state for 1.5 s. A clipboard COMException skips it.
    /// </summary>
    private async void KopiereOverlayAdresse()
    {
        if (OverlayAdresse.Length == 0)
            return;
        try
        {
            Clipboard.SetText(OverlayAdresse);
            OverlayKopiert = true;
            await Task.Delay(1500);
            OverlayKopiert = false;
        }
        catch (COMException)
        {
        }
    }

    public bool AnrufAlarm
    {
        get => _einstellungen.AnrufAlarm;
        set
        {
            if (_einstellungen.AnrufAlarm == value)
                return;
            _einstellungen.AnrufAlarm = value;
            _einstellungen.Speichern();
            OnPropertyChanged(nameof(AnrufAlarm));
        }
    }

    /// <summary>
    /// With alerts on, shows the readback, or a not-understood text, in a popup for 8 s. While
    /// readback checking is recording, it waits 6 s and shows it for 12 s only if no check result
    /// arrived and the item is still Latest.
    /// </summary>
    private void Alarmiere(TransmissionViewModel spruch)
    {
        if (!_einstellungen.AnrufAlarm)
            return;
        string titel = Texts.Fill("AlarmTitel", Callsign.Trim().ToUpperInvariant()).TrimEnd(' ', '·');
        string text = spruch.HasReadback ? spruch.Readback : Texts.Current["NichtVerstanden"];
        if (!(_einstellungen.ReadbackPruefen && _mikro.NimmtAuf))
        {
            ZeigeHinweis(titel, text, TimeSpan.FromSeconds(8));
            return;
        }
        // The continuation runs on the thread pool and hands over to the UI thread through
        // Dispatch.
        Task.Delay(AlarmWartezeit).ContinueWith(_ => Dispatch(() =>
        {
            if (!spruch.HatPruefung && ReferenceEquals(Latest, spruch))
                ZeigeHinweis(titel, text, TimeSpan.FromSeconds(12));
        }), TaskScheduler.Default);
    }

    /// <summary>
    /// Closes any open popup before showing the new one. The reference check stops a late Closed
    /// event from an older popup from clearing the newer one.
    /// </summary>
    private void ZeigeHinweis(string titel, string text, TimeSpan dauer)
    {
        _hinweis?.Close();
        _hinweis = new AnrufHinweis(titel, text);
        _hinweis.Closed += (s, _) =>
        {
            if (ReferenceEquals(_hinweis, s))
                _hinweis = null;
        };
        _hinweis.Zeige(dauer);
    }

    /// <summary>
    /// Callsign and airports upper-cased. The aircraft type comes from the plan only while its
    /// airports match.
    /// </summary>
    private FlugKartenDaten KartenDaten(FlugBilanz bilanz) =>
        new(Callsign.Trim().ToUpperInvariant(),
            Departure.Trim().ToUpperInvariant(),
            Arrival.Trim().ToUpperInvariant(),
            BuildContext().AircraftType,
            DateTime.Now,
            bilanz);

    /// <summary>
    /// Scenes come from our transmissions in chronological order, filtered by FlugClip.Auswahl.
    /// Progress shows whole percent, for example 0.426 gives 43. Any failure becomes a status
    /// message, and _clipLaeuft keeps the command disabled until the finally block.
    /// </summary>
    private async Task ErstelleClipAsync()
    {
        var szenen = FlugClip.Auswahl(Transmissions
            .Where(t => t.IsForUs)
            .OrderBy(t => t.Zeitpunkt)
            .Select(t => t.AlsClipSzene()));
        if (szenen.Count == 0)
        {
            Status = Texts.Current["ClipLeer"];
            return;
        }

        var daten = KartenDaten(FlugBilanz.Aus(Transmissions.Select(t => t.AlsBilanz())));
        string pfad = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SolsaRen", FlugClip.Dateiname(daten));

        _clipLaeuft = true;
        FlugClipCommand.NotifyCanExecuteChanged();
        Status = Texts.Current["ClipLaeuft"];
        try
        {
            var fortschritt = new Progress<double>(p =>
                Status = Texts.Fill("ClipFortschritt", (int)Math.Round(p * 100)));
            await FlugClip.ErstelleAsync(daten, szenen, pfad, fortschritt);
            Status = Texts.Fill("ClipFertig", pfad);
            try
            {
                Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + pfad + "\"") { UseShellExecute = true });
            }
            catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
            {
            }
        }
        catch (Exception ex)
        {
            Status = Texts.Fill("ClipFehler", ex.Message);
        }
        finally
        {
            _clipLaeuft = false;
            FlugClipCommand.NotifyCanExecuteChanged();
        }
    }
}
