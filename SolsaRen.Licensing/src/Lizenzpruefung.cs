using System;
using System.IO;
using System.Linq;

namespace SolsaRen.Licensing;

/// <summary>
/// Prueft, ob dieser Rechner das SolsaRen-Programmpaket nutzen darf.
/// </summary>
public static class Lizenzpruefung
{
    /// <summary>
    /// Passt der Token zu genau diesem Rechner und ist die Lizenz noch gueltig?
    /// <para>
    /// Die Lizenz endet am <c>ValidUntil</c> im Token.
    /// </para>
    /// </summary>
    public static bool GiltHier(BerechtigungsDaten daten)
    {
        var jetzt = DateTime.UtcNow;

        // Comparison ignores case. A token issued for an earlier hardware ID of this machine is
        // still accepted.
        if (!string.Equals(daten.Machine, HardwareId.Current, StringComparison.OrdinalIgnoreCase)
            && !HardwareId.Fruehere.Contains(daten.Machine, StringComparer.OrdinalIgnoreCase))
        {
            return false;
        }

        // IssuedAt may be up to one day in the future. ValidUntil must be strictly later than now.
        return daten.ValidUntil > jetzt && daten.IssuedAt < jetzt.AddDays(1);
    }

    public static bool Erlaubt(
        string tokenPfad,
        Produkt produkt,
        string publicKey = "OcETgWICX8IS3HP8I+jwGnRz/K1V9Djs1Pm8PlkV5Ns=")
    {
        try
        {
            if (!File.Exists(tokenPfad))
            {
                return false;
            }

            // A token that cannot be read or verified comes back as null and is refused below.
            var daten = BerechtigungsToken.Lesen(File.ReadAllText(tokenPfad), publicKey);

            return daten is not null
                && GiltHier(daten)
                && daten.Has(produkt, DateTime.UtcNow);
        }
        catch (IOException)
        {
            return false;
        }
    }
}
