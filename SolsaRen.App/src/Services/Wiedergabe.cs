using System;
using System.IO;
using System.Media;

namespace SolsaRen.App.Services;

/// <summary>
/// Spielt die Aufnahme eines Funkspruchs ab, ohne dass die anderen warten müssen.
/// </summary>
public sealed class Wiedergabe : IDisposable
{
    private SoundPlayer? _spieler;

    public bool Spiele(string pfad)
    {
        // Only one recording plays at a time; a new one cuts off the previous.
        Stoppe();
        if (!File.Exists(pfad))
        {
            return false;
        }

        try
        {
            _spieler = new SoundPlayer(pfad);
            _spieler.Play();   // asynchron: der Funk hört nicht auf, während es spricht
            return true;
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException or
            UnauthorizedAccessException or TimeoutException)
        {
            // Releases the player that failed to start, so no half-built player is left.
            Stoppe();
            return false;
        }
    }

    public void Stoppe()
    {
        _spieler?.Stop();
        _spieler?.Dispose();
        _spieler = null;
    }

    public void Dispose() => Stoppe();
}
