namespace SolsaRen.Licensing;

/// <summary>Der signierte Berechtigungs-Inhalt.</summary>
public sealed record BerechtigungsDaten(
    string KeyHint,
    string Machine,
    IReadOnlyList<Recht> Rights,
    IReadOnlyList<Geraet> Devices,
    int MaxDevices,
    DateTime IssuedAt,
    DateTime ValidUntil)
{
    /// <summary>
    /// Several rights for one product may coexist; any single active one suffices.
    /// </summary>
    public bool Has(Produkt produkt, DateTime jetzt) =>
        Rights.Any(r => r.Product == produkt && r.IsActive(jetzt));

    /// <summary>
    /// Bis wann das Produkt gilt. Ist eines der aktiven Rechte unbefristet, heisst
    /// das null; sonst das spaeteste Ablaufdatum. Keine aktive Berechtigung heisst
    /// ebenfalls null.
    /// </summary>
    public DateTime? ExpiryOf(Produkt produkt, DateTime jetzt)
    {
        // Expired rights are dropped first, so an old lifetime-free right cannot extend anything.
        var rechte = Rights.Where(r => r.Product == produkt && r.IsActive(jetzt)).ToList();
        if (rechte.Count == 0) return null;
        // Null here means unlimited, unlike the null above, which means no right; callers must
        // check Has to tell them apart.
        if (rechte.Any(r => r.IsLifetime)) return null;
        return rechte.Max(r => r.ExpiresAt);
    }
}
