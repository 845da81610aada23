using System.Text.Json;
using SolsaRen.Core.Academy;

namespace SolsaRen.App.Services;

/// <summary>Der Lernfortschritt der Akademie als JSON im Datenordner, wie die Einstellungen.</summary>
public sealed class FortschrittSpeicher(string? pfad = null)
{
    private readonly string _pfad = pfad ?? Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolsaRen", "fortschritt.json");

    /// <summary>Der gespeicherte Stand; fehlt die Datei oder ist sie kaputt, ein neuer.</summary>
    public Fortschritt Laden()
    {
        try
        {
            return File.Exists(_pfad) ? JsonSerializer.Deserialize<Fortschritt>(File.ReadAllText(_pfad)) ?? new() : new();
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
        {
            return new();
        }
    }

    public void Speichern(Fortschritt fortschritt)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_pfad)!);
            File.WriteAllText(_pfad, JsonSerializer.Serialize(fortschritt));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
        }
    }
}
