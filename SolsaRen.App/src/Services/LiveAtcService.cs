using System.IO;
using System.Threading;
using System.Threading.Channels;
using SolsaRen.Audio;
using SolsaRen.Core;
using SolsaRen.Speech;
using SolsaRen.Licensing;

namespace SolsaRen.App.Services;

/// <summary>
/// Listening for live ATC: captures the audio of the chosen source,
/// cuts it into radio transmissions, and transcribes them with Whisper.
/// </summary>
public sealed class LiveAtcService : IDisposable
{
    private IAudioCapture? _capture;
    private ISpeechRecognizer? _recognizer;
    private CancellationTokenSource? _cancellation;
    private Task? _worker;
    private System.Threading.Timer? _tonWaechter;
    private long _empfangeneBytes;
    private long _bytesBeimLetztenBlick;
    private float _lautesteSeitLetztemBlick;
    private int _erkannteSprueche;
    private bool _systemQuelle;
    private bool _geraetemodus;
    private string? _geraetId;
    private int _stilleTicks;
    private bool _geraetHinweisGezeigt;
    // Eine Minute reine Stille bei einer Prozessquelle → offenbar steht das
    // sprechende Fenster nicht im Standardausgabegerät.
    private const int StilleBisGeraeteHinweis = 20;   // 20 × 3 s = 60 Sekunden
    /// <summary>
    /// Holds at most two transmissions waiting for recognition; when recognition falls behind, the
    /// oldest waiting one is dropped so the listener stays close to live.
    /// </summary>
    private readonly Channel<RadioSegment> _queue =
        Channel.CreateBounded<RadioSegment>(new BoundedChannelOptions(2)
        {
            FullMode = BoundedChannelFullMode.DropOldest
        });
    private readonly RadioSegmenter _segmenter = new();

    /// <summary>Where the transmissions come from — shown in the session log.</summary>
    private string _quelle = string.Empty;

    /// <summary>The recognizer instance is not thread-safe, so background
    /// recognition and pilot transmissions take turns.</summary>
    private readonly SemaphoreSlim _erkennungsSperre = new(1, 1);
    private bool _ersterSpruchOffen;            // Für den Absturzschutz: der allererste Spruch liegt noch an
    // Eingangssperre: Ton beim Anhängen verwerfen bis zu dieser Zeit.
    private long _stummBisTicks;

    public LiveAtcService()
    {
        // Counts every completed transmission; the silence watch uses this count to tell a quiet
        // feed apart from a VOX threshold set too high.
        _segmenter.SegmentCompleted += (_, segment) =>
        {
            _erkannteSprueche++;
            _queue.Writer.TryWrite(segment);
        };
        // Keeps the loudest level seen since the last watch tick; the watch reads it every three
        // seconds and resets it to zero.
        _segmenter.LevelChanged += (_, level) =>
        {
            if (level > _lautesteSeitLetztemBlick) _lautesteSeitLetztemBlick = level;
            LevelChanged?.Invoke(this, level);
        };
        // Raised when the segmenter lifts its own threshold because a transmission would not end;
        // the change is noted in the session log.
        _segmenter.AutomatischNachgefuehrt += (_, wert) =>
        {
            StatusChanged?.Invoke(this, Texts.Current["StatusDauerton"]);
            SchreibeHinweis(
                "Schwelle selbsttätig auf " + wert.ToString("P2") + " angehoben, weil eine Übertragung "
                + "nicht enden wollte (Dauerton).");
        };
    }

    /// <summary>The flight the listener is working: callsign, departure and arrival.</summary>
    public FlightContext Context { get; set; } = new();

    /// <summary>Record the received audio and a transcript per transmission.</summary>
    public bool RecordingEnabled { get; set; } = true;

    /// <summary>
    /// True when the recognizer delivers several candidate transcripts per
    /// transmission and the chooser picks the one that fits the flight best.
    /// </summary>
    public bool UseCandidateSelection { get; set; }

    /// <summary>
    /// When not null the transmissions are decoded by the shared Whisper
    /// server at this address instead of the local recognizer. The
    /// service itself is unchanged — it talks to the same interface.
    /// </summary>
    public Uri? ServerAddress { get; set; }

    /// <summary>Where this session's recordings and transcript are kept.</summary>
    public string? SessionDirectory { get; private set; }

    public event EventHandler<LiveTransmission>? TransmissionReceived;

    public event EventHandler<float>? LevelChanged;

    public event EventHandler<string>? StatusChanged;

    /// <summary>
    /// Counts as running only while the recognition worker exists and has not finished, so a worker
    /// that has ended lets StartAsync begin again.
    /// </summary>
    public bool IsRunning => _worker is not null && !_worker.IsCompleted;

    public string EngineDescription => _recognizer switch
    {
        null => "—",
        WhisperRecognizer => _recognizer.Name + " auf " +
                             (WhisperRuntimeSelector.LoadedRuntime ?? "unbekannt"),
        _ => _recognizer.Name
    };

    public async Task StartAsync(
        int processId,
        SpeechModelInfo model,
        IProgress<ModelDownloadProgress>? downloadProgress = null,
        CancellationToken cancellationToken = default,
        string quelle = "",
        string? geraetId = null,
        int threads = 0)
    {
        // A second start while the service is running is ignored, so the existing capture and
        // recognizer are left as they are.
        if (IsRunning)
            return;

        // A process id of zero means system audio rather than a single program; only then does a
        // device id select a whole output device.
        _systemQuelle = processId == AudioSourceProcess.SystemWideId;
        _geraetemodus = _systemQuelle && !string.IsNullOrEmpty(geraetId);
        _geraetId = geraetId;
        _stilleTicks = 0;
        _geraetHinweisGezeigt = false;
        // An empty source label falls back to the device name, then to "Ausgabegerät", then to the
        // process id, so the log always names a source.
        _quelle = string.IsNullOrWhiteSpace(quelle)
            ? _geraetemodus
                ? AudioRenderDevices.NameVon(geraetId!) ?? "Ausgabegerät"
                : $"Prozess {processId}"
            : quelle;
        if (ServerAddress is not null)
        {
            // The shared server does the decoding — no model, no runtime
            // on this machine. StartAsync throws if the address is wrong.
            StatusChanged?.Invoke(this, Texts.Fill("StatusVerbinde", ServerAddress.Host));

            var remote = new RemoteWhisperRecognizer(ServerAddress);
            // A server that does not answer fails the start here, so no session directory, capture
            // or worker gets created.
            if (!await remote.IsReachableAsync(cancellationToken))
            {
                remote.Dispose();
                throw new InvalidOperationException(
                    $"Der Server unter {ServerAddress} antwortet nicht.");
            }
            _recognizer = remote;
        }
        else
        {
            // A crash recorded on an earlier start picks a safer compute mode, and the status then
            // reports that recognition runs on the CPU.
            WhisperRuntimeSelector.Configure(Absturzschutz.Rechenart(out var absturzBekannt));
            if (absturzBekannt)
                StatusChanged?.Invoke(this, Texts.Current["StatusAufCpu"]);

            // Merken, was ab jetzt geladen wird: stürzt der Prozess danach
            // weg, erkennt der nächste Start diese Marke wieder.
            var wunsch = WhisperRuntimeSelector.Wunsch;
            // The requested runtime is marked before loading, so a crash during the load or the
            // first recognition is noticed on the next start.
            Absturzschutz.Beginnt(wunsch.ToString());

            // Bis zum ersten funktionierenden Spruch gilt das alles nur als Versuch.
            _ersterSpruchOffen = true;

            var store = new SpeechModelStore();
            if (!store.IsAvailable(model))
                StatusChanged?.Invoke(this,
                    Texts.Fill("StatusLadeModell", model.Id, model.ApproximateSizeMb));

            StatusChanged?.Invoke(this, Texts.Current["StatusModellLaedt"]);

            try
            {
                _recognizer = await SpeechRecognizerFactory.CreateAsync(
                    model, store, downloadProgress, cancellationToken,
                    threads > 0 ? threads : null);
            }
            catch (Exception ex) when (ex is System.Net.Http.HttpRequestException
                                         or IOException or OperationCanceledException)
            {
                Absturzschutz.Ueberstanden();   // nicht die Engine – keine Falle merken
                throw;
            }
            catch (Exception ex) when (ex is DllNotFoundException
                                         or BadImageFormatException
                                         or TypeInitializationException
                                         || ex.Message.Contains("Native Library",
                                                StringComparison.OrdinalIgnoreCase))
            {
                Absturzschutz.Ueberstanden();   // Maschine, nicht die Marke
                throw new InvalidOperationException(
                    "Die Spracherkennung lässt sich auf diesem Rechner nicht laden. " +
                    "Bitte einmalig das \"Microsoft Visual C++ Redistributable (x64)\" " +
                    "von microsoft.com installieren und SolsaRen neu starten.", ex);
            }
        }

        // Beam search is turned on only for the local recognizer running on a GPU runtime.
        if (_recognizer is WhisperRecognizer whisper &&
            WhisperRuntimeSelector.LoadedRuntime is "Vulkan" or "Cuda")
        {
            // Auf den GPU-Laufzeiten (Vulkan, CUDA) die Strahlsuche bevorzugen.
            whisper.PreferBeamSearch = true;
        }

        if (RecordingEnabled)
        {
            // Each session gets a folder named by its local start time down to the second, for
            // example 20240101-093005.
            SessionDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "SolsaRen", "recordings", DateTime.Now.ToString("yyyyMMdd-HHmmss"));
            Directory.CreateDirectory(SessionDirectory);
        }
        else
        {
            SessionDirectory = null;
        }

        // The worker starts before capture, so segments queued by the first audio already have a
        // reader.
        _cancellation = new CancellationTokenSource();
        _worker = Task.Run(() => RecognizeQueuedSegmentsAsync(_cancellation.Token));

        // Empfangene Rohbytes des Tons beim Anhängen zählen: die Wache braucht
        // das, weil der Pegel in Stille bei nicht spielendem Programm sauber null ist.
        _empfangeneBytes = 0;
        _bytesBeimLetztenBlick = 0;
        _lautesteSeitLetztemBlick = 0f;
        _erkannteSprueche = 0;

        SchreibeSitzungskopf();

        // Zero captures system output, optionally from one device; any other id captures only that
        // process's loopback audio.
        _capture = processId == AudioSourceProcess.SystemWideId
            ? new SystemAudioCapture(_geraetId)
            : new ProcessLoopbackCapture(processId, true);
        _capture.DataAvailable += (_, e) =>
        {
            // Bytes are counted even while input is muted, so muted sound is not reported as a
            // silent source.
            Interlocked.Add(ref _empfangeneBytes, e.Count);
            // Solange eine Eingangssperre gilt, wird der Ton verworfen statt angehängt.
            if (DateTime.UtcNow.Ticks < Interlocked.Read(ref _stummBisTicks)) return;
            _segmenter.Append(e.Buffer, e.Count);
        };
        _capture.Faulted += (_, ex) =>
            StatusChanged?.Invoke(this, Texts.Fill("StatusAufnahmeGestoert", ex.Message));
        _capture.Start();

        StatusChanged?.Invoke(this, Texts.Fill("StatusLaeuft", EngineDescription));
        // The sound watch runs every three seconds, so twenty silent ticks make one minute.
        _tonWaechter = new System.Threading.Timer(_ => PruefeTon(), null,
            TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3));
    }

    public void Stop()
    {
        // The timer and the capture are stopped first, so no new audio or status arrives while the
        // pipeline is shutting down.
        _tonWaechter?.Dispose();
        _tonWaechter = null;
        _capture?.Stop();
        _capture?.Dispose();
        _capture = null;

        // A transmission still in progress is flushed into the queue before the worker is
        // cancelled; what the worker has not taken by then is dropped below, so it does not reach
        // the next session.
        _segmenter.Flush();
        _cancellation?.Cancel();
        // The worker gets up to three seconds to finish; errors from cancellation are swallowed.
        try { _worker?.Wait(TimeSpan.FromSeconds(3)); }
        catch (AggregateException) { }
        _worker = null;
        while (_queue.Reader.TryRead(out _)) { }
        _cancellation?.Dispose();
        _cancellation = null;

        // Nur freigeben, wenn die Erkennung beendet ist – sonst
        // greift sie auf eine schon entsorgte DLL zu. Mehr Zeit, als die
        // kleinen Modelle zum Auslaufen brauchen, läge an einem Hänger.
        var frei = _erkennungsSperre.Wait(TimeSpan.FromSeconds(5));
        // The recognizer is disposed even if the lock was not obtained within five seconds; the
        // lock is released only if it was taken.
        try
        {
            _recognizer?.Dispose();
            _recognizer = null;
        }
        finally { if (frei) _erkennungsSperre.Release(); }

        // Kam bis zum Ende kein Spruch durch, gilt der Versuch dennoch als überstanden.
        if (_ersterSpruchOffen)
        {
            _ersterSpruchOffen = false;
            Absturzschutz.Ueberstanden();
        }

        StatusChanged?.Invoke(this, SessionDirectory is null
            ? Texts.Current["StatusGestoppt"]
            : Texts.Fill("StatusGestopptOrt", SessionDirectory));
    }

    public void Dispose() => Stop();

    /// <summary>
    /// Blendet den Eingang für die angegebene Zeit aus und verwirft den Ton
    /// in diesem Fenster, statt ihn anzuhängen.
    /// </summary>
    public void IgnoriereEingang(TimeSpan dauer)
    {
        // Muting only applies to system audio; a single process's loopback capture is never muted.
        if (!IsRunning || !_systemQuelle) return;          // der eigene Prozess kommt unverändert
        // The mute deadline is stored as UTC ticks and read atomically by the capture callback.
        Interlocked.Exchange(ref _stummBisTicks, DateTime.UtcNow.Add(dauer).Ticks);
    }

    private async Task RecognizeQueuedSegmentsAsync(CancellationToken token)
    {
        var parser = new AtcTransmissionParser();
        var chooser = new TranscriptChooser(parser);
        try
        {
            while (!token.IsCancellationRequested)
            {
                // Everything already queued is recognized before waiting, and the loop ends when
                // the channel reports it will produce no more.
                while (_queue.Reader.TryRead(out var segment))
                    await RecognizeAsync(parser, chooser, segment, token);

                if (!await _queue.Reader.WaitToReadAsync(token))
                    break;
            }
        }
        catch (OperationCanceledException)
        {
            // normal shutdown
        }
    }

    private async Task RecognizeAsync(
        AtcTransmissionParser parser, TranscriptChooser chooser,
        RadioSegment segment, CancellationToken token)
    {
        if (_recognizer is null) return;

        // The recording is saved before taking the lock, so it is kept even if recognition fails
        // or is cancelled.
        var wavPath = SaveRecording(segment);

        // Aufbereitung und Erkennung laufen unter der Sperre.
        await _erkennungsSperre.WaitAsync(token);
        string text;
        float confidence;
        ParsedTransmission parsed;
        TimeSpan processingTime;
        try
        {
            var pcm = AudioAufbereitung.Aufbereiten(PcmConverter.Pcm16ToFloat(segment.Pcm));
            var prompt = Context.BuildRecognitionPrompt();

            if (UseCandidateSelection)
            {
                // Der Wähler bestimmt den besten Kandidaten; sein Index zeigt
                // auf den Eintrag, dessen Sicherheit übernommen wird.
                var candidates = await _recognizer.TranscribeCandidatesAsync(pcm, prompt, token);
                var chosen = chooser.Choose(
                    candidates.Select(c => c.Text).ToList(), Context);
                // The chosen index is clamped to the last candidate, so an index past the end
                // still selects a valid entry.
                var best = candidates[Math.Min(chosen.Index, candidates.Count - 1)];

                text = chosen.Text;
                confidence = best.Confidence;
                // Processing time is the sum over all candidates, so the logged real-time factor
                // includes every pass.
                processingTime = TimeSpan.FromTicks(candidates.Sum(c => c.ProcessingTime.Ticks));
                parsed = chosen.Parsed;
            }
            else
            {
                var result = await _recognizer.TranscribeAsync(pcm, prompt, token);
                text = result.Text;
                confidence = result.Confidence;
                processingTime = result.ProcessingTime;
                parsed = parser.Parse(result.Text, Context);
            }

            // Der erste funktionierende Spruch beweist die Marke.
            if (_ersterSpruchOffen)
            {
                _ersterSpruchOffen = false;
                Absturzschutz.Ueberstanden();
            }

            // Erkennbare Halluzinationen nur protokollieren, nicht weitergeben.
            if (!string.IsNullOrWhiteSpace(text) &&
                TranscriptHygiene.IsLikelyHallucination(text))
            {
                AppendLog(segment, wavPath, $"[verworfen] {text}", confidence,
                          parsed, processingTime);
                return;
            }

            AppendLog(segment, wavPath, text, confidence, parsed, processingTime);

            if (string.IsNullOrWhiteSpace(text))
                return;

            TransmissionReceived?.Invoke(this, new LiveTransmission(
                segment.StartedAt, text, confidence, segment.Duration,
                processingTime, parsed, wavPath));
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            StatusChanged?.Invoke(this, Texts.Fill("StatusErkennungFehler", ex.Message));
        }
        finally { _erkennungsSperre.Release(); }
    }

    /// <summary>
    /// Transcribes a short pilot transmission for the simulation. Shares
    /// the recognizer with the background recognition, so the two are
    /// queued on a lock — a reply simply comes back a moment later.
    /// </summary>
    public async Task<string?> LiesPilotAsync(byte[] pcm,
        CancellationToken token = default)
    {
        // Returns null when no session is running; the recognizer is checked again under the lock
        // because Stop may have disposed it meanwhile.
        if (_recognizer is null || !IsRunning) return null;

        await _erkennungsSperre.WaitAsync(token);
        try
        {
            var recognizer = _recognizer;
            if (recognizer is null) return null;
            var result = await recognizer.TranscribeAsync(
                AudioAufbereitung.Aufbereiten(PcmConverter.Pcm16ToFloat(pcm)),
                Context.BuildRecognitionPrompt(), token);
            return string.IsNullOrWhiteSpace(result.Text)
                || TranscriptHygiene.IsLikelyHallucination(result.Text)
                ? null : result.Text.Trim();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Out of memory, session already torn down — leave the pilot silent.
            return null;
        }
        finally { _erkennungsSperre.Release(); }
    }

    /// <summary>
    /// Stellt fest, ob der gewählte Eingang überhaupt Ton liefert — und
    /// ob er laut genug ist, um verstanden zu werden.
    /// </summary>
    private void PruefeTon()
    {
        // Hält die Stille bei einer Prozessquelle lange an, wird der Hinweis
        // auf das ganze Ausgabegerät eingeschaltet.
        var jetzt = Interlocked.Read(ref _empfangeneBytes);
        // Counts bytes received since the last tick; zero means the source delivered no audio at
        // all, not just quiet audio.
        var neu = jetzt - _bytesBeimLetztenBlick;
        _bytesBeimLetztenBlick = jetzt;
        var laut = _lautesteSeitLetztemBlick;
        _lautesteSeitLetztemBlick = 0f;

        // A tick resets the silence count only if audio arrived and its peak reached 0.002;
        // whole-device mode never shows the hint to switch devices.
        if (neu > 0 && laut >= 0.002f)
            _stilleTicks = 0;
        else if (!_geraetemodus && ++_stilleTicks >= StilleBisGeraeteHinweis)
            _geraetHinweisGezeigt = true;

        if (neu == 0)
        {
            StatusChanged?.Invoke(this,
                _geraetHinweisGezeigt
                    ? Texts.Fill("StatusProbierGeraet", _quelle)
                    : _systemQuelle
                        ? Texts.Current["StatusSystemStill"]
                        : Texts.Fill("StatusKeinTon", _quelle));
            return;
        }

        if (laut < 0.002f)
        {
            StatusChanged?.Invoke(this,
                _geraetHinweisGezeigt
                    ? Texts.Fill("StatusProbierGeraet", _quelle)
                    : Texts.Fill("StatusStille", _quelle));
            return;
        }

        // Kommen Spitzen durch, reicht aber nie über die Erkennungsschwelle,
        // ist die VOX zu unempfindlich eingestellt – nicht der Ton fehlt.
        var schwelle = _segmenter.OpenThreshold;
        // The too-quiet warning appears only until the first transmission is recognized; for
        // example a peak of 1.5 % under a threshold of 3.0 % shows it.
        if (_erkannteSprueche == 0 && laut < schwelle)
        {
            StatusChanged?.Invoke(this, Texts.Fill("StatusZuLeise",
                laut.ToString("P1"), schwelle.ToString("P1")));
            return;
        }

        StatusChanged?.Invoke(this, Texts.Fill("StatusLaeuftPegel", EngineDescription, laut.ToString("P0")));
    }

    /// <summary>
    /// Beginnt das Funklog mit allem, woran man eine Fehlkonfiguration
    /// zwei Tage später noch erkennen kann – Tonquelle, gewählter
    /// Client und die Aufnahmeeinstellungen.
    /// </summary>
    private void SchreibeSitzungskopf()
    {
        if (SessionDirectory is null) return;

        // The header records empty callsign fields openly, so a missing entry shows up when the
        // log is read later.
        var rufzeichen = string.IsNullOrWhiteSpace(Context.SpokenCallsign)
            ? "(keine)" : Context.SpokenCallsign;
        var kopf =
            $"SolsaRen {DateTime.Now:yyyy-MM-dd HH:mm:ss}{Environment.NewLine}" +
            $"  Rufzeichen   {(Context.Callsign.Length > 0 ? Context.Callsign : "(keins eingetragen!)")}{Environment.NewLine}" +
            $"  Gesprochen   {rufzeichen}{Environment.NewLine}" +
            $"  Tonquelle    {_quelle}{(_geraetemodus ? "  (ganzes Ausgabegerät)" : string.Empty)}{Environment.NewLine}" +
            $"  Standardton  {TonDiagnose()}{Environment.NewLine}" +
            $"  Clients      {KandidatenDiagnose()}{Environment.NewLine}" +
            $"  Erkennung    {EngineDescription}{Environment.NewLine}" +
            $"  Von / Nach   {(Context.Departure.Length > 0 ? Context.Departure : "—")} / "
                             + $"{(Context.Arrival.Length > 0 ? Context.Arrival : "—")}{Environment.NewLine}" +
            new string('-', 62) + Environment.NewLine + Environment.NewLine;

        SchreibeInsProtokoll(kopf);
    }

    private static string TonDiagnose()
    {
        try
        {
            // Device lookup failures only affect this diagnostic line, so they show as a dash
            // instead of stopping the session.
            return AudioRenderDevices.NameVon(AudioRenderDevices.StandardId()) ?? "—";
        }
        catch { return "—"; }
    }

    private static string KandidatenDiagnose()
    {
        try
        {
            var namen = PilotClientLocator.ListCandidates()
                .Where(p => !p.IsSystemWide)
                .Select(p => $"{p.ProcessName}[{PilotClientLocator.Rank(p.ProcessName)}]")
                .ToList();
            return namen.Count > 0 ? string.Join(", ", namen) : "(keine erkannt)";
        }
        catch { return "—"; }
    }

    /// <summary>
    /// Trägt eine Laufzeit-Beobachtung (Schwellenanhebung) in das Funklog
    /// der Sitzung ein.
    /// </summary>
    private void SchreibeHinweis(string text)
        => SchreibeInsProtokoll($"{DateTime.Now:HH:mm:ss}  ** {text}" + Environment.NewLine + Environment.NewLine);

    /// <summary>Einheitlicher Weg ins Funklog der Sitzung.</summary>
    private void SchreibeInsProtokoll(string text)
    {
        if (SessionDirectory is null) return;
        try
        {
            File.AppendAllText(Path.Combine(SessionDirectory, "funklog.txt"), text);
        }
        catch (IOException) { /* the transcript is a convenience */ }
    }

    private string? SaveRecording(RadioSegment segment)
    {
        if (SessionDirectory is null) return null;
        try
        {
            var path = Path.Combine(SessionDirectory,
                $"{segment.StartedAt:HHmmss}-{segment.Duration.TotalSeconds:00}s.wav");
            // Recordings are written as 16 kHz mono WAV from the segment's 16-bit PCM.
            File.WriteAllBytes(path, WavEncoder.Encode(segment.Pcm, 16000, 1));
            return path;
        }
        catch (IOException)
        {
            return null;
        }
    }

    private void AppendLog(RadioSegment segment, string? wavPath, string text,
        float confidence, ParsedTransmission parsed, TimeSpan processingTime)
    {
        if (SessionDirectory is null) return;
        try
        {
            // Real-time factor: processing time divided by audio length.
            // Anything near 1.0 is running flat out; below means headroom.
            var rtf = segment.Duration.TotalSeconds > 0
                ? processingTime.TotalSeconds / segment.Duration.TotalSeconds
                : 0d;

            var entry =
                $"{segment.StartedAt:HH:mm:ss}  {segment.Duration.TotalSeconds,4:F1} s" +
                $"  Sicherheit {confidence:P0}  Rechenzeit {processingTime.TotalSeconds:F1}s (x{rtf:F1})" +
                (parsed.IsForUs ? "  AN UNS" : string.Empty) + Environment.NewLine +
                $"  Datei    {Path.GetFileName(wavPath) ?? "—"}" + Environment.NewLine +
                $"  Erkannt  {(text.Length > 0 ? text : "—")}" + Environment.NewLine +
                $"  Antwort  {(parsed.IsUnderstood ? parsed.BuildReadback(Context) : "—")}" + Environment.NewLine +
                Environment.NewLine;

            File.AppendAllText(Path.Combine(SessionDirectory, "funklog.txt"), entry);
        }
        catch (IOException) { /* the transcript is a convenience */ }
    }
}
