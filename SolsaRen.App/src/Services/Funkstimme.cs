using System.Speech.Synthesis;

namespace SolsaRen.App.Services;

/// <summary>
/// Spricht die Sätze des Lotsen mit der Sprachausgabe des Systems (nur Windows). Ohne Stimme ist
/// <see cref="HatStimme"/> falsch und die Ansicht zeigt den Text.
/// </summary>
public sealed class Funkstimme : IDisposable
{
    private readonly SpeechSynthesizer? _synthese;

    public Funkstimme()
    {
        if (!OperatingSystem.IsWindows())
            return;
        try
        {
            var synthese = new SpeechSynthesizer();
            if (synthese.GetInstalledVoices().Any(v => v.Enabled))
                _synthese = synthese;
            else
                synthese.Dispose();
        }
        catch (Exception ex) when (ex is PlatformNotSupportedException or InvalidOperationException)
        {
        }
    }

    public bool HatStimme => _synthese is not null;

    /// <summary>Spricht den Text; ein Abbruch beendet das Sprechen und wirft <see cref="OperationCanceledException"/>.</summary>
    public async Task SprichAsync(string text, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (_synthese is null)
            return;
        var fertig = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var satz = _synthese.SpeakAsync(text);
        void Beendet(object? sender, SpeakCompletedEventArgs e)
        {
            if (e.Prompt == satz)
                fertig.TrySetResult();
        }
        _synthese.SpeakCompleted += Beendet;
        try
        {
            using (cancellationToken.Register(() => _synthese.SpeakAsyncCancel(satz)))
                await fertig.Task;
            cancellationToken.ThrowIfCancellationRequested();
        }
        finally
        {
            _synthese.SpeakCompleted -= Beendet;
        }
    }

    public void Stopp() => _synthese?.SpeakAsyncCancelAll();

    public void Dispose() => _synthese?.Dispose();
}
