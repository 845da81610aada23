/*
 * Creates and normalizes license keys in two layouts: ATCA keys with four groups of five
 * characters, and SKY keys with three groups of four. Create and CreateSky pick each character
 * from Alphabet with a cryptographic random generator. Both build the same layout that Normalize
 * outputs, so a new key normalizes to itself. Normalize checks only length and prefix, not which
 * characters appear, and HasValidShape and IsSky rely on its result.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SolsaRen.Licensing;

/// <summary>
/// Lizenzschluessel fuer SolsaRen.
/// Alt: "ATCA-XXXXX-XXXXX-XXXXX-XXXXX" (4 Gruppen je 5 Zeichen).
/// Neu: "SKY-XXXX-XXXX-XXXX" (3 Gruppen je 4 Zeichen).
/// </summary>
public static class LicenseKey
{
    /// <summary>Zeichenvorrat der Schluessel.</summary>
    private const string Alphabet = "ACDEFGHJKLMNPQRSTUVWXYZ2345679";

    /// <summary>
    /// Create and Normalize use Payload as the ATCA group count and Check as the ATCA group length,
    /// so an ATCA key carries 20 characters after its prefix.
    /// </summary>
    private const int Payload = 4;
    private const int Check = 5;

    public const string Prefix = "ATCA";
    public const string SkyPrefix = "SKY";
    private const int TailParts = 3;
    private const int SkyPartLength = 4;

    public static string Create()
    {
        var pruefung = new StringBuilder(Prefix);

        for (var blick = 0; blick < Payload; blick++)
        {
            pruefung.Append('-');

            for (var zeichen = 0; zeichen < Check; zeichen++)
            {
                pruefung.Append(Alphabet[RandomNumberGenerator.GetInt32(Alphabet.Length)]);
            }
        }

        return pruefung.ToString();
    }

    /// <summary>
    /// Schreibweise spielt keine Rolle: Gross- und Kleinbuchstaben sowie
    /// Trennzeichen machen aus dem Schluessel nie einen anderen.
    /// </summary>
    public static string Normalize(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return "";
        }

        // Upper-casing and dropping every non-letter, non-digit makes "sky abcd_efgh.jkmn" and
        // "SKY-ABCD-EFGH-JKMN" the same 15-character string "SKYABCDEFGHJKMN".
        var zeichen = new string(input.ToUpperInvariant().Where(char.IsLetterOrDigit).ToArray());

        if (zeichen.StartsWith(SkyPrefix, StringComparison.Ordinal)
            && zeichen.Length == SkyPrefix.Length + TailParts * SkyPartLength)
        {
            zeichen = zeichen[SkyPrefix.Length..];
        }

        // Any 12 characters become a SKY key, with or without a prefix. This test comes before the
        // ATCA branch, so a 12-character input never reaches it.
        if (zeichen.Length == TailParts * SkyPartLength)
        {
            return Teilen(SkyPrefix, zeichen, TailParts, SkyPartLength);
        }

        if (zeichen.StartsWith(Prefix, StringComparison.Ordinal))
        {
            zeichen = zeichen[Prefix.Length..];
        }

        // With or without the ATCA prefix, exactly 20 characters must remain; for example, 19 or
        // 21 give "".
        if (zeichen.Length != Payload * Check)
        {
            return "";
        }

        return Teilen(Prefix, zeichen, Payload, Check);
    }

    /// <summary>
    /// SKY-Schluessel: drei Gruppen je vier zufaellige Zeichen aus demselben
    /// Zeichenvorrat.
    /// </summary>
    public static string CreateSky()
    {
        var ziffern = new char[TailParts * SkyPartLength];

        for (var index = 0; index < ziffern.Length; index++)
        {
            ziffern[index] = Alphabet[RandomNumberGenerator.GetInt32(Alphabet.Length)];
        }

        return Teilen(SkyPrefix, new string(ziffern), TailParts, SkyPartLength);
    }

    /// <summary>SKY-Schluessel erkennt man an ihrem Praefix.</summary>
    public static bool IsSky(string normalized)
    {
        // Expects Normalize output; a raw lower-case "sky-..." returns false.
        return normalized.StartsWith(SkyPrefix + '-', StringComparison.Ordinal);
    }

    /// <summary>Setzt Praefix und gleich lange, mit Bindestrich getrennte Gruppen zusammen.</summary>
    private static string Teilen(string praefix, string zeichen, int gruppen, int laenge)
    {
        var text = new StringBuilder(praefix);

        for (var teil = 0; teil < gruppen; teil++)
        {
            text.Append('-');
            text.Append(zeichen.AsSpan(teil * laenge, laenge));
        }

        return text.ToString();
    }

    public static bool LooksLikePaymentReference(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return false;
        }

        var ziffern = input.Where(char.IsLetterOrDigit).ToArray();
        // "12-34-56" has six digits and yields true; "ABC123" yields false.
        return ziffern.Length >= 6 && ziffern.All(char.IsAsciiDigit);
    }

    public static bool HasValidShape(string input)
        => Normalize(input) != "";
}
