/*
 * Holds what a version-1 license check sends to the server: the key, this machine's hardware ID,
 * the program version and optionally earlier hardware IDs. CheckAsync fills it and posts it as
 * JSON.
 */
namespace SolsaRen.Licensing;

public sealed record LicenseRequest
{
    public LicenseRequest(string Key, string HardwareId, string Version, IReadOnlyList<string>? PreviousHardwareIds = null)
    {
        this.Key = Key;
        this.HardwareId = HardwareId;
        this.Version = Version;
        this.PreviousHardwareIds = PreviousHardwareIds;
    }

    public string Key { get; init; }

    public string HardwareId { get; init; }

    public string Version { get; init; }

    public IReadOnlyList<string>? PreviousHardwareIds { get; init; }

    /// <summary>
    /// Unpacks the four values in constructor order, like a positional record.
    /// </summary>
    public void Deconstruct(out string Key, out string HardwareId, out string Version, out IReadOnlyList<string>? PreviousHardwareIds)
    {
        Key = this.Key;
        HardwareId = this.HardwareId;
        Version = this.Version;
        PreviousHardwareIds = this.PreviousHardwareIds;
    }
}
