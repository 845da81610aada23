/*
 * Describes one device entry carried in the signed entitlement data.
 */
namespace SolsaRen.Licensing;

public sealed record Geraet(string Id, string Name, DateTime LastSeen, bool IsThis);
