using System.Linq;
using NAudio.CoreAudioApi;

namespace SolsaRen.Audio;

/// <summary>
/// Liste der Wiedergabegeräte, auf denen die Ausgabe hörbar gemacht werden kann.
/// </summary>
/// <remarks>
/// Maßgeblich ist die stabile Endpunkt-Id, nicht ein Index.
/// </remarks>
public static class AudioRenderDevices
{
    /// <summary>Standardgerät des Systems, falls vorhanden.</summary>
    public static string? StandardId()
    {
        try
        {
            // The enumerator is shared with StandardIdIntern and released here; StandardIdIntern
            // must not dispose it.
            using var enumerator = new MMDeviceEnumerator();
            return StandardIdIntern(enumerator);
        }
        catch
        {
            // Any Core Audio failure, including a missing enumerator, yields null instead of an
            // exception.
            return null;
        }
    }

    /// <summary>Angezeigter Name zu einer Id, falls das Gerät noch angeschlossen ist.</summary>
    public static string? NameVon(string? id)
    {
        // Null or empty ids never trigger an enumeration; an id of an unplugged device also yields
        // null.
        return string.IsNullOrEmpty(id)
            ? null
            : Liste().FirstOrDefault(g => g.Id == id)?.Name;
    }

    /// <summary>
    /// Returns null when no default render endpoint exists, so callers must accept a null standard.
    /// </summary>
    private static string? StandardIdIntern(MMDeviceEnumerator enumerator)
    {
        try
        {
            using var device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            return device.ID;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>Aktive Wiedergabegeräte, Standardgerät zuerst.</summary>
    public static IReadOnlyList<AusgabeGeraet> Liste()
    {
        List<AusgabeGeraet> ergebnis = new();
        try
        {
            using var enumerator = new MMDeviceEnumerator();
            string? standard = StandardIdIntern(enumerator);
            foreach (MMDevice geraet in enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active))
                try
                {
                    // IstStandard is true only for the entry whose endpoint id equals the default
                    // id.
                    ergebnis.Add(new AusgabeGeraet(geraet.ID, geraet.FriendlyName, geraet.ID == standard));
                }
                catch
                {
                    // Ein kaputter Eintrag verdeckt nicht die anderen.
                }
                finally
                {
                    geraet.Dispose();
                }

            // Default device first, then names case-insensitively, so the order does not depend on
            // enumeration order.
            ergebnis = ergebnis
                .OrderByDescending(g => g.IstStandard)
                .ThenBy(g => g.Name, System.StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
        catch
        {
            // Treiberausfall: dann bleibt die Liste leer bzw. unvollständig.
        }

        // May be empty, never null.
        return ergebnis;
    }
}
