using SolsaRen.App.Services;
using SolsaRen.Core.Academy;

namespace SolsaRen.Tests.App;

public class AcademyTests
{
    [Fact]
    public void Catalogue_loads_built_in_lessons_and_user_files()
    {
        var ordner = Directory.CreateTempSubdirectory("solsaren-academy").FullName;
        try
        {
            // With an empty user folder the catalogue still holds the built-in EDDF lesson with
            // its three phases.
            Assert.Contains(SzenarioKatalog.Laden(ordner).Szenarien, s => s.Icao == "EDDF" && s.Phases.Count == 3);

            // This user file has the same ICAO as the built-in lesson. Only one EDDF remains
            // afterwards, and it has the user file's two phases.
            File.WriteAllText(Path.Combine(ordner, "mine.json"), TestData.Read("EDDF.json"));
            // An unreadable file does not stop the load. It is reported in Fehler, prefixed with
            // its file name.
            File.WriteAllText(Path.Combine(ordner, "broken.json"), "{ nope");
            var katalog = SzenarioKatalog.Laden(ordner);

            Assert.Equal(2, Assert.Single(katalog.Szenarien, s => s.Icao == "EDDF").Phases.Count);
            Assert.StartsWith("broken.json", Assert.Single(katalog.Fehler));
        }
        finally
        {
            Directory.Delete(ordner, true);
        }
    }

    [Fact]
    public void One_built_in_step_is_drawn_scored_booked_and_stored()
    {
        var szenario = SzenarioKatalog.Laden(TestSetup.Daten).Szenarien.Single(s => s.Icao == "EDDF");
        var schritt = szenario.Phases[0].Steps[0];
        // The fixed seed makes the drawn values repeatable between runs.
        var belegung = new Belegung(szenario, "DLH123", new Random(3));

        var lotse = Vorlage.Anzeige(schritt.Atc, belegung);
        var richtig = Bewertung.Bewerte(schritt.Readback, belegung, Vorlage.Gesprochen(schritt.Readback, belegung));
        var teilweise = Bewertung.Bewerte(schritt.Readback, belegung, "Cleared to Munich, squawk 0000");
        var leer = Bewertung.Bewerte(schritt.Readback, belegung, "");

        Assert.StartsWith("DLH123, cleared to Munich via ", lotse);
        Assert.Contains($"climb {belegung["ALT"].Anzeige}, squawk", lotse);
        // An empty callsign is replaced by a drawn one. With seed 3 it is spoken as a Lufthansa
        // callsign.
        Assert.StartsWith("Lufthansa", new Belegung(szenario, "", new Random(3))["CALLSIGN"].Gesprochen);
        Assert.Equal("Frankfurt Delivery · 121.9", $"{belegung["FS_DEL"].Anzeige} · {belegung["FREQ_DEL"].Anzeige}");
        Assert.Equal(100, richtig.Gesamt);
        // A partial readback must score above zero but below the pass mark.
        Assert.InRange(teilweise.Gesamt, 1, Ergebnis.Bestanden - 1);
        Assert.Equal(0, leer.Vollstaendigkeit);

        var tag = new DateOnly(2026, 12, 13);
        var fortschritt = new Fortschritt();
        fortschritt.VerbucheSpruch(richtig.Gesamt, tag);
        fortschritt.VerbuchePhase(szenario.Icao, szenario.Phases[0].Id, richtig.Gesamt);
        var speicher = new FortschrittSpeicher(Path.Combine(TestSetup.Daten, "progress-test.json"));
        speicher.Speichern(fortschritt);
        var gelesen = speicher.Laden();

        // A score of 100 earns the per-call points, the pass bonus and the phase bonus together.
        Assert.Equal(Fortschritt.PunkteJeSpruch + Fortschritt.BonusBestanden + Fortschritt.BonusPhase, gelesen.Punkte);
        // Phase records are keyed as "ICAO/phase id".
        Assert.Equal(100, gelesen.Phasen["EDDF/clearance"].Bestwert);
        Assert.Equal(1, gelesen.SerieHeute(tag));
        // A corrupted progress file loads as empty progress instead of throwing.
        File.WriteAllText(Path.Combine(TestSetup.Daten, "progress-test.json"), "[");
        Assert.Equal(0, speicher.Laden().Punkte);
    }

    [Fact]
    public void Daily_task_over_the_built_in_lessons_is_fixed_for_the_day()
    {
        var szenarien = SzenarioKatalog.Laden(TestSetup.Daten).Szenarien;
        var tag = new DateOnly(2026, 12, 13);

        var aufgabe = Tagesaufgabe.Fuer(szenarien, tag)!;
        // Reversing the catalogue must not change the task, so the choice does not depend on list
        // order.
        var nochmal = Tagesaufgabe.Fuer(szenarien.Reverse().ToList(), tag)!;

        Assert.Equal((aufgabe.Szenario.Icao, aufgabe.Phase.Id, aufgabe.Schritt), (nochmal.Szenario.Icao, nochmal.Phase.Id, nochmal.Schritt));
    }
}
