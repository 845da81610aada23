namespace SolsaRen.App.Services;

/// <summary>
/// Glättet den Pegel für die Anzeige: steigt sofort, fällt langsam, und hält die Spitze eine Sekunde lang.
/// </summary>
public sealed class LevelMeter
{
    private static readonly TimeSpan Haltezeit = TimeSpan.FromSeconds(1);

    /// <summary>Anteil, um den der Wert je Aufruf zum neuen Pegel hin fällt.</summary>
    private const double Abfall = 0.25;

    private double _wert;
    private double _spitze;
    private DateTime _spitzeSeit;

    public double Update(double raw)
    {
        _wert = raw >= _wert ? raw : _wert + (raw - _wert) * Abfall;
        var jetzt = DateTime.UtcNow;
        if (_wert >= _spitze || jetzt - _spitzeSeit > Haltezeit)
        {
            _spitze = _wert;
            _spitzeSeit = jetzt;
        }
        return _spitze;
    }

    public void Reset()
    {
        _wert = 0;
        _spitze = 0;
    }
}
