using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SolsaRen.Core.Academy;

namespace SolsaRen.App.Services;

/// <summary>
/// Die verfügbaren Übungsstunden: die mitgelieferten und die aus dem Nutzerordner. Geordnet
/// sind sie nach ihrer ICAO-Kennung.
/// </summary>
public sealed class SzenarioKatalog
{
    /// <summary>
    /// Der Nutzerordner für eigene Übungsstunden.
    /// </summary>
    public static string Ordner { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "SolsaRen", "academy");

    private SzenarioKatalog(IReadOnlyList<Szenario> szenarien, IReadOnlyList<string> fehler)
    {
        Szenarien = szenarien;
        Fehler = fehler;
    }

    /// <summary>Die Übungsstunden, nach ICAO-Kennung geordnet.</summary>
    public IReadOnlyList<Szenario> Szenarien { get; }

    /// <summary>Was nicht zu einer gültigen Stunde wurde.</summary>
    public IReadOnlyList<string> Fehler { get; }

    /// <summary>
    /// Lädt beide Quellen. Eine Datei im Nutzerordner mit einem gültigen ICAO ersetzt die
    /// eingebaute - so wird eine mitgelieferte Stunde ausgebessert, statt neben ihr stehen zu
    /// bleiben.
    /// </summary>
    /// <param name="zusatzOrdner">Nur für Prüfroutinen: welcher Ordner neben den Eingebauten geprüft wird.</param>
    public static SzenarioKatalog Laden(string? zusatzOrdner = null)
    {
        var nachIcao = new Dictionary<string, Szenario>(StringComparer.OrdinalIgnoreCase);
        var fehler = new List<string>();

        foreach (var (name, json) in Eingebaut())
        {
            Uebernimm(name, json, nachIcao, fehler);
        }

        var ordner = zusatzOrdner ?? Ordner;
        try
        {
            if (Directory.Exists(ordner))
            {
                // Sorted by name so the winner among duplicate ICAOs does not depend on file
                // system order.
                foreach (var datei in Directory.GetFiles(ordner, "*.json").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    // A file that can't be read is reported and the ones after it still load.
                    try { Uebernimm(Path.GetFileName(datei), File.ReadAllText(datei), nachIcao, fehler); }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { fehler.Add($"{datei}: {ex.Message}"); }
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            fehler.Add($"{ordner}: {ex.Message}");
        }

        return new SzenarioKatalog(nachIcao.Values.OrderBy(s => s.Icao, StringComparer.OrdinalIgnoreCase).ToList(), fehler);
    }

    /// <summary>Prüft eine Stunde und trägt sie ein; eine ungültige Datei ist eine Fehlermeldung.</summary>
    private static void Uebernimm(string name, string json, Dictionary<string, Szenario> nachIcao, List<string> fehler)
    {
        try
        {
            var szenario = Szenario.Lies(json, name);
            // Later entries overwrite earlier ones with the same ICAO ignoring case: user files
            // beat built-in ones, and among user files the one whose name sorts last wins.
            nachIcao[szenario.Icao] = szenario;
        }
        catch (SzenarioFehler ex)
        {
            fehler.Add(ex.Message);
        }
    }

    /// <summary>Die Stunden, die mit dem Programm ausgeliefert werden - aus den eingebetteten Ressourcen.</summary>
    public static IEnumerable<(string Name, string Json)> Eingebaut()
    {
        var assembly = Assembly.GetExecutingAssembly();
        foreach (var name in assembly.GetManifestResourceNames()
                     .Where(n => n.Contains(".Academy.", StringComparison.Ordinal)
                              && n.EndsWith(".json", StringComparison.OrdinalIgnoreCase)))
        {
            using var strom = assembly.GetManifestResourceStream(name)!;
            using var leser = new StreamReader(strom);
            yield return (name, leser.ReadToEnd());
        }
    }
}
