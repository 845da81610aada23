namespace SolsaRen.Audio;

/// <summary>
/// Einstellungen für das Ausschneiden von Sprechfunk aus dem laufenden Ausgabestrom.
/// </summary>
/// <remarks>
/// Öffnungs- und Schließschwelle sind Vielfache eines gleitenden Grundpegels,
/// nach unten begrenzt durch <see cref="MinimumLevel"/>.
/// </remarks>
public sealed class RadioSegmenterOptions
{
    /// <summary>Beginn ab diesem Vielfachen des Grundpegels.</summary>
    public float OpenFactor { get; set; } = 3f;

    /// <summary>Ende unter diesem Vielfachen des Grundpegels.</summary>
    public float CloseFactor { get; set; } = 1.8f;

    /// <summary>
    /// Untere Grenze der Schwelle (linearer Pegel).
    /// </summary>
    public float MinimumLevel { get; set; } = 0.004f;

    /// <summary>Mindestlänge eines Eintrags; kürzere werden verworfen.</summary>
    public TimeSpan MinimumSpeech { get; set; } = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// Stille, nach der ein laufender Eintrag beendet wird.
    /// </summary>
    public TimeSpan SilenceHangover { get; set; } = TimeSpan.FromMilliseconds(700);

    /// <summary>Harte Obergrenze der Länge eines Eintrags.</summary>
    public TimeSpan MaximumLength { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>Vorlauf vor dem Einsetzen, gegen hörbar abgeschnittene Anfänge.</summary>
    public TimeSpan PreRoll { get; set; } = TimeSpan.FromMilliseconds(300);
}
