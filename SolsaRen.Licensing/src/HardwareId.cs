using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace SolsaRen.Licensing;

/// <summary>Geraete-Fingerabdruck dieses Rechners.</summary>
public static class HardwareId
{
    /// <summary>Salz des Fingerabdrucks von heute — eingefroren, weil er in
    /// Bestandslizenzen steckt.</summary>
    public const string Salz = "EasyATC:";

    /// <summary>
    /// Alte Salze — aeltere Lizenzen koennen ueber jedes der drei kommen.
    /// </summary>
    public static readonly string[] FruehereSalze = { "SolsaRen:", "EasyATC:v2:", "EasyATC:" };

    /// <summary>32-stelliger Fingerabdruck dieses Rechners.</summary>
    public static string Current { get; } = Aus(MachineGuid() ?? Anzeigename());

    /// <summary>
    /// Was dieser Rechner frueher hiess — ein Wert je Eintrag aus <see cref="FruehereSalze"/>.
    /// Nur fuer die Suche nach Bestandslizenzen, nie fuer die Anzeige.
    /// </summary>
    public static IReadOnlyList<string> Fruehere { get; } =
        FruehereSalze.Select(Salz => Aus(MachineGuid() ?? Anzeigename(), Salz)).ToArray();

    /// <summary>
    /// Fingerabdruck aus einem beliebigen Kennungs-Ausgangswert mit dem heutigen Salz.
    /// </summary>
    public static string Aus(string quelle) => Aus(quelle, Salz);

    /// <summary>
    /// Mit Salz — so entstehen auch die Werte unter <see cref="FruehereSalze"/>.
    /// </summary>
    public static string Aus(string quelle, string salz)
    {
        // Salt comes first, so the same source under a different salt yields an unrelated
        // fingerprint.
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(salz + quelle));
        // Keeps the first 16 of the 32 hash bytes, giving 32 uppercase hex characters.
        return Convert.ToHexString(hash.AsSpan(0, 16));
    }

    private const string SchluesselPfad = @"SOFTWARE\Microsoft\Cryptography";
    private const string SchluesselName = "MachineGuid";

    /// <summary>
    /// Die Windows-Geraetenummer; ohne sie greift der Anzeigename.
    /// </summary>
    private static string? MachineGuid()
    {
        // On other systems the fallback from Anzeigename always applies.
        if (!OperatingSystem.IsWindows()) return null;
        try
        {
            using var k = Registry.LocalMachine.OpenSubKey(SchluesselPfad);
            // A missing key or a non-string value also yields null and falls back to Anzeigename.
            return k?.GetValue(SchluesselName) as string;
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException)
        {
            // Lacking read rights is treated like a missing value, not as an error.
            return null;
        }
    }

    /// <summary>Ersatz ohne Windows-Geraetenummer: Rechner, Benutzer und Kernzahl.</summary>
    private static string Anzeigename() =>
        $"{Environment.MachineName}|{Environment.UserName}|{Environment.ProcessorCount}";
}
