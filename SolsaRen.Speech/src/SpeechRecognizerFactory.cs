/*
 * Builds a recognizer chosen by the model's engine. CreateAsync first makes sure the model is on
 * disk through a store, then passes the resulting path to Create.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaRen.Speech;

public static class SpeechRecognizerFactory
{
    /// <summary>
    /// Downloads the model if needed and creates a recogniser for it.
    /// </summary>
    public static async Task<ISpeechRecognizer> CreateAsync(SpeechModelInfo model,
        SpeechModelStore? store = null, IProgress<ModelDownloadProgress>? progress = null,
        CancellationToken cancellationToken = default, int? threads = null)
    {
        // Without a store, the default folder is used.
        store ??= new SpeechModelStore();
        var path = await store.EnsureAvailableAsync(model, progress, cancellationToken).ConfigureAwait(false);
        return Create(model, path, threads);
    }

    /// <summary>
    /// No download happens here; path must already point to the model's file or folder. Threads is
    /// passed through unchanged, and unknown engines throw NotSupportedException.
    /// </summary>
    public static ISpeechRecognizer Create(SpeechModelInfo model, string path, int? threads = null) =>
        model.Engine switch
        {
            SpeechEngine.Whisper  => new WhisperRecognizer(path, threads),
            SpeechEngine.Parakeet => new ParakeetRecognizer(path, threads),
            _ => throw new System.NotSupportedException($"Unknown speech engine {model.Engine}"),
        };
}
