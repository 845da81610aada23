/*
 * Runs LicenseClient against local servers: LicenseServerStandIn turns every request down, a
 * LocalServer answers HTML, and a free port with nothing listening covers the unreachable case.
 * Each refusal must come back as a result value.
 */
using SolsaRen.Licensing;
using SolsaRen.Stubs;

namespace SolsaRen.Tests.Licensing;

public sealed class LicenseClientTests : IDisposable
{
    private const string Key = "ATCA-ACDEF-GHJKL-MNPQR-STUVW";

    /// <summary>
    /// A new server per test, since xUnit builds a class instance for each test and Dispose stops
    /// it afterwards.
    /// </summary>
    private readonly LicenseServerStandIn _server = new(LocalServer.FreePort());

    public void Dispose() => _server.Dispose();

    [Fact]
    public async Task Key_check_is_refused_by_the_server()
    {
        using var client = new LicenseClient(_server.Address);

        var antwort = await client.PruefeV2Async(Key, "1.0.0", aktivieren: true);
        var alt = await client.CheckAsync(Key, "1.0.0");

        Assert.Equal(LicenseState.Unknown, antwort.State);
        Assert.Contains("accepts no key", antwort.Message);
        Assert.Null(antwort.Token);
        Assert.False(alt.IsValid);
        Assert.Equal(LicenseState.Unknown, alt.State);
    }

    [Fact]
    public async Task Unreachable_or_garbled_server_is_reported_as_unreachable()
    {
        using var html = new LocalServer().Serve("/v2/check", "<html>busy</html>");
        using var garbled = new LicenseClient(html.Address);
        // FreePort releases its probe, so connecting there fails, and the two-second timeout keeps
        // that failure quick.
        using var gone = new LicenseClient(new Uri($"http://127.0.0.1:{LocalServer.FreePort()}/"), TimeSpan.FromSeconds(2));

        // An HTML body where a reply is expected counts as unreachable, the same state as no
        // server at all.
        Assert.Equal(LicenseState.ServerUnreachable, (await garbled.PruefeV2Async(Key, "1.0.0", false)).State);
        Assert.Equal(LicenseState.ServerUnreachable, (await gone.PruefeV2Async(Key, "1.0.0", false)).State);
        Assert.Empty(await gone.LadeBestenlisteAsync());
    }

    [Fact]
    public async Task Redeem_release_and_leaderboard_are_refused()
    {
        using var client = new LicenseClient(_server.Address);

        var einloesen = await client.LoeseEinAsync(Key, "CODE-1234");
        var freigabe = await client.GibFreiAsync(Key, "DEVICE");
        var meldung = await client.MeldeBestenlisteAsync(new BestenlistenMeldung(Key, "x", "DLH123", 500, 4, 3, true));

        Assert.Equal((EinloeseStatus.CodeUnbekannt, false), (einloesen.Status, einloesen.IsOk));
        Assert.False(freigabe.Ok);
        Assert.False(meldung.Ok);
        Assert.Empty(await client.LadeBestenlisteAsync());
    }
}
