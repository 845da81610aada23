namespace SolsaRen.Speech;

/// <summary>
/// Performance level for speech recognition (quality vs. speed tradeoff).
/// </summary>
public enum Leistungsstufe
{
    /// <summary>
    /// Automatic performance level.
    /// </summary>
    Auto,

    /// <summary>
    /// Light performance.
    /// </summary>
    Light,

    /// <summary>
    /// High quality performance.
    /// </summary>
    Quality
}
