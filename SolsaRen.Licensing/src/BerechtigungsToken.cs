/*
 * Issues and checks offline entitlement tokens. Ausstellen serializes BerechtigungsDaten to
 * web-style JSON with enum names as strings, signs those bytes with Ed25519, and joins both parts
 * in base64url with a dot. Lesen splits the token, decodes it and verifies it against a public
 * key, and only then deserializes the same bytes. NeuesSchluesselpaar and OeffentlicherSchluessel
 * exchange keys as standard base64 of the raw key encodings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;

namespace SolsaRen.Licensing;

/// <summary>
/// Signierte Berechtigungen, offline. Format "base64url(json).base64url(ed25519)",
/// gegen einen eigenen, getrennten Schluessel.
/// </summary>
public static class BerechtigungsToken
{
    /// <summary>
    /// Der oeffentliche Berechtigungs-Schluessel — die Hilfe prueft damit die
    /// Signatur des Berechtigungsblocks.
    /// </summary>
    public const string ServerPublicKey = "OcETgWICX8IS3HP8I+jwGnRz/K1V9Djs1Pm8PlkV5Ns=";

    /// <summary>
    /// Ausstellen and Lesen both use this, so property names and enum spellings match on both
    /// sides.
    /// </summary>
    private static readonly JsonSerializerOptions Opts = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() }
    };

    public static (string privateKey, string publicKey) NeuesSchluesselpaar()
    {
        var gen = new Ed25519KeyPairGenerator();
        gen.Init(new Ed25519KeyGenerationParameters(new SecureRandom()));
        var paar = gen.GenerateKeyPair();
        return (Convert.ToBase64String(((Ed25519PrivateKeyParameters)paar.Private).GetEncoded()),
                Convert.ToBase64String(((Ed25519PublicKeyParameters)paar.Public).GetEncoded()));
    }

    public static string OeffentlicherSchluessel(string privateKey)
    {
        var priv = new Ed25519PrivateKeyParameters(Convert.FromBase64String(privateKey), 0);
        return Convert.ToBase64String(priv.GeneratePublicKey().GetEncoded());
    }

    public static string Ausstellen(BerechtigungsDaten daten, string privateKey)
    {
        byte[] inhalt = JsonSerializer.SerializeToUtf8Bytes(daten, Opts);
        var signer = new Ed25519Signer();
        signer.Init(true, new Ed25519PrivateKeyParameters(Convert.FromBase64String(privateKey), 0));
        signer.BlockUpdate(inhalt, 0, inhalt.Length);
        // The signature covers the exact JSON bytes, so Lesen verifies those bytes before parsing
        // and never re-serializes them.
        return B64U(inhalt) + "." + B64U(signer.GenerateSignature());
    }

    /// <summary>Null bei jeder Abweichung: verstuemmelt, falsche Signatur oder nicht lesbar.</summary>
    public static BerechtigungsDaten? Lesen(string? token, string publicKey = ServerPublicKey)
    {
        if (string.IsNullOrWhiteSpace(token)) return null;
        var teile = token.Split('.');
        // A token with a missing or extra dot is rejected before any decoding.
        if (teile.Length != 2) return null;
        try
        {
            byte[] inhalt = UnB64U(teile[0]);
            byte[] signatur = UnB64U(teile[1]);
            var verifier = new Ed25519Signer();
            verifier.Init(false, new Ed25519PublicKeyParameters(Convert.FromBase64String(publicKey), 0));
            verifier.BlockUpdate(inhalt, 0, inhalt.Length);
            return verifier.VerifySignature(signatur)
                ? JsonSerializer.Deserialize<BerechtigungsDaten>(inhalt, Opts)
                : null;
        }
        catch (Exception ex) when (ex is FormatException or JsonException or ArgumentException)
        {
            // Bad base64, malformed JSON and argument errors all end here as null; any other
            // exception type still propagates to the caller.
            return null;
        }
    }

    private static string B64U(byte[] daten) =>
        Convert.ToBase64String(daten).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static byte[] UnB64U(string text)
    {
        var std = text.Replace('-', '+').Replace('_', '/');
        // Restores the padding that B64U trimmed: a 22-character part gets (4 - 22 % 4) % 4 = 2
        // '=' signs, and a multiple of four gets none.
        return Convert.FromBase64String(std.PadRight(std.Length + (4 - std.Length % 4) % 4, '='));
    }
}
