/*
 * Exercises signed entitlement tokens end to end. A fresh key pair issues a token, the token is
 * written to a file, and Lizenzpruefung checks it against product, machine, validity time and
 * public key. Further tests tamper with tokens and check key normalisation and the machine
 * fingerprint.
 */
using SolsaRen.Licensing;

namespace SolsaRen.Tests.Licensing;

public class EntitlementTests
{
    /// <summary>
    /// Fixed key plus the given machine, rights and end of validity; the other time lies one hour
    /// in the past.
    /// </summary>
    private static BerechtigungsDaten Daten(string machine, DateTime validUntil, params Recht[] rechte) =>
        new("ATCA-…-STUVW", machine, rechte, [], 2, DateTime.UtcNow.AddHours(-1), validUntil);

    [Fact]
    public void Token_passes_only_with_its_own_key_for_this_machine_in_time()
    {
        var (privat, oeffentlich) = BerechtigungsToken.NeuesSchluesselpaar();
        var morgen = DateTime.UtcNow.AddDays(1);
        var token = BerechtigungsToken.Ausstellen(Daten(HardwareId.Current, morgen, new Recht(Produkt.STANDARD, null)), privat);
        var pfad = Path.GetTempFileName();
        try
        {
            File.WriteAllText(pfad, token);
            Assert.True(Lizenzpruefung.Erlaubt(pfad, Produkt.STANDARD, oeffentlich));
            Assert.False(Lizenzpruefung.Erlaubt(pfad, Produkt.ACADEMY, oeffentlich));
            // Without the matching public key passed in, the same file is refused.
            Assert.False(Lizenzpruefung.Erlaubt(pfad, Produkt.STANDARD));
            Assert.Equal(oeffentlich, BerechtigungsToken.OeffentlicherSchluessel(privat));

            string Mit(BerechtigungsDaten daten) => BerechtigungsToken.Ausstellen(daten, privat);
            // GiltHier rejects a token for another machine or one that ended a minute ago. A right
            // with a past expiry is not granted even inside a valid token.
            Assert.False(Lizenzpruefung.GiltHier(BerechtigungsToken.Lesen(Mit(Daten("OTHER", morgen)), oeffentlich)!));
            Assert.False(Lizenzpruefung.GiltHier(BerechtigungsToken.Lesen(Mit(Daten(HardwareId.Current, DateTime.UtcNow.AddMinutes(-1))), oeffentlich)!));
            var abgelaufen = Daten(HardwareId.Current, morgen, new Recht(Produkt.ACADEMY, DateTime.UtcNow.AddDays(-1)));
            Assert.False(abgelaufen.Has(Produkt.ACADEMY, DateTime.UtcNow));
            Assert.False(Lizenzpruefung.Erlaubt(pfad + ".missing", Produkt.STANDARD, oeffentlich));
        }
        finally
        {
            File.Delete(pfad);
        }
    }

    [Fact]
    public void Broken_or_tampered_tokens_are_refused()
    {
        var (privat, oeffentlich) = BerechtigungsToken.NeuesSchluesselpaar();
        var token = BerechtigungsToken.Ausstellen(Daten(HardwareId.Current, DateTime.UtcNow.AddDays(1), new Recht(Produkt.STANDARD, null)), privat);
        var fremd = BerechtigungsToken.Ausstellen(Daten("OTHER", DateTime.UtcNow.AddDays(9), new Recht(Produkt.ACADEMY, null)), privat);

        Assert.NotNull(BerechtigungsToken.Lesen(token, oeffentlich));
        // Joining the first dot-separated part of one token to the second part of another, adding
        // a third part, or passing unreadable text all return null instead of throwing.
        Assert.Null(BerechtigungsToken.Lesen(fremd.Split('.')[0] + "." + token.Split('.')[1], oeffentlich));
        Assert.Null(BerechtigungsToken.Lesen(token + ".x", oeffentlich));
        Assert.Null(BerechtigungsToken.Lesen("%%%.***", oeffentlich));
        Assert.Null(BerechtigungsToken.Lesen(null));
    }

    [Fact]
    public void Keys_are_normalised_and_the_machine_has_a_stable_fingerprint()
    {
        // Normalize trims, upper-cases and regroups with dashes; three groups of four get the SKY
        // prefix, and a key too short gives an empty string. The fingerprint is 32 uppercase hex
        // digits, repeatable for the same source, and changes with the second argument.
        Assert.Equal("ATCA-ACDEF-GHJKL-MNPQR-STUVW", LicenseKey.Normalize(" atca acdef ghjkl-mnpqr stuvw "));
        Assert.Equal("SKY-ACDE-FGHJ-KLMN", LicenseKey.Normalize("acde fghj klmn"));
        Assert.Equal("", LicenseKey.Normalize("ATCA-SHORT"));
        Assert.True(LicenseKey.LooksLikePaymentReference("12-34 56"));
        Assert.False(LicenseKey.LooksLikePaymentReference("12345A"));
        Assert.Matches("^[0-9A-F]{32}$", HardwareId.Current);
        Assert.Equal(HardwareId.Aus("quelle"), HardwareId.Aus("quelle"));
        Assert.NotEqual(HardwareId.Aus("quelle"), HardwareId.Aus("quelle", "SolsaRen:"));
    }
}
