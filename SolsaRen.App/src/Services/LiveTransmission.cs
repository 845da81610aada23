using SolsaRen.Core;

namespace SolsaRen.App.Services;

/// <summary>Ein erkannter Funkspruch: wann, was, wie sicher, wie lang, wie schnell erkannt, zerlegt, und wo sein Ton liegt.</summary>
public sealed record LiveTransmission(
    DateTime Time,
    string Text,
    float Confidence,
    TimeSpan AudioDuration,
    TimeSpan ProcessingTime,
    ParsedTransmission Parsed,
    string? AudioPath);
