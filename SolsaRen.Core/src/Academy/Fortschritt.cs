using System.Text.Json.Serialization;

namespace SolsaRen.Core.Academy;

/// <summary>Der Lernfortschritt eines Ausbildungsteilnehmers.</summary>
public sealed class Fortschritt
{
    /// <summary>Punkte für einen bestandenen Spruch — abhängig von der Güte der Übertragung.</summary>
    public const int PunkteJeSpruch = 10;

    /// <summary>Kleiner Bonus für einen gut bestandenen Spruch (ab Note 80).</summary>
    public const int BonusBestanden = 5;

    /// <summary>Bonus für eine abgeschlossene Phase.</summary>
    public const int BonusPhase = 20;

    /// <summary>Bonus für die Tagesaufgabe — einmal am Tag.</summary>
    public const int BonusTagesaufgabe = 30;

    /// <summary>Gesammelte Punkte (persistenter Fortschritt).</summary>
    [JsonPropertyName("xp")]
    public int Punkte { get; set; }

    /// <summary>Tage in Folge mit mindestens einer Übung.</summary>
    [JsonPropertyName("streak")]
    public int Serie { get; set; }

    /// <summary>Längste je erreichte Serie.</summary>
    [JsonPropertyName("bestStreak")]
    public int BesteSerie { get; set; }

    /// <summary>Der letzte Tag, an dem gelernt wurde (yyyy-MM-dd).</summary>
    [JsonPropertyName("lastDay")]
    public string LetzterTag { get; set; } = string.Empty;

    /// <summary>Für welchen Tag die Tagesaufgabe vergeben wurde (yyyy-MM-dd) — einmal am Tag.</summary>
    [JsonPropertyName("challengeDay")]
    public string TagesaufgabeTag { get; set; } = string.Empty;

    /// <summary>Das beste Ergebnis der Tagesaufgabe an diesem Tag (0–100).</summary>
    [JsonPropertyName("challengeScore")]
    public int TagesaufgabeErgebnis { get; set; }

    /// <summary>Der Stand je Szenario und Abschnitt, Schlüssel "YSSY/taxi".</summary>
    [JsonPropertyName("phases")]
    public Dictionary<string, PhasenStand> Phasen { get; set; } = [];

    /// <summary>Ob der Name in der Bestenliste erscheint — Vorgabe nein.</summary>
    [JsonPropertyName("leaderboard")]
    public bool Bestenliste { get; set; }

    private const int XpJeLevel = 100;
    private const int XpJeLevelZugabe = 50;

    /// <summary>Das Level zu einer Punktzahl — jede Stufe kostet fünfzig Punkte mehr als die vorige.</summary>
    public static int LevelAus(int punkte)
    {
        var level = 1;
        // Each pass subtracts the cost of the next level, which grows by 50: 100, 150, 200. For
        // example, 260 points pass 100 and 150, leaving 10, so the level is 3.
        for (var schwelle = XpJeLevel; punkte >= schwelle; schwelle += XpJeLevelZugabe)
        {
            punkte -= schwelle;
            level++;
        }
        return level;
    }

    /// <summary>Punkte am Beginn eines Levels.</summary>
    public static int LevelBeginn(int level)
    {
        var summe = 0;
        for (var stufe = 1; stufe < level; stufe++)
            summe += XpJeLevel + (stufe - 1) * XpJeLevelZugabe;
        return summe;
    }

    /// <summary>Das derzeitige Level aus den gesammelten Punkten.</summary>
    [JsonIgnore]
    public int Level => LevelAus(Punkte);

    /// <summary>Wie weit das laufende Level voran ist, von 0 bis 1.</summary>
    [JsonIgnore]
    public double LevelAnteil
    {
        get
        {
            // Vom Levelbeginn aus gerechnet — nicht von Level 1, sonst würde man sich an
            // der Zahl hinauf arbeiten statt den nächsten Fortschritt zu sehen.
            var beginn = LevelBeginn(Level);
            var bis = LevelBeginn(Level + 1);
            // The divisor is never zero, because every level costs at least 100 points. Negative
            // points give level 1 and a negative share.
            return (double)(Punkte - beginn) / (bis - beginn);
        }
    }

    /// <summary>Verbucht einen bestandenen Spruch (Note 0–100). Gibt die gutgeschriebenen Punkte zurück.</summary>
    public int VerbucheSpruch(int note, DateOnly heute)
    {
        // The base scales with the clamped grade, rounded to even at midpoints, so a grade of 85
        // gives 9 (8.5 rounds down) plus the bonus of 5, for 14. The bonus checks the unclamped
        // grade.
        var gut = (int)Math.Round(Math.Clamp(note, 0, 100) / 100d * PunkteJeSpruch) + (note >= 80 ? BonusBestanden : 0);
        Punkte += gut;
        ZaehleTag(heute);
        return gut;
    }

    /// <summary>Verbucht die abgeschlossene Phase eines Szenarios und gibt den Bonus zurück.</summary>
    public int VerbuchePhase(string icao, string phase, int durchschnitt)
    {
        var stand = StandVon(icao, phase);
        // Repeating a phase raises the counter and grants the phase bonus again each time.
        stand.Abgeschlossen++;
        stand.Bestwert = Math.Max(stand.Bestwert, durchschnitt);
        Punkte += BonusPhase;
        return BonusPhase;
    }

    /// <summary>Die Tagesaufgabe — der Bonus kommt nur beim ersten Versuch des Tages dazu.</summary>
    public int VerbucheTagesaufgabe(int note, DateOnly heute)
    {
        var schluessel = Heute(heute);
        // Comparing day keys lets the first attempt of a new day reset the stored result. Later
        // attempts keep the best score.
        var neu = TagesaufgabeTag != schluessel;
        TagesaufgabeTag = schluessel;
        TagesaufgabeErgebnis = neu ? note : Math.Max(TagesaufgabeErgebnis, note);
        // Every attempt earns normal points and counts as a practice day. Only the first attempt
        // of the day adds the daily bonus.
        var punkte = VerbucheSpruch(note, heute);
        if (neu)
        {
            Punkte += BonusTagesaufgabe;
            punkte += BonusTagesaufgabe;
        }
        return punkte;
    }

    /// <summary>Ob heute für die Tagesaufgabe schon Punkte vergeben wurden.</summary>
    public bool TagesaufgabeErledigt(DateOnly heute) => TagesaufgabeTag == Heute(heute);

    /// <summary>Der Stand eines Szenarios — wird angelegt, wo er noch fehlt.</summary>
    public PhasenStand StandVon(string icao, string phase)
    {
        // The key format "ICAO/phase" must match the one used in AbgeschlosseneVon.
        var schluessel = icao + "/" + phase;
        if (!Phasen.TryGetValue(schluessel, out var stand))
            Phasen[schluessel] = stand = new PhasenStand();
        return stand;
    }

    /// <summary>Wie viele Abschnitte eines Szenarios bereits abgeschlossen sind.</summary>
    public int AbgeschlosseneVon(Szenario szenario) =>
        szenario.Phases.Count(p => Phasen.TryGetValue(szenario.Icao + "/" + p.Id, out var stand) && stand.Abgeschlossen > 0);

    /// <summary>Zählt einen neuen Übungstag für die Serie.</summary>
    public void ZaehleTag(DateOnly heute)
    {
        var tag = Heute(heute);
        // A second practice on the same day leaves the streak unchanged.
        if (LetzterTag == tag)
            return;

        // The streak continues only if the last practice was exactly yesterday. A gap, or an empty
        // LetzterTag, restarts it at 1.
        Serie = LetzterTag == Heute(heute.AddDays(-1)) ? Serie + 1 : 1;
        BesteSerie = Math.Max(BesteSerie, Serie);
        LetzterTag = tag;
    }

    /// <summary>Die aktuelle Serie zählt nur, wenn heute oder gestern gelernt wurde.</summary>
    public int SerieHeute(DateOnly heute)
    {
        // The stored streak may be out of date. If the last practice was before yesterday, the run
        // is broken even though Serie still holds the old value.
        if (LetzterTag != Heute(heute) && LetzterTag != Heute(heute.AddDays(-1)))
            return 0;
        return Serie;
    }

    /// <summary>
    /// Uses the invariant culture so the stored day keys do not depend on the user's locale and
    /// compare reliably.
    /// </summary>
    private static string Heute(DateOnly tag) => tag.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
}
