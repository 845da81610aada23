namespace SolsaRen.Licensing;

/// <summary>Ein Recht auf ein Produkt, befristet oder unbefristet.</summary>
public sealed record Recht(Produkt Product, DateTime? ExpiresAt)
{
    /// <summary>Null = unbefristet.</summary>
    public bool IsLifetime => ExpiresAt is null;
    /// <summary>
    /// Expiry is exclusive: at exactly ExpiresAt the right is no longer active.
    /// </summary>
    public bool IsActive(DateTime jetzt) => ExpiresAt is null || ExpiresAt > jetzt;
}
