namespace SolsaRen.Audio;

/// <summary>Ein ausgeschnittenes Stück Sprechfunk als rohes PCM.</summary>
public sealed record RadioSegment(byte[] Pcm, TimeSpan Duration, DateTime StartedAt);
