namespace SolsaRen.Speech;

/// <summary>Fortschritt eines Modell-Downloads.</summary>
public sealed record ModelDownloadProgress(long BytesReceived, long? TotalBytes)
{
    /// <summary>Anteil 0..1; <c>null</c>, wenn der Server keine Größe nennt.</summary>
    public double? Fraction => TotalBytes is > 0 ? (double)BytesReceived / TotalBytes.Value : null;
}
