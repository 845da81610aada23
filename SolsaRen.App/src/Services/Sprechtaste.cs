using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows.Input;
using System.Windows.Threading;
using Windows.Gaming.Input;

namespace SolsaRen.App.Services;

/// <summary>  
/// Sprechtaste mit wählbarer Belegung.  
///  
/// Belegt werden kann eine Taste der Tastatur oder ein Knopf eines Handreglers; die Handregler  
/// werden über die WinRT-Klasse <c>RawGameController</c> abgefragt. Die Belegung wird gesichert  
/// und beim nächsten Start wieder geladen.  
/// </summary>  
public sealed class Sprechtaste : IDisposable  
{  
    private static readonly string Datei = Path.Combine(  
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),  
        "SolsaRen", "sprechtaste.json");  
  
    private readonly DispatcherTimer _abfrage;  
    private readonly Dictionary<RawGameController, bool[]> _vorher = new();  
  
    private bool _gedrueckt;  
  
    public SprechtastenBelegung Belegung { get; private set; }  
    public bool LerntGerade { get; private set; }  
  
    /// <summary>Wird gemeldet, wenn die Sprechtaste niedergedrückt wird.</summary>  
    public event EventHandler? Gedrueckt;

    /// <summary>Wird gemeldet, wenn sie wieder losgelassen wird.</summary>  
    public event EventHandler? Losgelassen;

    /// <summary>Wird gemeldet, wenn eine neue Belegung gelernt ist.</summary>  
    public event EventHandler? Gelernt;

    public Sprechtaste()
    {
        Belegung = Laden();
        // Controllers raise no input events, so they are polled every 25 ms on the UI thread,
        // where the events are also raised.
        _abfrage = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(25) };
        _abfrage.Tick += (_, _) => FrageKnoepfeAb();
        _abfrage.Start();
    }

    public void StarteLernen() => LerntGerade = true;

    /// <summary>Meldet einen Tastendruck. <c>true</c>, wenn die Taste ihn auswertet.</summary>  
    public bool TasteRunter(Key taste)
    {
        // While learning, any key but Escape becomes the binding, including the key that would
        // normally talk.
        if (LerntGerade && taste != Key.Escape)
        {
            Belege(new SprechtastenBelegung(taste.ToString(), "", -1));
            return true;
        }

        if (LerntGerade)
        {
            // Escape bricht das Lernen ab.  
            LerntGerade = false;
            Gelernt?.Invoke(this, EventArgs.Empty);
            return true;
        }

        // With a controller binding, keyboard events are left to other handlers (false).
        if (Belegung.IstKnopf || taste.ToString() != Belegung.Taste)
        {
            return false;
        }

        Druecke(true);
        return true;
    }

    /// <summary>Meldet das Loslassen einer Taste. <c>true</c>, wenn die Taste es auswertet.</summary>
    public bool TasteHoch(Key taste)
    {
        if (Belegung.IstKnopf || taste.ToString() != Belegung.Taste)
        {
            return false;
        }

        Druecke(false);
        return true;
    }

    public void Dispose()
    {
        _abfrage.Stop();
    }

    /// <summary>Meldet einen Druck oder ein Loslassen, nur bei einer echten Änderung.</summary>
    private void Druecke(bool unten)
    {
        // Key auto-repeat and repeated button reports arrive as the same state again; only a
        // change raises an event.
        if (unten == _gedrueckt)
        {
            return;
        }

        _gedrueckt = unten;
        var ereignis = unten ? Gedrueckt : Losgelassen;
        ereignis?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Merkt die neue Belegung und sichert sie. Speichern darf die Taste nicht unbenutzbar machen:
    /// scheitert es, gilt die Belegung bis zum nächsten Start.
    /// </summary>
    private void Belege(SprechtastenBelegung belegung)
    {
        Belegung = belegung;
        LerntGerade = false;
        // Reset so the first press on the new binding is reported even if the old one was held; no
        // Losgelassen is raised for it.
        _gedrueckt = false;

        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Datei)!);
            File.WriteAllText(Datei, JsonSerializer.Serialize(belegung));
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }

        Gelernt?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Liest die gesicherte Belegung. Fehlt die Datei, gilt die Leertaste.</summary>
    private static SprechtastenBelegung Laden()
    {
        try
        {
            // A file that contains JSON null deserializes to null and falls back to the space bar
            // too.
            return !File.Exists(Datei)
                ? SprechtastenBelegung.Standard
                : JsonSerializer.Deserialize<SprechtastenBelegung>(File.ReadAllText(Datei))
                    ?? SprechtastenBelegung.Standard;
        }
        catch (IOException) { return SprechtastenBelegung.Standard; }
        catch (JsonException) { return SprechtastenBelegung.Standard; }
        catch (UnauthorizedAccessException) { return SprechtastenBelegung.Standard; }
    }

    /// <summary>
    /// Fragt die Handregler ab: solange gelernt wird, nach dem niedergedrückten Knopf, sonst nach
    /// dem belegten Knopf.
    /// </summary>
    private void FrageKnoepfeAb()
    {
        IReadOnlyList<RawGameController> regler;
        try
        {
            // Failures in WinRT controller enumeration only skip this tick; the next tick tries
            // again.
            regler = RawGameController.RawGameControllers;
        }
        catch (InvalidOperationException) { return; }
        catch (COMException) { return; }

        foreach (var geraet in regler)  
        {  
            var knoepfe = new bool[geraet.ButtonCount];
            var schalter = new GameControllerSwitchPosition[geraet.SwitchCount];
            var achsen = new double[geraet.AxisCount];
            geraet.GetCurrentReading(knoepfe, schalter, achsen);

            // A controller seen for the first time is compared against all buttons up, so a button
            // already held when it appears counts as a press.
            var vorher = _vorher.TryGetValue(geraet, out var frueher) ? frueher : new bool[knoepfe.Length];
            // The fresh array is kept as the next tick's baseline; it is never written again, so
            // keeping the reference is enough.
            _vorher[geraet] = knoepfe;

            for (int i = 0; i < knoepfe.Length; i++)
            {
                if (knoepfe[i] == vorher[i])
                {
                    continue;
                }

                if (LerntGerade && knoepfe[i])
                {
                    // Gelernt ist der erste Knopf, der niedergedrückt wird.  
                    Belege(new SprechtastenBelegung(string.Empty, geraet.DisplayName, i));
                    // Returning ends this tick, so no further button or controller can overwrite
                    // the binding just learned.
                    return;
                }

                // A controller is matched by DisplayName, so a saved binding works again after
                // restart; two controllers with the same name both drive the key.
                if (Belegung.IstKnopf && Belegung.Knopf == i && geraet.DisplayName == Belegung.Geraet)
                {
                    Druecke(knoepfe[i]);
                }
            }
        }
    }
}  
