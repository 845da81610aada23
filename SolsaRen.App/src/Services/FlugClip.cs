/*
 * Builds a video in memory and writes it as an AVI file. A title image is followed by one image
 * per scene, and each image is repeated for as many quarter-second frames as its audio needs.
 * ErstelleAsync renders every image to JPEG and collects the matching 16-bit mono PCM in one
 * stream through Haenge. Haenge keeps the audio at exactly 8000 bytes per frame, so SchreibeAvi
 * can later interleave one video chunk with one audio slice per frame. SchreibeAvi writes size
 * placeholders first and back-fills them with Schliesse once each list is complete.
 */
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SolsaRen.Core;

namespace SolsaRen.App.Services;

/// <summary>
/// Ein Video der Sprüche an uns: nach einem Titelbild aus der Flugkarte je Szene die Worte des Lotsen, das Readback
/// und das Prüfergebnis über der Aufnahme der Szene. Geschrieben als AVI mit Motion-JPEG-Bildern und dem 16-kHz-PCM
/// der Aufnahmen als Tonspur.
/// </summary>
public static class FlugClip
{
    /// <summary>
    /// Video size in pixels; each scene image and the title card are rendered at this size.
    /// </summary>
    public const int Breite = 1280;
    public const int Hoehe = 720;
    /// <summary>
    /// Four frames per second, so one frame lasts 250 ms and carries 32000 / 4 = 8000 bytes of
    /// audio.
    /// </summary>
    public const int BilderProSekunde = 4;
    public const int MaxSzenen = 8;

    /// <summary>
    /// The title card has no sound, so these 3 s become 12 frames and 96000 bytes of silence.
    /// </summary>
    private static readonly TimeSpan TitelDauer = TimeSpan.FromSeconds(3);
    /// <summary>
    /// 16000 samples per second × 2 bytes per 16-bit mono sample.
    /// </summary>
    private const int BytesProSekunde = 32000;

    /// <summary>Die Szenen mit einer Aufnahme, in ihrer Reihenfolge, höchstens <see cref="MaxSzenen"/>.</summary>
    public static IReadOnlyList<ClipSzene> Auswahl(IEnumerable<ClipSzene> szenen) =>
        szenen.Where(s => !string.IsNullOrEmpty(s.AudioPfad) && File.Exists(s.AudioPfad) && s.AudioDauer > TimeSpan.Zero)
            .Take(MaxSzenen).ToList();

    /// <summary>
    /// Same pattern as the card's PNG name, with the callsign made file-safe by FlugKarte.Sicher
    /// and the time to the minute, but ending in .avi.
    /// </summary>
    public static string Dateiname(FlugKartenDaten daten) =>
        $"SolsaRen-{FlugKarte.Sicher(daten.Rufzeichen)}-{daten.Zeit:yyyyMMdd-HHmm}.avi";

    /// <summary>Zeichnet die Bilder (auf dem UI-Thread) und schreibt das Video.</summary>
    public static async Task ErstelleAsync(FlugKartenDaten daten, IReadOnlyList<ClipSzene> szenen, string pfad, IProgress<double> fortschritt)
    {
        // Every frame entry refers to a finished JPEG, and the whole video is held in memory until
        // it is written out.
        var bilder = new List<byte[]>();
        var ton = new MemoryStream();
        // The title uses the share card's drawing code at video size, with an empty PCM array, so
        // Haenge pads it entirely with silence.
        Haenge(bilder, ton, Jpeg(z => FlugKarte.Karte(z, daten, Breite, Hoehe)), TitelDauer, []);
        for (var i = 0; i < szenen.Count; i++)
        {
            var szene = szenen[i];
            // The lambda runs synchronously inside Jpeg, so it sees the current i; the scene's WAV
            // file is reduced to its data chunk before being appended.
            Haenge(bilder, ton, Jpeg(z => Szene(z, szene, i + 1, szenen.Count)), szene.AudioDauer, Pcm(File.ReadAllBytes(szene.AudioPfad)));
            // Rendering the scenes fills the first 80 % of the progress; with 4 scenes the reports
            // are 0.2, 0.4, 0.6 and 0.8.
            fortschritt.Report(0.8 * (i + 1) / szenen.Count);
            // Yields between scenes so that a UI caller can process progress updates while the
            // remaining images are drawn.
            await Task.Yield();
        }
        Directory.CreateDirectory(Path.GetDirectoryName(pfad)!);
        // Only the file writing moves to the thread pool; the JPEGs must be encoded beforehand
        // because they come from WPF rendering.
        await Task.Run(() =>
        {
            using var datei = File.Create(pfad);
            SchreibeAvi(datei, bilder, ton.ToArray());
        });
        fortschritt.Report(1.0);
    }

    /// <summary>Ein Bild für die Dauer, dazu ihr Ton (mit Stille aufgefüllt oder gekürzt auf die Bildzeit).</summary>
    private static void Haenge(List<byte[]> bilder, MemoryStream ton, byte[] bild, TimeSpan dauer, byte[] pcm)
    {
        // Frame count rounds up and is at least 1; for example, 2.3 s gives ceil(9.2) = 10 frames,
        // and a zero duration still gives 1.
        var anzahl = Math.Max(1, (int)Math.Ceiling(dauer.TotalSeconds * BilderProSekunde));
        bilder.AddRange(Enumerable.Repeat(bild, anzahl));
        // Audio length is fixed by the frame count, so 10 frames give 80000 bytes (2.5 s)
        // regardless of the actual recording length.
        var laenge = anzahl * BytesProSekunde / BilderProSekunde;
        // A recording longer than its frames is cut off here; a shorter one is topped up with zero
        // bytes (silence) on the next line.
        ton.Write(pcm, 0, Math.Min(pcm.Length, laenge));
        ton.Write(new byte[Math.Max(0, laenge - pcm.Length)]);
    }

    /// <summary>
    /// Draws one scene card: a dark background, a small "n/m ATC" label, the controller text, the
    /// readback and the check result, stacked downward by FlugKarte.Zeile.
    /// </summary>
    private static void Szene(DrawingContext zeichnung, ClipSzene szene, int nummer, int von)
    {
        var sprache = Texts.Current.Language;
        zeichnung.DrawRectangle(new SolidColorBrush(Color.FromRgb(0x12, 0x1A, 0x2B)), null, new System.Windows.Rect(0, 0, Breite, Hoehe));
        var y = Hoehe * 0.08;
        // y starts at 8 % of the height, and each Zeile call moves it below the text it has drawn,
        // wrapped lines included.
        FlugKarte.Zeile(zeichnung, $"{nummer}/{von}  ATC", Breite, ref y, Hoehe * 0.04, Brushes.Gray);
        FlugKarte.Zeile(zeichnung, szene.Lotse, Breite, ref y, Hoehe * 0.06, Brushes.White);
        y += Hoehe * 0.04;
        FlugKarte.Zeile(zeichnung, "Readback", Breite, ref y, Hoehe * 0.04, Brushes.Gray);
        FlugKarte.Zeile(zeichnung, szene.Readback, Breite, ref y, Hoehe * 0.06, Brushes.LightSkyBlue);
        y += Hoehe * 0.04;
        // An empty check result shows a localized "not checked" line; the colour comes only from
        // PruefungOk, green when true and orange otherwise.
        FlugKarte.Zeile(zeichnung, string.IsNullOrEmpty(szene.Pruefung) ? Texts.Pick(sprache, "Readback not checked", "Readback nicht geprüft") : szene.Pruefung,
            Breite, ref y, Hoehe * 0.05, szene.PruefungOk ? Brushes.LightGreen : Brushes.Orange);
    }

    /// <summary>
    /// Renders through FlugKarte.Bild at 1280×720 and encodes the result as a single JPEG at
    /// quality 85, which becomes one MJPG frame.
    /// </summary>
    private static byte[] Jpeg(Action<DrawingContext> zeichne)
    {
        var jpeg = new JpegBitmapEncoder { QualityLevel = 85 };
        jpeg.Frames.Add(BitmapFrame.Create(FlugKarte.Bild(Breite, Hoehe, zeichne)));
        using var puffer = new MemoryStream();
        jpeg.Save(puffer);
        return puffer.ToArray();
    }

    /// <summary>Die Tondaten einer WAV-Datei (der Inhalt ihres data-Blocks).</summary>
    private static byte[] Pcm(byte[] wav)
    {
        // Walks the RIFF chunks from offset 12 (after "RIFF", its size and "WAVE"); each step
        // skips an 8-byte header plus the size rounded up to even, so a 16-byte fmt chunk at 12
        // leads to the next chunk at 36.
        for (var stelle = 12; stelle + 8 <= wav.Length; stelle += 8 + ((BitConverter.ToInt32(wav, stelle + 4) + 1) & ~1))
        {
            // Copies the first data chunk found, limited to the bytes actually present when the
            // declared size exceeds the file.
            if (Encoding.ASCII.GetString(wav, stelle, 4) == "data")
                return wav.AsSpan(stelle + 8, Math.Min(BitConverter.ToInt32(wav, stelle + 4), wav.Length - stelle - 8)).ToArray();
        }
        // Without a data chunk the scene gets no samples, and Haenge fills its whole duration with
        // silence.
        return [];
    }

    /// <summary>
    /// Schreibt das AVI: RIFF 'AVI ' mit dem Kopf (avih, je ein strl für Bild und Ton), dem movi-Teil mit je einem
    /// Bild ('00dc') und dem Ton seiner Zeit ('01wb'), und dem Index idx1.
    /// </summary>
    internal static void SchreibeAvi(Stream ziel, IReadOnlyList<byte[]> bilder, byte[] pcm)
    {
        // leaveOpen keeps the caller's stream open after the writer is disposed; the caller owns
        // the file.
        using var w = new BinaryWriter(ziel, Encoding.ASCII, leaveOpen: true);
        // 8000 bytes per frame, the same slice size that Haenge produced for each frame.
        var tonProBild = BytesProSekunde / BilderProSekunde;
        var index = new List<(string Kennung, int Stelle, int Laenge)>();

        w.Write("RIFF"u8);
        // RIFF size placeholder, filled in by the final Schliesse after idx1 so that it covers the
        // whole file.
        var riffGroesse = Platz(w);
        w.Write("AVI "u8);

        var kopf = Liste(w, "hdrl");
        w.Write("avih"u8);
        // 56 is the size of the avih body written by the following fourteen 32-bit values (sixteen
        // bytes of the last four as zeros).
        w.Write(56);
        // Microseconds per frame: 1000000 / 4 = 250000.
        w.Write(1_000_000 / BilderProSekunde);
        // Maximum data rate estimate: largest JPEG × 4 frames per second plus 32000 bytes per
        // second of audio, or 0 for an empty video.
        w.Write(bilder.Count == 0 ? 0 : bilder.Max(b => b.Length) * BilderProSekunde + BytesProSekunde);
        w.Write(0);
        w.Write(0x10); // AVIF_HASINDEX
        w.Write(bilder.Count);
        w.Write(0);
        // Two streams, video and audio, matching the two strl lists below.
        w.Write(2);
        w.Write(0);
        w.Write(Breite);
        w.Write(Hoehe);
        w.Write(new byte[16]);

        var bildStrom = Liste(w, "strl");
        // Video stream: scale 1, rate 4, so 4 frames per second, with one length unit per image.
        Stromkopf(w, "vids", "MJPG", 1, BilderProSekunde, bilder.Count, 0);
        w.Write("strf"u8);
        // A chunk size of 40 followed by a BITMAPINFOHEADER whose own size field is also 40.
        w.Write(40);
        w.Write(40);
        w.Write(Breite);
        w.Write(Hoehe);
        w.Write((short)1);
        w.Write((short)24);
        w.Write("MJPG"u8);
        // Uncompressed 24-bit image size, 1280 × 720 × 3 = 2764800 bytes.
        w.Write(Breite * Hoehe * 3);
        w.Write(new byte[16]);
        Schliesse(w, bildStrom);

        var tonStrom = Liste(w, "strl");
        // Audio stream: rate 32000 over scale 2 gives 16000 samples per second, length in 2-byte
        // samples, and sample size 2.
        Stromkopf(w, "auds", "\0\0\0\0", 2, BytesProSekunde, pcm.Length / 2, 2);
        w.Write("strf"u8);
        // An 18-byte WAVEFORMATEX: PCM, 1 channel, 16000 Hz, 32000 bytes/s, block align 2, 16
        // bits, no extra bytes.
        w.Write(18);
        w.Write((short)1);
        w.Write((short)1);
        w.Write(16000);
        w.Write(BytesProSekunde);
        w.Write((short)2);
        w.Write((short)16);
        w.Write((short)0);
        Schliesse(w, tonStrom);
        Schliesse(w, kopf);

        var movi = Liste(w, "movi");
        // Index offsets count from the 'movi' type field, which comes 4 bytes after the list's
        // size field.
        var moviBeginn = movi + 4;
        for (var i = 0; i < bilder.Count; i++)
        {
            Block(w, "00dc", bilder[i], moviBeginn, index);
            // Frame i gets audio bytes [i·8000, (i+1)·8000); the last frame takes whatever
            // remains, and an empty slice is not written.
            var von = i * tonProBild;
            var bis = i == bilder.Count - 1 ? pcm.Length : Math.Min(pcm.Length, von + tonProBild);
            if (bis > von)
                Block(w, "01wb", pcm[von..bis], moviBeginn, index);
        }
        Schliesse(w, movi);

        w.Write("idx1"u8);
        // Each index entry is 16 bytes: chunk id, flags, offset and unpadded length.
        w.Write(index.Count * 16);
        foreach (var (kennung, stelle, laenge) in index)
        {
            w.Write(Encoding.ASCII.GetBytes(kennung));
            w.Write(0x10); // AVIIF_KEYFRAME
            w.Write(stelle);
            w.Write(laenge);
        }
        // Closing RIFF last, after all nested lists have been back-filled, puts the final file
        // size minus 8 in the header.
        Schliesse(w, riffGroesse);
    }

    /// <summary>
    /// Writes a 56-byte strh for one stream; the -1 is the quality field, and the final four shorts
    /// give the frame rectangle as 0, 0, width, height.
    /// </summary>
    private static void Stromkopf(BinaryWriter w, string art, string verfahren, int teiler, int rate, int laenge, int probenGroesse)
    {
        w.Write("strh"u8);
        w.Write(56);
        w.Write(Encoding.ASCII.GetBytes(art));
        w.Write(Encoding.ASCII.GetBytes(verfahren));
        w.Write(0);
        w.Write(0);
        w.Write(0);
        w.Write(teiler);
        w.Write(rate);
        w.Write(0);
        w.Write(laenge);
        w.Write(0);
        w.Write(-1);
        w.Write(probenGroesse);
        w.Write((short)0);
        w.Write((short)0);
        w.Write((short)Breite);
        w.Write((short)Hoehe);
    }

    /// <summary>
    /// Records the chunk in the index before writing it, using its start offset relative to 'movi'
    /// and its length without padding.
    /// </summary>
    private static void Block(BinaryWriter w, string kennung, byte[] daten, long moviBeginn, List<(string, int, int)> index)
    {
        index.Add((kennung, (int)(w.BaseStream.Position - moviBeginn), daten.Length));
        w.Write(Encoding.ASCII.GetBytes(kennung));
        w.Write(daten.Length);
        w.Write(daten);
        // RIFF chunks start on even offsets, so an odd-length chunk gets one zero pad byte that is
        // not counted in its size.
        if (daten.Length % 2 == 1)
            w.Write((byte)0);
    }

    /// <summary>Beginnt eine LIST; zurück kommt die Stelle ihres Größenfelds.</summary>
    private static long Liste(BinaryWriter w, string art)
    {
        // Callers must later pass the returned position to Schliesse, or the list size stays 0.
        w.Write("LIST"u8);
        var stelle = Platz(w);
        w.Write(Encoding.ASCII.GetBytes(art));
        return stelle;
    }

    /// <summary>
    /// Writes a 4-byte zero placeholder and returns where it lies so that the size can be
    /// back-filled.
    /// </summary>
    private static long Platz(BinaryWriter w)
    {
        var stelle = w.BaseStream.Position;
        w.Write(0);
        return stelle;
    }

    /// <summary>Trägt die Größe von allem nach dem Größenfeld ein.</summary>
    private static void Schliesse(BinaryWriter w, long groessenfeld)
    {
        // The size counts everything after the 4-byte field itself; the stream position is then
        // restored so that writing continues at the end.
        var ende = w.BaseStream.Position;
        w.BaseStream.Position = groessenfeld;
        w.Write((int)(ende - groessenfeld - 4));
        w.BaseStream.Position = ende;
    }
}
