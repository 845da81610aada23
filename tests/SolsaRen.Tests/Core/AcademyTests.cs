/*
 * Tests the training academy: reading and validating scenario JSON, filling templates with drawn
 * values and their spoken forms, scoring a readback, booking progress and picking the daily task.
 * A seeded Random makes the drawn values repeatable, so exact expected strings can be asserted.
 * Every test reads a fresh scenario from the same data file.
 */
using SolsaRen.Core.Academy;

namespace SolsaRen.Tests.Core;

public class AcademyTests
{
    /// <summary>
    /// The second argument is the file name used in error messages.
    /// </summary>
    private static Szenario Eddf() => Szenario.Lies(TestData.Read("EDDF.json"), "EDDF.json");

    [Fact]
    public void Scenario_is_read_and_checked()
    {
        var szenario = Eddf();
        Assert.Equal("EDDF", szenario.Icao);
        Assert.Equal(["clearance", "takeoff"], szenario.Phases.Select(p => p.Id));

        string Fehler(string json) => Assert.Throws<SzenarioFehler>(() => Szenario.Lies(json, "mine.json")).Message;
        // Every error message starts with the file name; a truncated document already fails at
        // parsing.
        Assert.StartsWith("mine.json", Fehler("{"));
        Assert.Contains("ICAO", Fehler("""{"phases":[]}"""));
        Assert.Contains("no phases", Fehler("""{"icao":"EDDF"}"""));
        const string schritt = """{"station":"DEL","atc":"x","readback":"{NOPE}"}""";
        const string stationen = "\"stations\":{\"DEL\":{\"name\":\"Del\",\"frequency\":\"121.9\"}}";
        // Ids a and A count as duplicates, so ids are compared without case; the second phase also
        // has no steps, yet the message reports the duplicate.
        Assert.Contains("duplicate", Fehler($$"""{"icao":"EDDF",{{stationen}},"phases":[{"id":"a","title":{"en":"A","de":""},"steps":[{"station":"DEL","atc":"x","readback":"y"}]},{"id":"A","title":{"en":"A","de":""},"steps":[]}]}"""));
        Assert.Contains("no title or no steps", Fehler("""{"icao":"EDDF","phases":[{"id":"a","title":{"en":"A","de":""},"steps":[]}]}"""));
        Assert.Contains("unknown station", Fehler("""{"icao":"EDDF","phases":[{"id":"a","title":{"en":"A","de":""},"steps":[{"station":"GND","atc":"x","readback":"y"}]}]}"""));
        // A placeholder the scenario cannot fill is named in the message.
        Assert.Contains("{NOPE}", Fehler($$"""{"icao":"EDDF",{{stationen}},"phases":[{"id":"a","title":{"en":"A","de":""},"steps":[{{schritt}}]}]}"""));
    }

    [Fact]
    public void Values_are_drawn_and_spoken_into_the_template()
    {
        var szenario = Eddf();
        // Seed 7 fixes the drawn values that the exact strings below depend on; the callsign is
        // empty here.
        var belegung = new Belegung(szenario, "", new Random(7));
        var schritt = szenario.Phases[1].Steps[0];

        Assert.Equal("DLH4TK, runway 25C, cleared for take-off.", Vorlage.Anzeige(schritt.Atc, belegung));
        Assert.Equal("Frankfurt Tower", belegung["FS_TWR"].Anzeige);
        Assert.Equal("119.9", belegung["FREQ_TWR"].Anzeige);
        // The squawk is four octal digits with a first digit that is not 0.
        Assert.Matches("^[1-7][0-7]{3}$", belegung["SQUAWK"].Anzeige);
        // Spoken forms depend on the kind: a runway is read digit by digit with its side as a
        // word, an altitude in thousands.
        Assert.Equal("zwei fünf Center", Aussprache.Von("rwy", "25C").Gesprochen);
        Assert.Equal("fünf Tausend Fuß", Aussprache.Von("alt", "5000").Gesprochen);
        // Only names written directly inside braces count; "{ x }" with spaces is skipped.
        Assert.Equal(["CALLSIGN", "RWY"], Vorlage.Platzhalter("{CALLSIGN} {RWY} { x }"));
        // Teile splits text into pieces, with Platzhalter null for plain text.
        Assert.Equal([null, "CALLSIGN"], Vorlage.Teile("a {CALLSIGN}").Select(t => t.Platzhalter));
    }

    [Fact]
    public void Readback_is_scored_by_completeness_order_and_values()
    {
        var szenario = Eddf();
        var belegung = new Belegung(szenario, "DLH123", new Random(1));
        var vorlage = szenario.Phases[0].Steps[0].Readback;

        // The readback is built from the spoken forms of the drawn values, so it scores 100.
        var richtig = Bewertung.Bewerte(vorlage, belegung, $"Cleared to Munich, squawk {belegung["SQUAWK"].Gesprochen}, {belegung["CALLSIGN"].Gesprochen}");
        // A wrong code and no callsign: an extra word is reported and the readback fails.
        var falsch = Bewertung.Bewerte(vorlage, belegung, "Cleared to Munich, squawk 0000");
        // Empty input scores zero completeness and lists the missing words.
        var leer = Bewertung.Bewerte(vorlage, belegung, "");

        Assert.Equal(100, richtig.Gesamt);
        Assert.True(richtig.IstBestanden);
        Assert.All(richtig.Vergleich, w => Assert.Equal(DiffArt.Richtig, w.Art));
        Assert.False(falsch.IstBestanden);
        Assert.Contains(falsch.Vergleich, w => w.Art == DiffArt.Zuviel);
        Assert.Equal(0, leer.Vollstaendigkeit);
        Assert.Contains(leer.Vergleich, w => w.Art == DiffArt.Fehlt);
    }

    [Fact]
    public void Progress_books_points_levels_and_streaks()
    {
        var fortschritt = new Fortschritt();
        var tag = new DateOnly(2026, 12, 13);

        // A readback scored 90 books 14 points.
        Assert.Equal(14, fortschritt.VerbucheSpruch(90, tag));
        Assert.Equal(Fortschritt.BonusPhase, fortschritt.VerbuchePhase("EDDF", "clearance", 90));
        // The first booking counted its day; one more consecutive day makes a streak of 2.
        fortschritt.ZaehleTag(tag.AddDays(1));
        Assert.Equal(2, fortschritt.Serie);
        // Three days later, after a gap, today's streak is 0.
        Assert.Equal(0, fortschritt.SerieHeute(tag.AddDays(3)));
        Assert.Equal(1, fortschritt.AbgeschlosseneVon(Eddf()));
        Assert.Equal(3, Fortschritt.LevelAus(260));
        // The first daily task of a day adds the bonus; repeating it the same day books only the
        // 15 points.
        Assert.Equal(10 + 5 + Fortschritt.BonusTagesaufgabe, fortschritt.VerbucheTagesaufgabe(100, tag));
        Assert.Equal(15, fortschritt.VerbucheTagesaufgabe(100, tag));
        Assert.True(fortschritt.TagesaufgabeErledigt(tag));
    }

    [Fact]
    public void Daily_task_is_the_same_for_everyone_on_a_day()
    {
        var tag = new DateOnly(2026, 12, 13);
        var eins = Tagesaufgabe.Fuer([Eddf()], tag)!;

        Assert.Equal((eins.Phase.Id, eins.Schritt), Tagesaufgabe.Fuer([Eddf()], tag) is { } zwei ? (zwei.Phase.Id, zwei.Schritt) : default);
        Assert.Equal(20261213, eins.Saat);
        Assert.Null(Tagesaufgabe.Fuer([], tag));
    }
}
