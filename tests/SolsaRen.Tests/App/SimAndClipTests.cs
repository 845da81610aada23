/*
 * Tests the simulator link, the SimConnect library lookup and the clip writer. The simulator test
 * runs a copy of /bin/sleep under the simulator's process name so that detection finds a running
 * process, and points SimFunk at a local UDP server that records the values written; the static
 * port is restored afterwards. The SimConnect test builds minimal PE files by hand, and the clip
 * test reads the written AVI bytes back at fixed header offsets.
 */
using System.Diagnostics;
using System.Text;
using SolsaRen.App.Services;
using SolsaRen.Core;
using SolsaRen.Stubs;

namespace SolsaRen.Tests.App;

public class SimAndClipTests
{
    [Fact]
    public async Task Values_are_set_in_x_plane_and_its_state_is_read()
    {
        // With no simulator process, setting values fails with a message and reading the state
        // gives null.
        Assert.Equal((false, "No simulator is running."), await SimFunk.StelleAsync(new SimWerte("4721", null, null), null));
        Assert.Null(await SimFunk.LiesZustandAsync(null));

        var ordner = Directory.CreateTempSubdirectory("solsaren-xplane").FullName;
        var programm = Path.Combine(ordner, "X-Plane");
        // Copying /bin/sleep ties this test to Unix; the copy's file name is what process
        // detection sees.
        File.Copy("/bin/sleep", programm);
        using var prozess = Process.Start(programm, "30");
        var port = LocalServer.FreePort();
        using var sim = new XPlaneUdpStandIn(port);
        var vorher = SimFunk.XPlanePort;
        SimFunk.XPlanePort = port;
        try
        {
            Assert.Equal(SimArt.XPlane, SimFunk.Laeuft());
            var (ok, meldung) = await SimFunk.StelleAsync(new SimWerte("4721", 128955, 1013.25), null);
            Assert.True(ok, meldung);
            // UDP writes arrive asynchronously, so the test polls up to 20 times 50 ms for all
            // three values.
            for (var i = 0; i < 20 && sim.Datarefs.Count < 3; i++)
                await Task.Delay(50);
            Assert.Equal(4721f, sim.Datarefs["sim/cockpit/radios/transponder_code"]);
            Assert.Equal(128955f, sim.Datarefs["sim/cockpit2/radios/actuators/com1_standby_frequency_hz_833"]);
            // 1013.25 hPa is sent in inches of mercury: 1013.25 / 33.8639 ≈ 29.92.
            Assert.Equal(29.92, sim.Datarefs["sim/cockpit/misc/barometer_setting"], 2);

            // Values the local server reports back when the state is read.
            sim.Datarefs["sim/flightmodel/position/elevation"] = 1524f;
            sim.Datarefs["sim/flightmodel2/position/pressure_altitude"] = 5100f;
            sim.Datarefs["sim/flightmodel/position/vh_ind_fpm"] = 1200f;
            var zustand = (await SimFunk.LiesZustandAsync(null))!;
            // 1524 read as metres gives 1524 / 0.3048 = 5000 feet; pressure altitude and climb
            // rate pass through unchanged.
            Assert.Equal(5000, zustand.HoeheFuss, 0);
            Assert.Equal((5100d, 1200d, false), (zustand.DruckhoeheFuss, zustand.SteigrateFpm, zustand.AmBoden));
        }
        finally
        {
            SimFunk.XPlanePort = vorher;
            // The process is killed before the folder is deleted, since the running copy lies in
            // it.
            prozess.Kill();
            prozess.WaitForExit();
            Directory.Delete(ordner, true);
        }
    }

    [Fact]
    public void SimConnect_is_found_and_checked_for_64_bit()
    {
        var ordner = Directory.CreateTempSubdirectory("solsaren-simconnect").FullName;
        // Builds the smallest PE image the check needs: MZ at 0, the PE header offset 0x80 stored
        // at 0x3C, the PE\0\0 signature at 0x80 and the machine field right after it at 0x84.
        string Pe(string name, ushort maschine)
        {
            var bild = new byte[0x200];
            bild[0] = (byte)'M';
            bild[1] = (byte)'Z';
            BitConverter.GetBytes(0x80).CopyTo(bild, 0x3C);
            "PE\0\0"u8.CopyTo(bild.AsSpan(0x80));
            BitConverter.GetBytes(maschine).CopyTo(bild, 0x84);
            var pfad = Path.Combine(ordner, name);
            File.WriteAllBytes(pfad, bild);
            return pfad;
        }
        try
        {
            // 0x8664 is the PE machine value for x64; 0x14C is 32-bit x86.
            var x64 = Pe("SimConnect.dll", 0x8664);
            Assert.True(SimConnectSuche.Ist64Bit(x64));
            Assert.False(SimConnectSuche.Ist64Bit(Pe("SimConnect32.dll", 0x14C)));
            // A missing file counts as not 64-bit instead of throwing.
            Assert.False(SimConnectSuche.Ist64Bit(Path.Combine(ordner, "none.dll")));
            // Finde returns the given path when it is an existing 64-bit file and null when the
            // file is absent.
            Assert.Equal(x64, SimConnectSuche.Finde(x64));
            Assert.Null(SimConnectSuche.Finde(Path.Combine(ordner, "none.dll")));
        }
        finally
        {
            Directory.Delete(ordner, true);
        }
    }

    [Fact]
    public void Clip_takes_recorded_scenes_and_writes_an_avi()
    {
        var wav = Path.Combine(TestSetup.Daten, "scene.wav");
        File.WriteAllBytes(wav, WavEncoder.Encode(new byte[32000]));
        // Only scenes whose audio file exists are kept: b has an empty path and c points at a
        // missing file.
        var szenen = FlugClip.Auswahl([
            new ClipSzene("a", "A", "", false, wav, TimeSpan.FromSeconds(1)),
            new ClipSzene("b", "B", "", false, "", TimeSpan.FromSeconds(1)),
            new ClipSzene("c", "C", "", false, wav + ".missing", TimeSpan.FromSeconds(1)),
            new ClipSzene("d", "D", "ok", true, wav, TimeSpan.FromSeconds(1))]);
        Assert.Equal(["a", "d"], szenen.Select(s => s.Lotse));

        using var avi = new MemoryStream();
        // Three video frames and 20000 bytes of audio.
        FlugClip.SchreibeAvi(avi, [[1, 2, 3], [1, 2, 3], [4, 5]], new byte[20000]);
        var b = avi.ToArray();
        string Vier(int stelle) => Encoding.ASCII.GetString(b, stelle, 4);
        int Zahl(int stelle) => BitConverter.ToInt32(b, stelle);

        // The RIFF size leaves out its own 8-byte tag and size field.
        Assert.Equal(("RIFF", b.Length - 8, "AVI ", "LIST", "hdrl", "avih"), (Vier(0), Zahl(4), Vier(8), Vier(12), Vier(20), Vier(24)));
        // Main header fields at fixed offsets: total frames 3 at 48, stream count 2 at 56, width
        // at 64.
        Assert.Equal((3, 2, FlugClip.Breite), (Zahl(48), Zahl(56), Zahl(64)));
        var text = Encoding.ASCII.GetString(b);
        // Each chunk stands once in movi and once in the index.
        Assert.Equal(6, CountOf(text, "00dc"));
        // The audio is split into as many chunks as there are frames, three, each also listed in
        // the index.
        Assert.Equal(6, CountOf(text, "01wb"));
        var movi = text.IndexOf("movi", StringComparison.Ordinal);
        // The first index entry's offset, 16 bytes after idx1, is 4: offsets count from the movi
        // tag, and the first chunk follows it directly.
        Assert.Equal(4, Zahl(text.IndexOf("idx1", StringComparison.Ordinal) + 16));
        Assert.Equal("00dc", Vier(movi + 4));
        // The audio stream length, 32 bytes after auds, is 10000, half of the 20000 bytes, so it
        // counts two-byte samples.
        Assert.Equal(10000, Zahl(text.IndexOf("auds", StringComparison.Ordinal) + 32));
    }

    /// <summary>
    /// Counts non-overlapping hits by how far the text shrinks when they are removed: removing 00dc
    /// six times drops 24 characters, and 24 / 4 = 6.
    /// </summary>
    private static int CountOf(string text, string teil) => (text.Length - text.Replace(teil, "").Length) / teil.Length;
}
