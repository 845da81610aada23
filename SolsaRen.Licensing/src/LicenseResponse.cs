/*
 * IsValid holds only for the Valid state; HasUpdate needs a NewerVersion that is not blank.
 */
namespace SolsaRen.Licensing;

/// <summary>Antwort des Servers auf eine Lizenzprüfung.</summary>
public sealed record LicenseResponse(LicenseState State, string Message, DateTime? ExpiresAt = null, string? NewerVersion = null)
{
    public bool IsValid => State == LicenseState.Valid;

    public bool HasUpdate => !string.IsNullOrWhiteSpace(NewerVersion);
}
