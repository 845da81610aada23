namespace SolsaRen.Licensing;

/// <summary>Antwort auf die Freigabe eines Geräts.</summary>
public sealed record FreigabeAntwort(bool Ok, string Message);
