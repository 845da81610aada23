using System.Net.Http.Headers;
using System.Text.Json;

namespace SolsaRen.Speech;

/// <summary>
/// Spracherkennung auf einem Server mit der HTTP-Schnittstelle des whisper.cpp-Servers: das Audio geht
/// als WAV per multipart an <c>/inference</c>, zurück kommt JSON mit dem Text.
/// </summary>
public sealed class RemoteWhisperRecognizer : ISpeechRecognizer
{
    private const int SampleRate = 16000;

    private readonly HttpClient _http;

    public RemoteWhisperRecognizer(Uri serverAddress)
    {
        _http = new HttpClient { BaseAddress = serverAddress, Timeout = TimeSpan.FromSeconds(60) };
    }

    public string Name => "whisper-server " + _http.BaseAddress!.Authority;

    /// <summary>Ob der Server überhaupt antwortet.</summary>
    public async Task<bool> IsReachableAsync(CancellationToken cancellationToken)
    {
        try
        {
            using var antwort = await _http.GetAsync("", cancellationToken).ConfigureAwait(false);
            return antwort.IsSuccessStatusCode;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            return false;
        }
    }

    public async Task<TranscriptionResult> TranscribeAsync(float[] samples, string prompt = "", CancellationToken cancellationToken = default)
    {
        if (samples.Length == 0)
            return TranscriptionResult.Empty;

        var dauer = TimeSpan.FromSeconds(samples.Length / (double)SampleRate);
        var uhr = System.Diagnostics.Stopwatch.StartNew();
        using var inhalt = new MultipartFormDataContent();
        var datei = new ByteArrayContent(Wav(samples));
        datei.Headers.ContentType = new MediaTypeHeaderValue("audio/wav");
        inhalt.Add(datei, "file", "audio.wav");
        inhalt.Add(new StringContent("json"), "response_format");
        inhalt.Add(new StringContent("0.0"), "temperature");
        if (!string.IsNullOrWhiteSpace(prompt))
            inhalt.Add(new StringContent(prompt), "prompt");

        using var antwort = await _http.PostAsync("inference", inhalt, cancellationToken).ConfigureAwait(false);
        antwort.EnsureSuccessStatusCode();
        using var dokument = JsonDocument.Parse(await antwort.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false));
        var text = dokument.RootElement.TryGetProperty("text", out var wert) ? wert.GetString()?.Trim() ?? string.Empty : string.Empty;
        uhr.Stop();
        return new TranscriptionResult(
            text.Length == 0 ? [] : [new TranscribedSegment(TimeSpan.Zero, dauer, text, 0f)], dauer, uhr.Elapsed);
    }

    /// <summary>16-kHz-Mono-PCM16 im WAV-Rahmen.</summary>
    private static byte[] Wav(float[] samples)
    {
        using var puffer = new MemoryStream();
        using var schreiber = new BinaryWriter(puffer);
        var daten = samples.Length * 2;
        schreiber.Write("RIFF"u8);
        schreiber.Write(36 + daten);
        schreiber.Write("WAVEfmt "u8);
        schreiber.Write(16);
        schreiber.Write((short)1);
        schreiber.Write((short)1);
        schreiber.Write(SampleRate);
        schreiber.Write(SampleRate * 2);
        schreiber.Write((short)2);
        schreiber.Write((short)16);
        schreiber.Write("data"u8);
        schreiber.Write(daten);
        foreach (var probe in samples)
            schreiber.Write((short)(Math.Clamp(probe, -1f, 1f) * short.MaxValue));
        schreiber.Flush();
        return puffer.ToArray();
    }

    public void Dispose() => _http.Dispose();
}
