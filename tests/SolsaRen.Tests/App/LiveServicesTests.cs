/*
 * Exercises the app-level services against local HTTP and recognition servers and temp files: live
 * recognition of a pilot sentence, the transmission view model's tiles, readback and pilot check,
 * plan fetching, log export, settings persistence, network feed loading and the stream overlay.
 * Several services keep their endpoint in a static property. Each test that changes one saves the
 * old value first and puts it back in a finally block, so tests that run later see the normal
 * address. Servers, services and temp files are disposed or deleted within the test that made
 * them.
 */
using System.Net.Http;
using SolsaRen.App.Services;
using SolsaRen.App.ViewModels;
using SolsaRen.Core;
using SolsaRen.Speech;
using SolsaRen.Stubs;

namespace SolsaRen.Tests.App;

public class LiveServicesTests
{
    /// <summary>
    /// Shared flight with both a short and a spoken callsign; readbacks built for it end with the
    /// spoken form.
    /// </summary>
    private static readonly FlightContext Flug = new() { Callsign = "DLH123", SpokenCallsign = "Lufthansa 123" };

    /// <summary>
    /// Builds a new view model per call from text parsed against Flug, which is why the
    /// wrong-readback case below makes a second one instead of reusing the first.
    /// </summary>
    private static TransmissionViewModel Spruch(string text) =>
        new(new LiveTransmission(DateTime.Now, text, 0.9f, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(0.4),
            new AtcTransmissionParser().Parse(text, Flug), null), Flug);

    [Fact]
    public async Task Live_service_recognises_a_pilot_sentence_on_the_recognition_server()
    {
        // The local recognition server is given this file, and the test expects exactly its text
        // back as the transcript.
        var transkript = Path.GetTempFileName();
        File.WriteAllText(transkript, "squawk 4721 Lufthansa 123");
        using var server = new WhisperServerStandIn(LocalServer.FreePort(), transkript);
        var service = new LiveAtcService { ServerAddress = server.Address, Context = Flug, RecordingEnabled = false };
        try
        {
            // The recogniser and worker start before the capture, which only Windows can open.
            await Assert.ThrowsAsync<PlatformNotSupportedException>(() => service.StartAsync(4321, SpeechModelCatalog.Default));
            // Even though StartAsync threw, the service counts as running, so recognition can be
            // tested without audio capture.
            Assert.True(service.IsRunning);

            // One second of audio: 32000 bytes are 16000 little-endian 16-bit samples of a sine
            // with amplitude 8000, so the buffer is not silence.
            var pcm = new byte[32000];
            for (var i = 0; i < pcm.Length / 2; i++)
                BitConverter.GetBytes((short)(8000 * Math.Sin(i * 0.17))).CopyTo(pcm, 2 * i);
            Assert.Equal("squawk 4721 Lufthansa 123", await service.LiesPilotAsync(pcm));
        }
        finally
        {
            // Stop runs in finally, so the service is stopped even when an assertion fails.
            service.Stop();
            File.Delete(transkript);
        }
        // After Stop the service no longer recognises and returns null instead of throwing.
        Assert.Null(await service.LiesPilotAsync(new byte[320]));
    }

    [Fact]
    public void Transmission_shows_tile_readback_sim_values_and_checks_the_pilot()
    {
        var spruch = Spruch("Lufthansa 123 squawk 4721");

        Assert.True(spruch.IsForUs);
        Assert.Equal("4721", Assert.Single(spruch.ValueTiles).Value);
        // The readback ends with the spoken callsign from Flug, not the short one.
        Assert.Equal("SQUAWK 4721, Lufthansa 123", spruch.Readback);
        Assert.Equal("4721", spruch.SimWerte!.Squawk);

        // NimmPilotSatz returns whether the sentence was taken as a readback: a plain "roger" is
        // refused, a sentence with code and callsign is taken.
        Assert.False(spruch.NimmPilotSatz("roger"));
        Assert.True(spruch.NimmPilotSatz("4721 Lufthansa 123"));
        Assert.True(spruch.PruefungOk);
        var falsch = Spruch("Lufthansa 123 squawk 4721");
        // A readback with the digits swapped to 4712 is still taken, but the check fails; the
        // return value and PruefungOk are separate results.
        Assert.True(falsch.NimmPilotSatz("4712 Lufthansa 123"));
        Assert.False(falsch.PruefungOk);
    }

    [Fact]
    public async Task Simbrief_plan_is_fetched_for_the_user_and_errors_are_reported()
    {
        using var server = new LocalServer().Serve("/api/xml.fetcher.php", TestData.Read("simbrief.json"));
        // SimbriefAbruf.Adresse is static and shared, so the old value is kept here and restored
        // in finally.
        var vorher = SimbriefAbruf.Adresse;
        SimbriefAbruf.Adresse = new Uri(server.Address, "/api/xml.fetcher.php");
        try
        {
            var plan = await SimbriefAbruf.LadeAsync(" pilot 1 ", CancellationToken.None);
            Assert.Equal(("DLH4TK", "EDDF", "KJFK"), (plan.Callsign, plan.Departure, plan.Arrival));
            // The username is trimmed and URL-escaped, so " pilot 1 " becomes pilot%201, and
            // json=1 is added to the query.
            Assert.Equal("/api/xml.fetcher.php?username=pilot%201&json=1", server.Requests[0]);

            // An error body with status 400: the message comes from fetch.status with its "Error:
            // " prefix removed.
            server.Serve("/api/xml.fetcher.php", """{"fetch":{"status":"Error: Unknown UserID"}}""", 400);
            Assert.Equal("Unknown UserID", (await Assert.ThrowsAsync<SimbriefFehler>(() => SimbriefAbruf.LadeAsync("x", CancellationToken.None))).Message);

            // A free port with no server behind it: the failed connection surfaces as
            // HttpRequestException, not as SimbriefFehler.
            SimbriefAbruf.Adresse = new Uri($"http://127.0.0.1:{LocalServer.FreePort()}/");
            await Assert.ThrowsAsync<HttpRequestException>(() => SimbriefAbruf.LadeAsync("x", CancellationToken.None));
        }
        finally
        {
            SimbriefAbruf.Adresse = vorher;
        }
    }

    [Fact]
    public void History_export_lists_calls_in_time_order_with_readbacks()
    {
        var t = new DateTime(2026, 12, 13, 10, 0, 0);
        // Entries are passed newest first; the export has to sort them by time.
        var text = FlugProtokoll.Erstelle([
            new ProtokollZeile(t.AddMinutes(2), "Lufthansa 123 contact Langen Radar 128.955", "CHANGE TO Langen Radar 128.955, Lufthansa 123", true),
            new ProtokollZeile(t.AddMinutes(1), "Speedbird 12 climb flight level 350", "Steigen FL350", false),
            new ProtokollZeile(t, "Lufthansa 123 squawk 4721", "SQUAWK 4721, Lufthansa 123", true)], "DLH123", "EDDF", "EDDM", Language.English);

        var zeilen = text.Split(Environment.NewLine);
        // Four header lines: title, callsign with departure and arrival, the day, then a blank
        // line.
        Assert.Equal(["SolsaRen radio log", "DLH123  EDDF → EDDM", "2026-12-13", ""], zeilen[..4]);
        // Entries flagged true are marked with ▶ and followed by a line with their readback.
        Assert.StartsWith("10:00:00  ▶ Lufthansa 123 squawk 4721", zeilen[4]);
        Assert.EndsWith("Readback: SQUAWK 4721, Lufthansa 123", zeilen[5]);
        // The unflagged entry has spaces in place of the marker and no readback line, since the
        // next line is already the following entry.
        Assert.StartsWith("10:01:00    Speedbird", zeilen[6]);
        Assert.StartsWith("10:02:00  ▶", zeilen[7]);
        // The file name joins the callsign with the time formatted as yyyyMMdd and HHmm.
        Assert.Equal("SolsaRen-DLH123-20261213-1000.txt", FlugProtokoll.Dateiname("DLH123", t));
    }

    [Fact]
    public void Settings_persist_and_a_broken_file_gives_the_defaults()
    {
        var pfad = Path.Combine(TestSetup.Daten, "settings-test.json");
        var einstellungen = new Einstellungen { MikrofonNummer = 2, NetzQuelle = "VATSIM", ReadbackPruefen = true, SimConnectPfad = @"C:\x\SimConnect.dll" };

        einstellungen.Speichern(pfad);
        var gelesen = Einstellungen.Laden(pfad);

        Assert.Equal((2, "VATSIM", true, @"C:\x\SimConnect.dll"), (gelesen.MikrofonNummer, gelesen.NetzQuelle, gelesen.ReadbackPruefen, gelesen.SimConnectPfad));
        File.WriteAllText(pfad, "{ broken");
        // Unreadable JSON yields the defaults instead of an exception; MikrofonNummer defaults to
        // -1.
        Assert.Equal(-1, Einstellungen.Laden(pfad).MikrofonNummer);
        // A missing file also yields the defaults.
        Assert.False(Einstellungen.Laden(pfad + ".missing").ReadbackPruefen);
    }

    [Fact]
    public async Task Network_status_is_loaded_and_ranked_from_the_feed()
    {
        using var server = new LocalServer().Serve("/v3/vatsim-data.json", TestData.Read("vatsim.json"));
        var vorher = NetzDienst.VatsimAdresse;
        // VatsimAdresse is static; the old value is restored in finally.
        NetzDienst.VatsimAdresse = new Uri(server.Address, "/v3/vatsim-data.json").ToString();
        try
        {
            using var dienst = new NetzDienst();
            var stand = (await dienst.LadeAsync(Netz.Vatsim))!;

            // With the pilot on the ground the departure tower ranks first; FeedTests shows the
            // order reversed once the pilot is airborne.
            Assert.Equal(["EDDF_TWR", "EDDS_TWR", "EDDM_APP"], NetzAuswertung.Relevante(stand, "EDDF", "EDDM", stand.Pilot("DLH123")).Select(l => l.Callsign));
            NetzDienst.VatsimAdresse = new Uri(server.Address, "/missing").ToString();
            // A path the server does not serve makes LadeAsync return null; unlike the plan fetch,
            // this failure is not thrown.
            Assert.Null(await dienst.LadeAsync(Netz.Vatsim));
        }
        finally
        {
            NetzDienst.VatsimAdresse = vorher;
        }
    }

    [Fact]
    public async Task Stream_overlay_serves_its_page_and_the_last_call()
    {
        using var overlay = new StreamOverlay();
        // Starte reports whether the overlay's server started; Adresse is only used after that.
        Assert.True(overlay.Starte());
        // Melde sets the state that the /state endpoint returns as JSON.
        overlay.Melde(new OverlayZustand(7, true, "DLH123", "Lufthansa 123 squawk 4721", "SQUAWK 4721", "ok", true, "",
            new Dictionary<string, string> { ["anDich"] = "For you" }));
        using var http = new HttpClient();

        // Adresse ends in a slash, so appending "state" gives the state endpoint.
        var zustand = await http.GetStringAsync(overlay.Adresse + "state");
        var seite = await http.GetStringAsync(overlay.Adresse!);

        Assert.Contains("\"nr\":7", zustand);
        Assert.Contains("\"anUns\":true", zustand);
        Assert.Contains("\"texte\":{\"anDich\":\"For you\"}", zustand);
        // The page polls /state itself, which ties the two endpoints together.
        Assert.Contains("fetch(\"/state\"", seite);
    }
}
