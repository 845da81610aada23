using NAudio.Wave;
using SolsaRen.Core;
using SolsaRen.Speech;

namespace SolsaRen.App.Services;

// Tastendruck am Mikrofon: aufgenommen wird zwischen Starte und Stoppe, und die Probe
// durchläuft dieselbe Aufbereitung wie der Live-Modus.
public sealed class AcademyMikrofon : IDisposable
{
    private const int Abtastrate = 16000;

    private WaveInEvent? _eingang;
    private ISpeechRecognizer? _erkennung;
    private readonly MemoryStream _aufnahme = new();

    // Kürzer gilt als Fehlgriff — und Whisper soll nichts Winziges bekommen.
    public static readonly TimeSpan MindestLaenge = TimeSpan.FromMilliseconds(400);

    // Darüber hinaus wird nichts mehr mitgeschnitten — ein hängender Tastendruck läuft also nicht voll.
    // Großzügig genug für einen ganzen Funkspruch am Stück (Korpus-Messung: nie über 15 s).
    public static readonly TimeSpan HoechstLaenge = TimeSpan.FromSeconds(25);

    public static bool HatMikrofon => WaveInEvent.DeviceCount > 0;

    public bool NimmtAuf => _eingang is not null;

    // Mikrofon-Pegel in 0..1 — treibt die Pegelanzeige.
    public event EventHandler<float>? Pegel;

    public void Starte()
    {
        if (_eingang is not null || !HatMikrofon)
            return;
        // Empties the buffer so a new press never keeps audio from the one before.
        _aufnahme.SetLength(0);
        _eingang = new WaveInEvent { WaveFormat = new WaveFormat(Abtastrate, 16, 1), BufferMilliseconds = 50 };
        _eingang.DataAvailable += (_, e) =>
        {
            // The limit is in bytes: 25 s × 16000 samples × 2 bytes = 800000. Past it audio is
            // dropped, but the level meter keeps updating.
            if (_aufnahme.Length < HoechstLaenge.TotalSeconds * Abtastrate * 2)
                _aufnahme.Write(e.Buffer, 0, e.BytesRecorded);
            Pegel?.Invoke(this, PcmConverter.PeakLevel(e.Buffer.AsSpan(0, e.BytesRecorded)));
        };
        _eingang.StartRecording();
    }

    // Nimmt die Aufnahme und gibt sie als Whisper-Probe zurück — oder eine leere Probe im Fehlgriff.
    public float[] Stoppe()
    {
        if (_eingang is null)
            return [];
        _eingang.StopRecording();
        _eingang.Dispose();
        _eingang = null;

        var pcm = _aufnahme.ToArray();
        // Below 400 ms (12800 bytes) an empty sample is returned, and LiesAsync then returns an
        // empty string without loading the model.
        return pcm.Length < MindestLaenge.TotalSeconds * Abtastrate * 2
            ? []
            : PcmConverter.Pcm16ToFloat(pcm);
    }

    public async Task<string> LiesAsync(float[] proben, string prompt, IProgress<ModelDownloadProgress>? fortschritt, CancellationToken abbruch)
    {
        if (proben.Length == 0)
            return string.Empty;
        // Only the first call, which creates the recognizer, is guarded by the marker.
        var ersterSpruch = _erkennung is null;
        try
        {
            if (_erkennung is null)
            {
                // The backend must be configured before the marker is written and the recognizer
                // created, so that the marker records the mode actually loaded.
                WhisperRuntimeSelector.Configure(Absturzschutz.Rechenart(out _));
                Absturzschutz.Beginnt(WhisperRuntimeSelector.Wunsch.ToString());
                _erkennung = await SpeechRecognizerFactory.CreateAsync(SpeechModelCatalog.Default, null, fortschritt, abbruch);
            }
            var ergebnis = await _erkennung.TranscribeAsync(AudioAufbereitung.Aufbereiten(proben), prompt, abbruch);
            return ergebnis.Text;
        }
        finally
        {
            // A managed exception or cancellation also clears the marker; only a hard crash leaves
            // it behind.
            if (ersterSpruch)
                Absturzschutz.Ueberstanden();
        }
    }

    // Die Sitzung gibt den Speicher frei, wenn sie endet; der Dispose räumt nach.
    public void GibModellFrei()
    {
        _erkennung?.Dispose();
        _erkennung = null;
    }

    public void Dispose()
    {
        _eingang?.Dispose();
        _eingang = null;
        GibModellFrei();
        _aufnahme.Dispose();
    }
}
