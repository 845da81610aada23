namespace SolsaRen.Speech;

/// <summary>
/// The speech recognition engine.
/// </summary>
public enum SpeechEngine
{
    /// <summary>
    /// Whisper (Whisper.net).
    /// </summary>
    Whisper,
    /// <summary>
    /// Parakeet (Sherpa-ONNX).
    /// </summary>
    Parakeet
}
