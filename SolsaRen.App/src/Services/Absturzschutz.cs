using SolsaRen.Speech;

namespace SolsaRen.App.Services;

// Schutz gegen Abstürze im nativen Whisper-Teil: hart abgestürzt ist die App bisher an
// derselben Stelle — beim ersten Einlesen mit der gewählten Rechenart.
// Weil es hart geht (AccessViolationException, von keinem Catch zu fangen), hilft allein
// die Vorsehung: das Einlesen, das eben in den Absturz lief, kommt nicht ein zweites Mal.
// Ein Einlesen gilt als überstanden, sobald es ein Transkript geliefert hat.
public static class Absturzschutz
{
    private static readonly string Ordner = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolsaRen");

    // Marke: liegt, solange ein Einlesen läuft; darin steht die Rechenart.
    private static string Marke => Path.Combine(Ordner, "erkennung-laeuft.txt");

    // Wahl: die gespeicherte Rechenart — sie gilt bis auf weiteres.
    private static string Wahl => Path.Combine(Ordner, "erkennung.txt");

    // Die Rechenart für das Modell: liegt noch eine Marke (ein Einlesen brach eben ab) und war es
    // nicht schon CPU, wird fortan CPU gewählt; gewechselt meldet das.
    public static SpeechBackend Rechenart(out bool gewechselt)
    {
        gewechselt = false;
        try
        {
            // A marker still present at startup means the last load never reached Ueberstanden,
            // which is taken as a crash during loading.
            if (File.Exists(Marke))
            {
                var gebrochen = File.ReadAllText(Marke).Trim();
                // The marker is deleted before the choice is written, so one crash switches the
                // mode only once.
                File.Delete(Marke);
                // The CPU marker is compared without case; a crash already on CPU changes nothing,
                // since there is no further fallback.
                if (!string.Equals(gebrochen, nameof(SpeechBackend.Cpu), StringComparison.OrdinalIgnoreCase))
                {
                    Directory.CreateDirectory(Ordner);
                    File.WriteAllText(Wahl, nameof(SpeechBackend.Cpu));
                    gewechselt = true;
                }
            }
            // A missing or unparsable choice file falls through to Auto.
            if (File.Exists(Wahl)
                && Enum.TryParse(File.ReadAllText(Wahl).Trim(), true, out SpeechBackend gewaehlt))
                return gewaehlt;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        return SpeechBackend.Automatic; // kein Wunsch gespeichert: die Standardwahl
    }

    // Vor dem Einlesen: die Marke hält fest, welche Rechenart gerade läuft.
    public static void Beginnt(string rechenart)
    {
        try
        {
            Directory.CreateDirectory(Ordner);
            // The marker holds the mode name, so at the next start Rechenart can tell whether it
            // was already CPU.
            File.WriteAllText(Marke, rechenart);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    public static void Ueberstanden()
    {
        try { File.Delete(Marke); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    // Absturzprotokoll: in den Nutzerordner, mit Zeit, Ort, Version und Ausnahme.
    public static void Protokolliere(string wo, Exception ex)
    {
        try
        {
            Directory.CreateDirectory(Ordner);
            var datei = Path.Combine(Ordner, "absturz.txt");
            File.AppendAllText(datei, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}  {wo}  Version {LicenseGate.Version}{Environment.NewLine}{ex}{Environment.NewLine}{Environment.NewLine}");
        }
        catch (Exception inner) when (inner is IOException or UnauthorizedAccessException) { }
    }
}
