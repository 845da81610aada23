using System.Text.Json.Serialization;

namespace SolsaRen.Core.Academy;

/// <summary>
/// System.Text.Json reads and writes both counters under the short keys "best" and "done".
/// </summary>
public sealed class PhasenStand
{
    [JsonPropertyName("best")]
    public int Bestwert { get; set; }

    [JsonPropertyName("done")]
    public int Abgeschlossen { get; set; }
}
