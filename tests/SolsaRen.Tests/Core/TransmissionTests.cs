/*
 * Checks the core transcript pipeline. The parser turns text into instructions and decides whether
 * a call addresses Flug, and the chooser and speaker classifier use its output. Readback, readback
 * checks, simulator values and first calls work on transmissions built by Funkspruch.
 */
using SolsaRen.Core;

namespace SolsaRen.Tests.Core;

public class TransmissionTests
{
    /// <summary>
    /// Shared flight for the tests; in the first test a call that opens with another callsign is
    /// not for us.
    /// </summary>
    private static readonly FlightContext Flug = new() { Callsign = "DLH123", SpokenCallsign = "Lufthansa 123" };

    /// <summary>
    /// Fixes every constructor argument except the instructions, so each test controls Position
    /// values and validity directly.
    /// </summary>
    private static ParsedTransmission Funkspruch(params AtcInstruction[] anweisungen) =>
        new("x", "x", 1, true, anweisungen);

    [Fact]
    public void Parse_finds_instruction_and_addressee()
    {
        var parsed = new AtcTransmissionParser().Parse("Lufthansa 123 cross runway 18", Flug);

        Assert.True(parsed.IsForUs);
        Assert.IsType<CrossRunwayInstruction>(Assert.Single(parsed.Instructions));
        Assert.False(new AtcTransmissionParser().Parse("Speedbird 45 cross runway 18", Flug).IsForUs);
    }

    [Fact]
    public void Chooser_prefers_the_candidate_with_more_plausible_instructions()
    {
        // Candidate 0 yields no instruction and candidate 1 yields a runway crossing, so index 1
        // wins and OverrodeFirstChoice is set. An empty candidate list gives CandidateCount 0.
        var chosen = new TranscriptChooser(new AtcTransmissionParser()).Choose(["hello there", "Lufthansa 123 cross runway 18"], Flug);

        Assert.Equal(1, chosen.Index);
        Assert.True(chosen.OverrodeFirstChoice);
        Assert.Equal(0, new TranscriptChooser(new AtcTransmissionParser()).Choose([], Flug).CandidateCount);
    }

    [Fact]
    public void Readback_and_explanation_come_from_the_same_usable_instructions()
    {
        // Only the squawk at Position 5 reaches the readback, so the squawk at Position 1 and
        // heading 999 are discarded. The explanation has one line for the same single instruction.
        // With no instructions the readback is just the spoken callsign.
        var funkspruch = Funkspruch(new SquawkInstruction("4721") { Position = 5 }, new SquawkInstruction("4791") { Position = 1 },
            new HeadingInstruction("999", TurnDirection.Left));

        Assert.Equal("SQUAWK 4721, Lufthansa 123", funkspruch.BuildReadback(Flug));
        Assert.Single(funkspruch.BuildExplanation().Split(Environment.NewLine));
        Assert.True(funkspruch.HasDiscardedInstructions);
        Assert.Equal("Lufthansa 123", Funkspruch().BuildReadback(Flug));
    }

    [Fact]
    public void Callsign_is_spoken_and_read_from_window_titles()
    {
        // A known prefix becomes a spoken word with its digits read singly. An unknown lowercase
        // prefix is spelled phonetically, and a window title without a callsign gives null.
        Assert.Equal("Speedbird - one two", CallsignResolver.ToSpoken("BAW12"));
        Assert.Equal("X-ray Yankee Zulu one", CallsignResolver.ToSpoken("xyz1"));
        Assert.Equal("DLH123", CallsignResolver.ExtractFromWindowTitle("vPilot - VATSIM Connected - dlh123"));
        Assert.Null(CallsignResolver.ExtractFromWindowTitle("vPilot"));
    }

    [Fact]
    public void Speaker_is_classified_by_instruction_and_acknowledgement_words()
    {
        var parser = new AtcTransmissionParser();
        // "good day" alone is Unknown, but the same words after the flight's callsign count as
        // Controller.
        Assert.Equal(Speaker.Controller, SpeakerClassifier.Classify(parser.Parse("Speedbird 12 climb flight level 350", Flug)));
        Assert.Equal(Speaker.Pilot, SpeakerClassifier.Classify(parser.Parse("wilco, ready for departure, Speedbird 12", Flug)));
        Assert.Equal(Speaker.Unknown, SpeakerClassifier.Classify(parser.Parse("good day", Flug)));
        Assert.Equal(Speaker.Controller, SpeakerClassifier.Classify(parser.Parse("Lufthansa 123 good day", Flug)));
    }

    [Fact]
    public void Hygiene_flags_known_captions_foreign_scripts_and_loops()
    {
        // Padding spaces do not hide a known caption, six repeats of one word count as a loop, and
        // whitespace-only text is not flagged.
        Assert.True(TranscriptHygiene.IsLikelyHallucination(" Thank you for watching! "));
        Assert.True(TranscriptHygiene.IsLikelyHallucination("roger roger roger roger roger roger"));
        Assert.False(TranscriptHygiene.IsLikelyHallucination("Lufthansa 123 squawk 4721"));
        Assert.False(TranscriptHygiene.IsLikelyHallucination("  "));
    }

    [Fact]
    public void Readback_check_scores_values_and_the_own_callsign()
    {
        var funkspruch = Funkspruch(new SquawkInstruction("4721"));

        var ergebnis = ReadbackPruefung.Pruefe(funkspruch, $"{Phrases.PatternStrings.aX()} 4721 Lufthansa 123", Flug)!;
        Assert.True(ergebnis.IstKorrekt);
        Assert.Equal(2, ergebnis.Punkte.Count);

        // A wrong squawk scores Fehlt while the callsign still scores Richtig. A reply without the
        // callsign, a flight without one, and blank text all give null.
        var fehlt = ReadbackPruefung.Pruefe(funkspruch, "4722 Lufthansa 123", Flug)!;
        Assert.Equal([PruefStatus.Fehlt, PruefStatus.Richtig], fehlt.Punkte.Select(p => p.Status));
        Assert.False(fehlt.IstKorrekt);
        Assert.Null(ReadbackPruefung.Pruefe(funkspruch, "4722", Flug));
        Assert.Null(ReadbackPruefung.Pruefe(funkspruch, "hello", new FlightContext()));
        Assert.Null(ReadbackPruefung.Pruefe(funkspruch, " ", Flug));
    }

    [Fact]
    public void Sim_values_take_the_last_usable_instruction_of_each_kind()
    {
        // The unusable 999.9 at Position 3 leaves the earlier 128.955, stored as 128955. 29.92
        // with the flag set comes to about 1013 hPa, and Bcd puts each squawk digit in one
        // hexadecimal nibble.
        var werte = SimWerte.Aus(Funkspruch(
            new SquawkInstruction("4721") { Position = 1 },
            new FrequencyChangeInstruction("Langen Radar", "128.955", false) { Position = 2 },
            new FrequencyChangeInstruction("Langen Radar", "999.9", false) { Position = 3 },
            new QnhInstruction("29.92", true) { Position = 4 }))!;

        Assert.Equal("4721", werte.Squawk);
        Assert.Equal(128955, werte.ComStandby);
        Assert.Equal(1013, Math.Round(werte.QnhHektopascal!.Value));
        Assert.Equal(0x4721u, SimWerte.Bcd("4721"));
        Assert.Null(SimWerte.Aus(Funkspruch()));
    }

    [Fact]
    public void First_call_needs_a_frequency_change_and_a_destination()
    {
        // Flug has no destination, so even a frequency change gives no first call. Freigabe
        // likewise gives null for a flight with only a callsign.
        Assert.Null(Erstruf.NachWechsel(Funkspruch(new SquawkInstruction("4721")), null, Flug, null));
        Assert.Null(Erstruf.NachWechsel(Funkspruch(new FrequencyChangeInstruction("Langen Radar", "128.955", true)), null, Flug, null));
        Assert.Null(Erstruf.Freigabe(new FlightContext { Callsign = "DLH123" }, 'C'));
    }

    [Fact]
    public void Recognition_prompt_names_the_flight()
    {
        // The prompt must still contain "ANEKI." despite the blank route entry, and the
        // alternative prompt must be shorter.
        var flug = new FlightContext { Callsign = "DLH123", Departure = "EDDF", DepartureName = "Frankfurt", Route = ["ANEKI", " "] };

        var prompt = flug.BuildRecognitionPrompt();

        Assert.Contains("DLH123", prompt);
        Assert.Contains("EDDF Frankfurt", prompt);
        Assert.Contains("ANEKI.", prompt);
        Assert.True(flug.BuildRecognitionPromptAlt().Length < prompt.Length);
    }

    [Fact]
    public void Flight_summary_counts_only_calls_for_us()
    {
        var t = new DateTime(2026, 12, 13, 10, 0, 0);
        // Only the three entries marked true count: 2+1+1 gives 4, and 100 and 50 average 75 with
        // the null skipped. The span runs from t to t+5 minutes because the t+9 entry is excluded.
        var bilanz = FlugBilanz.Aus([
            new BilanzEintrag(t.AddMinutes(5), true, 2, "128.955", 100, true),
            new BilanzEintrag(t, true, 1, "119.900", 50),
            new BilanzEintrag(t.AddMinutes(1), true, 1, "119.900", null),
            new BilanzEintrag(t.AddMinutes(9), false, 3, "121.500", 0)]);

        Assert.Equal(new FlugBilanz(3, 4, 2, 2, 75, 1, TimeSpan.FromMinutes(5)), bilanz);
        Assert.False(FlugBilanz.Aus([]).HatInhalt);
    }
}
