using SolsaRen.Core;

namespace SolsaRen.Audio;

/// <summary>
/// Schneidet einen 16-kHz-Mono-PCM16-Strom in einzelne Übertragungen: eine Übertragung beginnt, wenn der
/// Pegel eines 20-ms-Rahmens die Öffnungsschwelle erreicht, und endet nach <see cref="RadioSegmenterOptions.SilenceHangover"/>
/// unter der Schließschwelle oder bei <see cref="RadioSegmenterOptions.MaximumLength"/>.
/// </summary>
/// <remarks>
/// <see cref="Append"/> läuft auf dem Aufnahme-Thread, <see cref="Flush"/> und <see cref="OpenThreshold"/>
/// auf anderen; alles Innere steht unter einer Sperre, die Ereignisse kommen danach.
/// </remarks>
public sealed class RadioSegmenter(RadioSegmenterOptions options)
{
    private const int BytesProSekunde = 32000;
    private const int Rahmen = 640;

    /// <summary>Wie schnell der Grundpegel ruhigen Rahmen folgt.</summary>
    private const float Nachfuehrung = 0.05f;

    private readonly object _sperre = new();
    private readonly byte[] _rahmen = new byte[Rahmen];
    private readonly Queue<byte[]> _vorlauf = new();
    private readonly MemoryStream _segment = new();
    private int _imRahmen;
    private float _grundpegel;
    private bool _offen;
    private DateTime _beginn;
    private int _stilleBytes;
    private int _vorlaufBytes;
    private int _segmentVorlauf;

    public RadioSegmenter()
        : this(new RadioSegmenterOptions())
    {
    }

    public event EventHandler<RadioSegment>? SegmentCompleted;

    /// <summary>Pegel (RMS 0..1) des zuletzt angehängten Blocks, auf der Skala der Schwellen.</summary>
    public event EventHandler<float>? LevelChanged;

    /// <summary>Die angehobene Öffnungsschwelle, wenn eine Übertragung nicht enden wollte.</summary>
    public event EventHandler<float>? AutomatischNachgefuehrt;

    /// <summary>Ab diesem Pegel beginnt eine Übertragung.</summary>
    public float OpenThreshold
    {
        get
        {
            lock (_sperre) return Oeffnung;
        }
    }

    private float Oeffnung => Math.Max(options.MinimumLevel, _grundpegel * options.OpenFactor);

    private float Schliessung => Math.Min(Oeffnung, Math.Max(options.MinimumLevel, _grundpegel * options.CloseFactor));

    public void Append(byte[] buffer, int count)
    {
        var fertig = new List<RadioSegment>();
        float? angehoben = null;
        float lautester = 0f;
        lock (_sperre)
        {
            // The first byte of this block was recorded one block length ago.
            var blockBeginn = DateTime.Now - Dauer(count);
            for (var i = 0; i < count; i++)
            {
                _rahmen[_imRahmen++] = buffer[i];
                if (_imRahmen < Rahmen)
                    continue;
                _imRahmen = 0;
                var pegel = PcmConverter.RmsLevel(_rahmen);
                lautester = Math.Max(lautester, pegel);
                Verarbeite(pegel, blockBeginn + Dauer(i + 1 - Rahmen), fertig, ref angehoben);
            }
        }
        LevelChanged?.Invoke(this, lautester);
        Melde(fertig, angehoben);
    }

    /// <summary>Beendet eine laufende Übertragung, etwa beim Anhalten der Aufnahme.</summary>
    public void Flush()
    {
        var fertig = new List<RadioSegment>();
        lock (_sperre)
        {
            if (_offen)
                Schliesse(fertig);
            _imRahmen = 0;
            _vorlauf.Clear();
            _vorlaufBytes = 0;
        }
        Melde(fertig, null);
    }

    private void Verarbeite(float pegel, DateTime rahmenBeginn, List<RadioSegment> fertig, ref float? angehoben)
    {
        var kopie = (byte[])_rahmen.Clone();
        if (!_offen)
        {
            if (pegel >= Oeffnung)
            {
                // The pre-roll goes in front, so StartedAt is the time of its first byte.
                _offen = true;
                _stilleBytes = 0;
                _beginn = rahmenBeginn - Dauer(_vorlaufBytes);
                _segmentVorlauf = _vorlaufBytes;
                foreach (var alt in _vorlauf)
                    _segment.Write(alt);
                _segment.Write(kopie);
                _vorlauf.Clear();
                _vorlaufBytes = 0;
                return;
            }
            _grundpegel += (pegel - _grundpegel) * Nachfuehrung;
            _vorlauf.Enqueue(kopie);
            _vorlaufBytes += Rahmen;
            while (_vorlaufBytes > options.PreRoll.TotalSeconds * BytesProSekunde)
                _vorlaufBytes -= _vorlauf.Dequeue().Length;
            return;
        }

        _segment.Write(kopie);
        _stilleBytes = pegel < Schliessung ? _stilleBytes + Rahmen : 0;
        if (Dauer(_segment.Length) >= options.MaximumLength)
        {
            // A transmission that will not end is a steady tone: the floor rises to its level, so
            // the open threshold moves above it.
            _grundpegel = Math.Max(_grundpegel, pegel);
            Schliesse(fertig);
            angehoben = Oeffnung;
        }
        else if (Dauer(_stilleBytes) >= options.SilenceHangover)
        {
            Schliesse(fertig);
        }
    }

    private void Schliesse(List<RadioSegment> fertig)
    {
        var pcm = _segment.ToArray();
        _segment.SetLength(0);
        _offen = false;
        // Only the speech counts toward the minimum, not the pre-roll or the trailing silence.
        if (Dauer(pcm.Length - _segmentVorlauf - _stilleBytes) >= options.MinimumSpeech)
            fertig.Add(new RadioSegment(pcm, Dauer(pcm.Length), _beginn));
        _stilleBytes = 0;
    }

    private void Melde(List<RadioSegment> fertig, float? angehoben)
    {
        if (angehoben is { } schwelle)
            AutomatischNachgefuehrt?.Invoke(this, schwelle);
        foreach (var segment in fertig)
            SegmentCompleted?.Invoke(this, segment);
    }

    private static TimeSpan Dauer(long bytes) => TimeSpan.FromSeconds(bytes / (double)BytesProSekunde);
}
