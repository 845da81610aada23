using System.IO.Compression;
using System.Reflection;
using System.Reflection.Emit;
using SolsaRen.App.Services;
using SolsaRen.App.ViewModels;
using SolsaRen.Licensing;
using SolsaRen.Stubs;

namespace SolsaRen.Tests.App;

public sealed class LicenceAndStartTests : IDisposable
{
    private const string Key = "ATCA-ACDEF-GHJKL-MNPQR-STUVW";

    private readonly LicenseServerStandIn _server = new(LocalServer.FreePort());

    public void Dispose()
    {
        _server.Dispose();
        // A leftover token would make later tests see a licence.
        if (File.Exists(LicenseGate.TokenPfad))
            File.Delete(LicenseGate.TokenPfad);
    }

    [Fact]
    public async Task Licence_window_check_is_refused_and_the_main_window_stays_shut()
    {
        var gate = new LicenseGate(_server.Address);
        var geaendert = 0;
        EventHandler zaehle = (_, _) => geaendert++;
        // Geaendert is a static event. The handler is removed in finally so that other tests'
        // gates are not counted.
        LicenseGate.Geaendert += zaehle;
        try
        {
            var antwort = await gate.CheckAsync(Key, aktivieren: true);

            Assert.Equal(LicenseState.Unknown, antwort.State);
            Assert.Contains("accepts no key", antwort.Message);
            Assert.False(File.Exists(LicenseGate.TokenPfad));
            Assert.False(LicenseGate.Hat(Produkt.STANDARD));
            Assert.Null(LicenseGate.Aktuell);
            // A refused check raises Geaendert exactly once.
            Assert.Equal(1, geaendert);
            // Version must parse as a System.Version.
            Assert.True(System.Version.TryParse(LicenseGate.Version, out _));
        }
        finally
        {
            LicenseGate.Geaendert -= zaehle;
        }
    }

    [Fact]
    public async Task Unreachable_server_without_a_trusted_token_is_passed_on()
    {
        var (privat, _) = BerechtigungsToken.NeuesSchluesselpaar();
        // The token matches this machine's hardware id and is valid for 30 days, so only its
        // signature can make it fail.
        var daten = new BerechtigungsDaten("hint", HardwareId.Current, [new Recht(Produkt.STANDARD, null)], [], 2, DateTime.UtcNow, DateTime.UtcNow.AddDays(30));
        Directory.CreateDirectory(Path.GetDirectoryName(LicenseGate.TokenPfad)!);
        File.WriteAllText(LicenseGate.TokenPfad, BerechtigungsToken.Ausstellen(daten, privat));
        // Nothing listens on a freshly picked free port, so the request fails. The 2 s timeout
        // keeps the test short.
        var gate = new LicenseGate(new Uri($"http://127.0.0.1:{LocalServer.FreePort()}/"), TimeSpan.FromSeconds(2));

        var antwort = await gate.CheckAsync(Key, aktivieren: false);

        // The token is signed with a test-only key: the embedded public key refuses it.
        Assert.Equal(LicenseState.ServerUnreachable, antwort.State);
        // An untrusted token must neither switch to offline mode nor unlock live or academy use.
        Assert.False(LicenseGate.IstOffline);
        Assert.False(LicenseGate.Hat(Produkt.STANDARD));
        Assert.False(Lizenzwache.DarfLive());
        Assert.False(Lizenzwache.DarfAcademy());
    }

    [Fact]
    public async Task Refresh_redeem_and_release_show_the_refusal()
    {
        var gate = new LicenseGate(_server.Address, null);
        gate.SaveKey(Key);

        // The saved key must read back unchanged.
        Assert.Equal(Key, gate.LoadKey());
        Assert.Equal(LicenseState.Unknown, (await gate.AktualisierenAsync(CancellationToken.None)).State);
        Assert.False((await gate.LoeseEinAsync("CODE", CancellationToken.None)).IsOk);
        Assert.False((await gate.GibFreiAsync("DEVICE", CancellationToken.None)).Ok);
    }

    [Fact]
    public void Licence_page_shows_products_devices_and_the_reminder()
    {
        var jetzt = new DateTime(2026, 12, 13, 12, 0, 0, DateTimeKind.Utc);
        // ACADEMY ends two days after jetzt. Only device "ME" is flagged true.
        var daten = new BerechtigungsDaten("hint", "ME", [new Recht(Produkt.STANDARD, null), new Recht(Produkt.ACADEMY, jetzt.AddDays(2))],
            [new Geraet("ME", "This PC", jetzt, true), new Geraet("OTHER", "Laptop", jetzt.AddDays(-3), false)], 2, jetzt, jetzt.AddDays(30));

        // Without data, every product is inactive, no devices are listed and the reminder is
        // empty.
        Assert.All(LizenzAnzeige.Produkte(null!, jetzt), p => Assert.False(p.IsActive));
        Assert.Empty(LizenzAnzeige.Geraete(null!));
        Assert.Equal("", LizenzAnzeige.Erinnerung(null!, jetzt));
        Assert.All(LizenzAnzeige.Produkte(daten, jetzt), p => Assert.True(p.IsActive));
        // The device flagged true cannot be released. Only the other device can.
        Assert.Equal([false, true], LizenzAnzeige.Geraete(daten).Select(g => g.CanRelease));
        Assert.NotEqual("", LizenzAnzeige.Erinnerung(daten, jetzt));
    }

    [Fact]
    public void Start_moves_old_data_and_logs_crashes()
    {
        var wurzel = Directory.CreateTempSubdirectory("solsaren-root").FullName;
        Directory.CreateDirectory(Path.Combine(wurzel, "EasyATC"));
        File.WriteAllText(Path.Combine(wurzel, "EasyATC", "lizenz.key"), Key);

        // Running the move twice must not fail.
        Datenumzug.Ausfuehren(wurzel);
        // A second existing old folder must not be touched by the later run.
        Directory.CreateDirectory(Path.Combine(wurzel, "ClearSkies"));
        Datenumzug.Ausfuehren(wurzel);
        // Both crashes must stay in the log: entries are appended, not overwritten.
        Absturzschutz.Protokolliere("Test", new InvalidOperationException("boom"));
        Absturzschutz.Protokolliere("Test", new InvalidOperationException("bang"));

        Assert.Equal(Key, File.ReadAllText(Path.Combine(wurzel, "SolsaRen", "lizenz.key")));
        Assert.True(Directory.Exists(Path.Combine(wurzel, "ClearSkies")));
        // The crash log lives under TestSetup.Daten, not under wurzel.
        var protokoll = File.ReadAllText(Path.Combine(TestSetup.Daten, "SolsaRen", "absturz.txt"));
        Assert.Contains("boom", protokoll);
        Assert.Contains("bang", protokoll);
        Directory.Delete(wurzel, true);
    }

    [Fact]
    public async Task Update_is_loaded_from_a_zip_holding_the_program_and_left_overs_are_removed()
    {
        var ordner = Directory.CreateTempSubdirectory("solsaren-app").FullName;
        var vorher = Aktualisierer.Programm;
        // Programm is static, so it is redirected into the temp folder and restored in finally.
        Aktualisierer.Programm = Path.Combine(ordner, "SolsaRen.exe");
        try
        {
            using var server = new LocalServer()
                .Serve("/download", Zip(("SolsaRen.exe", NeueFassung())));
            var neu = await Aktualisierer.LadeAsync(server.Address, "9.9.9", null);
            // The download is stored beside the program as SolsaRen.update.exe rather than
            // replacing it.
            Assert.Equal(Path.Combine(ordner, "SolsaRen.update.exe"), neu);

            // A zip without the program must be refused with AktualisierungsFehler.
            server.Serve("/download", Zip(("readme.txt", [1, 2, 3])));
            await Assert.ThrowsAsync<AktualisierungsFehler>(() => Aktualisierer.LadeAsync(server.Address, "9.9.9", null));

            File.WriteAllText(Path.Combine(ordner, "SolsaRen.old.exe"), "");
            // Aufraeumen removes the .old.exe and .update.exe left-overs. The deletion may finish
            // later, so the test polls for up to 5 s (50 × 100 ms).
            Aktualisierer.Aufraeumen();
            for (var i = 0; i < 50 && Directory.GetFiles(ordner).Length > 0; i++)
                await Task.Delay(100);
            Assert.Empty(Directory.GetFiles(ordner));
        }
        finally
        {
            Aktualisierer.Programm = vorher;
            Directory.Delete(ordner, true);
        }
    }

    private static byte[] Zip(params (string Name, byte[] Inhalt)[] dateien)
    {
        using var puffer = new MemoryStream();
        // leaveOpen keeps puffer readable. The archive must be disposed before ToArray so that its
        // central directory is written.
        using (var archiv = new ZipArchive(puffer, ZipArchiveMode.Create, true))
        {
            foreach (var (name, inhalt) in dateien)
            {
                // Each entry stream is disposed before the next entry is created, as create mode
                // allows only one open entry.
                using var strom = archiv.CreateEntry(name).Open();
                strom.Write(inhalt);
            }
        }
        return puffer.ToArray();
    }

    /// <summary>A managed assembly that names itself SolsaRen in a newer version.</summary>
    private static byte[] NeueFassung()
    {
        // Name, product and file version must agree with the "9.9.9" that the test asks LadeAsync
        // for.
        var bauer = new PersistedAssemblyBuilder(new AssemblyName("SolsaRen") { Version = new Version(9, 9, 9, 0) }, typeof(object).Assembly);
        bauer.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyProductAttribute).GetConstructor([typeof(string)])!, ["SolsaRen"]));
        bauer.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyFileVersionAttribute).GetConstructor([typeof(string)])!, ["9.9.9.0"]));
        // One empty type gives the module something to save.
        bauer.DefineDynamicModule("SolsaRen").DefineType("Leer").CreateType();
        using var puffer = new MemoryStream();
        bauer.Save(puffer);
        return puffer.ToArray();
    }
}
