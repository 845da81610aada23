/*
 * Tests the ATC transmission parser rule by rule, the readbacks and bilingual explanations of the
 * instruction types, the first calls built for the pilot, spoken callsigns, the station list for
 * the recognition prompt and the hallucination filter. Flug has only a short callsign, so every
 * readback ends with DLH123.
 */
using SolsaRen.Core;

namespace SolsaRen.Tests.Core;

public class ParserRulesTests
{
    private static readonly FlightContext Flug = new() { Callsign = "DLH123" };

    /// <summary>
    /// Cases cover spoken forms: "25 left" becomes 25L, "alpha" becomes A, "2992 inhg" becomes
    /// ALTIMETER 29.92, and a callsign said as airline name with the digits in words still matches
    /// DLH123. Each case expects nothing discarded and ", DLH123" appended.
    /// </summary>
    [Theory]
    [InlineData("DLH123 squawk 4721", "SQUAWK 4721")]
    [InlineData("DLH123 turn left heading 270", "Flugrichtung Links 270")]
    [InlineData("DLH123 fly heading 090", "Flugrichtung 090")]
    [InlineData("DLH123 reduce speed 210 knots", "Geschwindigkeit 210kts langsamer")]
    [InlineData("DLH123 contact Langen Radar 128.955", "CHANGE TO Langen Radar 128.955")]
    [InlineData("DLH123 qnh 1013", "QNH 1013")]
    [InlineData("DLH123 qnh 2992 inhg", "ALTIMETER 29.92")]
    [InlineData("DLH123 runway 25C cleared for takeoff", "Runway 25C, Cleared for Take-off")]
    [InlineData("DLH123 line up and wait runway 25C", "Line Up and Wait, Runway 25C")]
    [InlineData("DLH123 cleared to land runway 25 left", "Runway 25L, Cleared to Land")]
    [InlineData("DLH123 taxi to holding point A5 via N", "TAXI TO holding point a5 VIA N")]
    [InlineData("DLH123 descend altitude 5000 feet", "Sinken auf 5000ft")]
    [InlineData("DLH123 climb flight level 350", "Steigen FL350")]
    [InlineData("DLH123 maintain flight level 240", "Halten FL240")]
    [InlineData("DLH123 maintain 200 knots", "Geschwindigkeit 200kts")]
    [InlineData("Lufthansa one two three, climb and maintain flight level 240", "Steigen FL240")]
    [InlineData("Lufthansa one two three, descend and maintain 4000 feet", "Sinken auf 4000ft")]
    [InlineData("DLH123 hold short runway 18", "HOLD SHORT runway 18")]
    [InlineData("DLH123 taxi via alpha to stand 12", "TAXI TO stand 12 VIA A")]
    [InlineData("DLH123 you are cleared to EDDM climb 5000", "Cleared to EDDM CLIMB 5000, Steigen auf 5000ft")]
    public void Transmissions_give_their_instructions(string funkspruch, string readback)
    {
        var parsed = new AtcTransmissionParser().Parse(funkspruch, Flug);

        Assert.False(parsed.HasDiscardedInstructions);
        Assert.Equal(readback + ", DLH123", parsed.BuildReadback(Flug));
    }

    [Fact]
    public void Instruction_values_land_in_their_own_fields()
    {
        var parser = new AtcTransmissionParser();
        // A field missing from the text is an empty string, not null, and a heading without a turn
        // direction has TurnDirection.None.
        Assert.Equal(string.Empty, Assert.IsType<LandingClearanceInstruction>(parser.Parse("DLH123 cleared to land runway 25", Flug).Instructions[0]).Wind);
        Assert.Equal(TurnDirection.None, Assert.IsType<HeadingInstruction>(parser.Parse("DLH123 heading 090", Flug).Instructions[0]).Direction);
        // The speed is picked by type from UsableInstructions.
        Assert.Equal("", Assert.IsType<SpeedInstruction>(parser.Parse("DLH123 maintain speed 250 knots", Flug).UsableInstructions.Single(i => i is SpeedInstruction)).Qualifier);
        var ifr = Assert.IsType<IfrClearanceInstruction>(parser.Parse("you are cleared to EDDM climb 5000 resume own navigation", Flug).Instructions[0]);
        // No departure is named, so Departure is empty, and the initial climb keeps its CLIMB
        // word.
        Assert.Equal(("", "CLIMB 5000"), (ifr.Departure, ifr.InitialClimb));
        var vacate = new VacateRunwayInstruction("NÄCHSTE", "");
        // The keyword NÄCHSTE explains in English as the next taxiway.
        Assert.Equal("Vacate at the next taxiway.", vacate.Explanation(Language.English));
    }

    [Fact]
    public void Explanations_are_english_and_german()
    {
        AtcInstruction[] anweisungen = [new SquawkInstruction("4721"), new LandingClearanceInstruction("25L", ""), new TakeoffClearanceInstruction("25C", ""),
            new LineUpAndWaitInstruction("25C"), new GoAroundInstruction(), new ApproachClearanceInstruction("ILS", "25L"), new IfrClearanceInstruction("EDDM", "", "5000")];

        Assert.Equal(["Squawk 4721.", "Tower: Cleared to land, Runway 25L", "Tower: Cleared for take-off, Runway 25C", "Tower: Line up and wait, Runway 25C",
            "Tower: Go around", "Arrival: Cleared ILS approach, runway 25L", "Clearance: Cleared to EDDM, Initial Climb 5000"], anweisungen.Select(a => a.Explanation(Language.English)));
        Assert.Equal(["Transponder 4721.", "Tower: Landung frei, Piste 25L", "Tower: Start frei, Piste 25C", "Tower: Aufrollen und warten, Piste 25C",
            "Tower: Durchstarten", "Anflug: ILS-Anflug freigegeben, Piste 25L", "Freigabe: Frei nach EDDM, Anfangssteigflug 5000"], anweisungen.Select(a => a.Explanation(Language.German)));
        // The false flag gives feet instead of a flight level.
        Assert.Equal("Steigen auf 5000ft", new ClimbInstruction("5000", false).Readback());
    }

    [Fact]
    public void First_calls_read_as_radio_calls()
    {
        var flug = new FlightContext { Callsign = "DLH123", SpokenCallsign = "Lufthansa 123", Arrival = "eddm", DepartureName = "Frankfurt" };
        var wechsel = new ParsedTransmission("", "", 1, true, [new FrequencyChangeInstruction("langen radar", "128.955", false)]);

        // 'c' is read in the phonetic alphabet, and the arrival is upper-cased.
        Assert.Equal("Frankfurt Delivery, Lufthansa 123, request clearance to EDDM, information Charlie", Erstruf.Freigabe(flug, 'c'));
        // The second altitude, 4600, is the one spoken, with a thousands separator; the climb
        // target comes from the instruction.
        Assert.Equal("Langen Radar, Lufthansa 123, passing 4,600 feet, climbing 5,000 feet",
            Erstruf.NachWechsel(wechsel, new ClimbInstruction("5000", false), flug, new Flugzustand(4560, 4600, 1500, false)));
        // With no instruction the state decides: a climb rate of 0 reads as level, and 24010 feet
        // as flight level 240.
        Assert.Equal("level flight level 240", Erstruf.Hoehe(null, new Flugzustand(24000, 24010, 0, false)));
        // The true flag marks a flight level.
        Assert.Equal("descending flight level 120", Erstruf.Hoehe(new DescendInstruction("120", true), null));
    }

    [Fact]
    public void Lufthansa_is_spoken_by_its_name()
    {
        // The three-letter code becomes the airline name, and the digits are spoken one by one.
        Assert.Equal("Lufthansa - one two three", CallsignResolver.ToSpoken("DLH123"));
        // The code is recognised regardless of case.
        Assert.True(CallsignResolver.KnowsAirline("dlh123"));
    }

    [Fact]
    public void Prompt_lists_the_stations_of_both_airports()
    {
        var flug = new FlightContext { Departure = "LOWW", Arrival = "EDDF", DepartureName = "Wien", ArrivalName = "Frankfurt" };

        // The list follows the code's order, not the alphabet: departure radar and tower, the
        // departure name alone, further names, departure delivery and ground, then arrival
        // approach and tower.
        Assert.Equal(["Wien Radar", "Wien Tower", "Wien", "Langen", "Bremen", "München", "Wien Delivery", "Wien Ground", "Frankfurt Approach", "Frankfurt Tower"], flug.Stationen());
        // A route adds a "Route: " part to the prompt.
        Assert.Contains("Route: ", new FlightContext { Route = ["ANEKI"] }.BuildRecognitionPrompt());
    }

    [Fact]
    public void German_umlauts_are_no_hallucination_but_foreign_scripts_are()
    {
        // Umlauts are Latin letters and pass; text in Cyrillic script is flagged.
        Assert.False(TranscriptHygiene.IsLikelyHallucination("Lufthansa 123 rollen Sie über Übergang zur Piste"));
        Assert.True(TranscriptHygiene.IsLikelyHallucination("Спасибо за просмотр"));
    }

    [Fact]
    public void Vatsim_pilot_parked_at_an_airport_is_on_the_ground()
    {
        var stand = NetzLeser.Vatsim(TestData.Read("vatsim.json"));

        // The feed marks the parked pilot as on the ground and the other as not, and ranking then
        // puts the departure tower first.
        Assert.True(stand.Pilot("DLH123")!.AmBoden);
        Assert.False(stand.Pilot("BAW12")!.AmBoden);
        Assert.Equal(["EDDF_TWR", "EDDS_TWR", "EDDM_APP"], NetzAuswertung.Relevante(stand, "EDDF", "EDDM", stand.Pilot("DLH123")).Select(l => l.Callsign));
    }
}
