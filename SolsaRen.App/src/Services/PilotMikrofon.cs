using NAudio.Wave;
using SolsaRen.Audio;

namespace SolsaRen.App.Services;

/// <summary>
/// Nimmt das eigene Mikrofon des Piloten auf (16 kHz, mono, PCM16) und schneidet es wie den Funk in Sätze;
/// jeder Satz trägt die Ortszeit seines Beginns wie die Sprüche der Lotsen.
/// </summary>
public sealed class PilotMikrofon : IDisposable
{
    private const int Abtastrate = 16000;

    private readonly RadioSegmenter _segmenter = new();
    private WaveInEvent? _eingang;

    public PilotMikrofon()
    {
        _segmenter.SegmentCompleted += (_, satz) => SatzFertig?.Invoke(this, satz);
    }

    public event EventHandler<RadioSegment>? SatzFertig;

    public event EventHandler<string>? Gestoert;

    public bool NimmtAuf => _eingang is not null;

    /// <summary>Die Aufnahmegeräte; ohne Treiber (oder außerhalb von Windows) keine.</summary>
    public static IReadOnlyList<MikrofonEintrag> Liste()
    {
        try
        {
            return Enumerable.Range(0, WaveInEvent.DeviceCount)
                .Select(nummer => new MikrofonEintrag(nummer, WaveInEvent.GetCapabilities(nummer).ProductName))
                .ToList();
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException or NAudio.MmException)
        {
            return [];
        }
    }

    /// <param name="nummer">Gerätenummer; -1 ist das Standardgerät.</param>
    public void Starte(int nummer)
    {
        if (_eingang is not null)
            return;
        try
        {
            _eingang = new WaveInEvent { DeviceNumber = nummer, WaveFormat = new WaveFormat(Abtastrate, 16, 1), BufferMilliseconds = 50 };
            _eingang.DataAvailable += (_, e) => _segmenter.Append(e.Buffer, e.BytesRecorded);
            _eingang.RecordingStopped += (_, e) =>
            {
                if (e.Exception is not null)
                    Gestoert?.Invoke(this, e.Exception.Message);
            };
            _eingang.StartRecording();
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException or NAudio.MmException or InvalidOperationException)
        {
            _eingang?.Dispose();
            _eingang = null;
            Gestoert?.Invoke(this, ex.Message);
        }
    }

    public void Stoppe()
    {
        if (_eingang is null)
            return;
        _eingang.StopRecording();
        _eingang.Dispose();
        _eingang = null;
        _segmenter.Flush();
    }

    public void Dispose() => Stoppe();
}
