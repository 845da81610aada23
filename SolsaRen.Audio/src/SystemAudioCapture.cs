using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace SolsaRen.Audio;

/// <summary>
/// Nimmt alles auf, was ein Ausgabegerät wiedergibt (WASAPI-Loopback), und liefert es wie
/// <see cref="ProcessLoopbackCapture"/> als 16-kHz-Mono-PCM16.
/// </summary>
public sealed class SystemAudioCapture(string? deviceId) : IAudioCapture
{
    private WasapiLoopbackCapture? _capture;
    private double _position;
    private float _letzte;

    public event EventHandler<AudioDataEventArgs>? DataAvailable;

    public event EventHandler<Exception>? Faulted;

    public void Start()
    {
        if (_capture is not null)
            return;
        if (!OperatingSystem.IsWindows())
            throw new PlatformNotSupportedException("Die Aufnahme eines Ausgabegeräts benötigt Windows.");

        // Null means the system's default output device.
        using var geraete = new MMDeviceEnumerator();
        var capture = deviceId is null ? new WasapiLoopbackCapture() : new WasapiLoopbackCapture(geraete.GetDevice(deviceId));
        _capture = capture;
        capture.DataAvailable += (_, e) =>
        {
            var pcm = Wandle(e.Buffer, e.BytesRecorded, capture.WaveFormat);
            if (pcm.Length > 0)
                DataAvailable?.Invoke(this, new AudioDataEventArgs(pcm, pcm.Length));
        };
        capture.RecordingStopped += (_, e) =>
        {
            if (e.Exception is not null)
                Faulted?.Invoke(this, e.Exception);
        };
        capture.StartRecording();
    }

    public void Stop()
    {
        _capture?.StopRecording();
        _capture?.Dispose();
        _capture = null;
    }

    /// <summary>
    /// Mischt die Kanäle des Geräteformats (32-Bit-Float oder 16-Bit-PCM) zu Mono und rechnet linear
    /// auf 16 kHz um; die Lage zwischen zwei Blöcken bleibt erhalten.
    /// </summary>
    private byte[] Wandle(byte[] puffer, int anzahl, WaveFormat format)
    {
        var fliess = format.Encoding == WaveFormatEncoding.IeeeFloat
            || (format is WaveFormatExtensible ext && ext.SubFormat == NAudio.Dmo.AudioMediaSubtypes.MEDIASUBTYPE_IEEE_FLOAT);
        var probe = format.BitsPerSample / 8;
        var rahmen = anzahl / format.BlockAlign;
        var schritt = format.SampleRate / (double)ProcessLoopbackCapture.SampleRate;
        var ziel = new List<byte>(rahmen * 2 * ProcessLoopbackCapture.SampleRate / format.SampleRate + 2);
        for (var i = 0; i < rahmen; i++)
        {
            var summe = 0f;
            for (var k = 0; k < format.Channels; k++)
            {
                var stelle = i * format.BlockAlign + k * probe;
                summe += fliess ? BitConverter.ToSingle(puffer, stelle) : BitConverter.ToInt16(puffer, stelle) / 32768f;
            }
            var wert = summe / format.Channels;
            // Each output sample lies between the previous input sample and this one.
            for (; _position <= 1; _position += schritt)
            {
                var probeNeu = _letzte + (wert - _letzte) * (float)_position;
                var ganz = (short)(Math.Clamp(probeNeu, -1f, 1f) * short.MaxValue);
                ziel.Add((byte)ganz);
                ziel.Add((byte)(ganz >> 8));
            }
            _position -= 1;
            _letzte = wert;
        }
        return [.. ziel];
    }

    public void Dispose() => Stop();
}
