namespace SolsaRen.Audio;

/// <summary>Eine Tonquelle, die 16-kHz-Mono-PCM16 liefert.</summary>
public interface IAudioCapture : IDisposable
{
    /// <summary>Ein Block Ton; auf dem Aufnahme-Thread gemeldet.</summary>
    event EventHandler<AudioDataEventArgs>? DataAvailable;

    /// <summary>Die Aufnahme ist mit diesem Fehler stehen geblieben.</summary>
    event EventHandler<Exception>? Faulted;

    void Start();

    void Stop();
}
