/*
 * Tests reading the two network feeds, the plan file and heard ATIS text, and ranking controllers
 * for the own flight. Parsing works on recorded JSON from the test data folder, with no network
 * involved.
 */
using SolsaRen.Core;

namespace SolsaRen.Tests.Core;

public class FeedTests
{
    [Fact]
    public void Vatsim_feed_gives_pilots_controllers_and_atis()
    {
        var stand = NetzLeser.Vatsim(TestData.Read("vatsim.json"));

        // The callsign lookup trims the input and ignores case.
        var pilot = stand.Pilot(" dlh123 ")!;
        Assert.Equal(("EDDF", "EDDM", "A320"), (pilot.Von, pilot.Nach, pilot.Flugzeug));
        Assert.Equal(6, stand.Lotsen.Count);
        Assert.Equal(("119.900", NetzLotsenTyp.Tower), (stand.Lotsen[0].Frequenz, stand.Lotsen[0].Typ));
        var atis = stand.AtisFuer("EDDF")!;
        Assert.Equal(('C', "1013", "25C/25L", "EDDF_ATIS"), (atis.Kennung, atis.Qnh, atis.Pisten, atis.Callsign));
        // With ankunft set, the arrival ATIS is chosen where a field has two.
        Assert.Equal("EDDF_ARR_ATIS", stand.AtisFuer("EDDF", ankunft: true)!.Callsign);
    }

    [Fact]
    public void Ivao_feed_gives_pilots_controllers_and_atis()
    {
        var stand = NetzLeser.Ivao(TestData.Read("ivao.json"));

        Assert.Equal(Netz.Ivao, stand.Netz);
        Assert.True(stand.Pilot("DLH123")!.AmBoden);
        Assert.Equal("119.900", Assert.Single(stand.Lotsen).Frequenz);
        Assert.Equal(('D', "1009", "25C"), (stand.Atis[0].Kennung, stand.Atis[0].Qnh, stand.Atis[0].Pisten));
    }

    [Fact]
    public void Relevant_controllers_are_ranked_for_the_own_flight()
    {
        var stand = NetzLeser.Vatsim(TestData.Read("vatsim.json"));
        // The pilot is forced airborne; with the pilot on the ground the same feed ranks the
        // departure tower first, as the last test of ParserRulesTests shows.
        var pilot = stand.Pilot("DLH123")! with { AmBoden = false };

        // A departure given in lower case is accepted.
        var lotsen = NetzAuswertung.Relevante(stand, "eddf", "EDDM", pilot).Select(l => l.Callsign);

        Assert.Equal(["EDDM_APP", "EDDS_TWR", "EDDF_TWR"], lotsen);
    }

    [Fact]
    public void Heard_frequency_is_matched_to_the_one_online()
    {
        NetzLotse[] online = [new("EDDF_TWR", "119.900", "TWR", null, null), new("EDGG_CTR", "124.725", "CTR", null, null)];

        // A heard frequency with swapped digits, 124.275, is matched to 124.725 online.
        Assert.Equal("124.725", NetzAuswertung.Abgleichen("124.275", online));
        // 119.9 is not rewritten to the listed 119.900, and a frequency with no match is returned
        // as heard.
        Assert.Equal("119.9", NetzAuswertung.Abgleichen("119.9", online));
        Assert.Equal("135.000", NetzAuswertung.Abgleichen("135.000", online));
        // Only waypoint names are kept: the procedure ANEKI1A, the speed and level after the slash
        // and DCT are dropped.
        Assert.Equal(["ANEKI", "TOSTU"], NetzAuswertung.Wegpunkte("ANEKI1A ANEKI/N0450F350 DCT TOSTU"));
    }

    [Fact]
    public void Simbrief_ofp_gives_the_plan_and_its_errors()
    {
        var plan = SimbriefLeser.Lies(TestData.Read("simbrief.json"));

        Assert.Equal(("DLH4TK", "EDDF", "Frankfurt", "KJFK", "A359"), (plan.Callsign, plan.Departure, plan.DepartureName, plan.Arrival, plan.AircraftType));
        Assert.Equal(["ANEKI 1A", "ANEKI", "TOSTU"], plan.Route);
        // The status text becomes the message without its "Error: " prefix; non-JSON and an empty
        // object also fail.
        Assert.Equal("Unknown UserID", Assert.Throws<SimbriefFehler>(() => SimbriefLeser.Lies("""{"fetch":{"status":"Error: Unknown UserID"}}""")).Message);
        Assert.Throws<SimbriefFehler>(() => SimbriefLeser.Lies("<html>"));
        Assert.Throws<SimbriefFehler>(() => SimbriefLeser.Lies("{}"));
    }

    [Fact]
    public void Atis_is_read_from_heard_text()
    {
        var atis = AtisLeser.Lies("Frankfurt information C runway 25C QNH 1013")!;

        Assert.Equal(('C', "1013", "Frankfurt"), (atis.Kennung, atis.Qnh, atis.Station));
        // An arrival ATIS with no station name before it gives an empty station.
        Assert.Equal("", AtisLeser.Lies("arrival atis information bravo runway 25 qnh 1013")!.Station);
        // Without QNH and runway no ATIS is read, and null input gives null.
        Assert.Null(AtisLeser.Lies("Frankfurt information C"));
        Assert.Null(AtisLeser.Lies(null));
    }
}
