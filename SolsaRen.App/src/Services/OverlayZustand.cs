using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaRen.App.Services;

/// <summary>Der Zustand, den das Overlay zeigt - der Funk, wie er zu sehen und zu hören ist.</summary>
public sealed record OverlayZustand(
    int Nr,
    bool AnUns,
    string Rufzeichen,
    string Lotse,
    string Readback,
    string Pruefung,
    bool PruefungOk,
    string Erstruf,
    IReadOnlyDictionary<string, string> Texte);

/// <summary>
/// Der lokale HTTP-Server des Stream-Overlays.
///
/// Die Seite fragt <c>/state</c> laufend ab; der Zustand liegt gemeldet in <see cref="_zustand"/>.
/// Wer das Overlay nicht einschaltet, öffnet keinen Port.
/// </summary>
public sealed class StreamOverlay : IDisposable
{
    /// <summary>Der bevorzugte Port. Ist er belegt, werden die nächsten versucht.</summary>
    public const int StandardPort = 8765;

    private static readonly System.Text.Json.JsonSerializerOptions Json =
        new(System.Text.Json.JsonSerializerDefaults.Web);

    /// <summary>Die Adresse mit dem belegten Port; <c>null</c>, solange der Server nicht läuft.</summary>
    public string? Adresse { get; private set; }

    /// <summary>Ob der Server läuft.</summary>
    public bool Laeuft => _listener?.IsListening == true;

    /// <summary>Der Zustand als JSON - was die Seite unter <c>/state</c> bekommt.</summary>
    private string _zustand = "{\"nr\":0}";

    /// <summary>Der Listener; <c>null</c>, solange der Server nicht läuft.</summary>
    private HttpListener? _listener;

    /// <summary>Die Schleife, die die Anfragen bedient.</summary>
    private Task? _schleife;

    /// <summary>Die Seite, die das Overlay zeigt. Sie wird einmal geladen und wiederverwendet.</summary>
    private string? _seite;

    /// <summary>
    /// Startet den Server. Ist der bevorzugte Port belegt, weicht er auf die nächsten aus, und die
    /// gemeldete Adresse sagt, welchen er hält. <c>false</c>, wenn keiner frei war.
    /// </summary>
    public bool Starte()
    {
        if (Laeuft)
        {
            return true;
        }

        _seite ??= LadeSeite();

        // Tries ports 8765 to 8774; each failed listener is closed so its prefix is freed.
        for (int port = StandardPort; port < StandardPort + 10; port++)
        {
            var listener = new HttpListener();
            var adresse = $"http://localhost:{port}/";
            listener.Prefixes.Add(adresse);
            try
            {
                listener.Start();
            }
            catch (HttpListenerException)
            {
                listener.Close();
                continue;
            }

            _listener = listener;
            Adresse = adresse;
            // The loop gets its own listener, so a later Stoppe and Starte cannot make it serve
            // through the new one.
            _schleife = Task.Run(() => BedieneAsync(listener));
            return true;
        }

        return false;
    }

    /// <summary>Stoppt den Server.</summary>
    public void Stoppe()
    {
        try
        {
            _listener?.Stop();
            _listener?.Close();
        }
        catch (ObjectDisposedException) { }

        _listener = null;
        Adresse = null;
    }

    /// <summary>Meldet den neuen Zustand; die Seite holt ihn bei ihrer nächsten Abfrage.</summary>  
    public void Melde(OverlayZustand zustand)  
    {  
        // The state is serialized here, on the caller's thread; the serving loop only reads the
        // finished string, and Volatile makes the newest one visible to it.
        Volatile.Write(ref _zustand, JsonSerializer.Serialize(zustand, Json));  
    }

    public void Dispose()
    {
        Stoppe();
    }

    /// <summary>Beantwortet die Anfragen, bis der Listener gestoppt wird.</summary>
    private async Task BedieneAsync(HttpListener listener)
    {
        while (listener.IsListening)
        {
            HttpListenerContext kontext;
            try
            {
                kontext = await listener.GetContextAsync();
            }
            catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException or InvalidOperationException)
            {
                return;
            }

            try
            {
                // Every path other than /state gets the page, so the address opens the overlay at
                // any path.
                var (text, typ) = kontext.Request.Url?.AbsolutePath == "/state"
                    ? (Volatile.Read(ref _zustand), "application/json; charset=utf-8")
                    : (_seite ?? string.Empty, "text/html; charset=utf-8");
                var daten = Encoding.UTF8.GetBytes(text);
                kontext.Response.ContentType = typ;
                // no-store keeps the browser from answering the polling with an old state.
                kontext.Response.Headers["Cache-Control"] = "no-store";
                kontext.Response.ContentLength64 = daten.Length;
                await kontext.Response.OutputStream.WriteAsync(daten);
                kontext.Response.Close();
            }
            catch (Exception ex) when (ex is HttpListenerException or IOException or ObjectDisposedException)
            {
            }
        }
    }

    /// <summary>Lädt die Seite aus den eingebetteten Ressourcen.</summary>
    private static string LadeSeite()
    {
        using var strom = typeof(StreamOverlay).Assembly.GetManifestResourceStream("SolsaRen.App.Overlay.overlay.html");
        if (strom is null)
        {
            // Without the embedded page the server still starts and shows this note instead.
            return "<html><body>SolsaRen overlay missing</body></html>";
        }

        using var leser = new StreamReader(strom, Encoding.UTF8);
        return leser.ReadToEnd();
    }
}
