/*
 * Tests the radio segmenter, which cuts 16 kHz 16-bit PCM into transmissions, as well as pilot
 * client discovery and the capture classes on a non-Windows host. Audio is built from silence
 * buffers and sine tones and fed in through Append. Completed segments and level reports are
 * collected from the segmenter's events, so results are checked only after feeding returns.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using SolsaRen.Audio;
using SolsaRen.Audio.Interop;

namespace SolsaRen.Tests.Audio;

public class AudioTests
{
    /// <summary>
    /// Builds a 440 Hz sine at 16000 samples per second as little-endian 16-bit PCM; 1.0 s gives
    /// 16000 samples and 32000 bytes.
    /// </summary>
    private static byte[] Ton(double sekunden, short amplitude)
    {
        var pcm = new byte[(int)(sekunden * 16000) * 2];
        for (var i = 0; i < pcm.Length / 2; i++)
        {
            var wert = (short)(amplitude * Math.Sin(i * 2 * Math.PI * 440 / 16000));
            pcm[2 * i] = (byte)wert;
            pcm[2 * i + 1] = (byte)(wert >> 8);
        }
        return pcm;
    }

    /// <summary>
    /// Creates a segmenter with default or given options and a list filled from SegmentCompleted.
    /// </summary>
    private static (RadioSegmenter Segmenter, List<RadioSegment> Segmente) Segmenter(RadioSegmenterOptions? optionen = null)
    {
        var segmenter = optionen is null ? new RadioSegmenter() : new RadioSegmenter(optionen);
        var segmente = new List<RadioSegment>();
        segmenter.SegmentCompleted += (_, s) => segmente.Add(s);
        return (segmenter, segmente);
    }

    /// <summary>
    /// Feeds each buffer in order with its full length.
    /// </summary>
    private static void Haenge(RadioSegmenter segmenter, params byte[][] teile)
    {
        foreach (var teil in teile)
            segmenter.Append(teil, teil.Length);
    }

    [Fact]
    public void Tone_burst_between_silence_becomes_one_transmission()
    {
        var (segmenter, segmente) = Segmenter();
        var pegel = new List<float>();
        segmenter.LevelChanged += (_, p) => pegel.Add(p);
        var vorher = DateTime.Now;

        // One second of silence, one second of tone, one second of silence.
        Haenge(segmenter, new byte[32000], Ton(1.0, 8000), new byte[32000]);

        var segment = Assert.Single(segmente);
        // Pre-roll 0.3 s + tone 1.0 s + hangover 0.7 s.
        Assert.InRange(segment.Duration.TotalSeconds, 1.95, 2.05);
        // Duration follows from the PCM at 32000 bytes per second: 16000 samples of two bytes
        // each.
        Assert.Equal(segment.Pcm.Length / 32000.0, segment.Duration.TotalSeconds, 6);
        Assert.InRange(segment.StartedAt, vorher.AddSeconds(-3), DateTime.Now);
        // A sine with peak 8000 / 32768 ≈ 0.244 has an RMS near 0.173, which lies inside the
        // expected range.
        Assert.InRange(pegel.Max(), 0.15f, 0.2f);
        Assert.Equal(0.004f, segmenter.OpenThreshold);
    }

    [Fact]
    public void Burst_shorter_than_the_minimum_is_dropped()
    {
        var (segmenter, segmente) = Segmenter();

        // A 0.1 s tone is dropped even though there is silence on both sides.
        Haenge(segmenter, new byte[32000], Ton(0.1, 8000), new byte[32000]);

        Assert.Empty(segmente);
    }

    [Fact]
    public void Steady_tone_is_cut_at_the_maximum_and_the_threshold_raised()
    {
        var (segmenter, segmente) = Segmenter(new RadioSegmenterOptions { MaximumLength = TimeSpan.FromSeconds(2) });
        var angehoben = new List<float>();
        segmenter.AutomatischNachgefuehrt += (_, s) => angehoben.Add(s);

        // Five seconds of tone against a two-second maximum: the first segment is cut at 2 s, the
        // threshold is raised once above the tone's level, and the rest of the tone opens no
        // further segment.
        Haenge(segmenter, Ton(5.0, 8000));

        Assert.InRange(Assert.Single(segmente).Duration.TotalSeconds, 1.99, 2.01);
        Assert.True(Assert.Single(angehoben) > 0.15f);
        Assert.True(segmenter.OpenThreshold > 0.3f);
    }

    [Fact]
    public void Flush_ends_an_open_transmission()
    {
        var (segmenter, segmente) = Segmenter();

        // The tone never ends in silence, so the transmission stays open and nothing is reported
        // yet.
        Haenge(segmenter, Ton(0.5, 8000));
        Assert.Empty(segmente);
        segmenter.Flush();

        // With no silence before or after the tone, the segment is just the 0.5 s of tone.
        Assert.InRange(Assert.Single(segmente).Duration.TotalSeconds, 0.49, 0.51);
        // A second Flush with nothing open adds no segment.
        segmenter.Flush();
        Assert.Single(segmente);
    }

    [Fact]
    public void Pilot_client_process_is_found_and_offered_first()
    {
        var ordner = Directory.CreateTempSubdirectory("solsaren-client").FullName;
        var client = Path.Combine(ordner, "xPilot");
        File.Copy("/bin/sleep", client);
        // A copy of /bin/sleep under a client's name, made executable, gives the locator a real
        // process to find by name.
        File.SetUnixFileMode(client, UnixFileMode.UserExecute | UnixFileMode.UserRead);
        using var prozess = Process.Start(client, "30");
        try
        {
            // Gives the new process time to show up in the process list.
            Thread.Sleep(200);
            var gefunden = Assert.Single(PilotClientLocator.FindPilotClients(), p => p.ProcessId == prozess.Id);
            Assert.True(gefunden.IsKnownPilotClient);
            var quellen = PilotClientLocator.ListSources();
            // Sources list known pilot clients first and the system-wide source last.
            Assert.All(quellen.SkipLast(1), q => Assert.True(q.IsKnownPilotClient));
            Assert.True(quellen[^1].IsSystemWide);
            // Rank scores names: xPilot 2, PilotUI 1, bash 0.
            Assert.Equal([2, 1, 0], new[] { "xPilot", "PilotUI", "bash" }.Select(PilotClientLocator.Rank));
            // A product name can mark a process as a pilot client even when its process name does
            // not.
            Assert.True(PilotClientLocator.LooksLikePilotClient("client", product: "IVAO Pilot"));
        }
        finally
        {
            prozess.Kill();
            Directory.Delete(ordner, true);
        }
    }

    [Fact]
    public void Capture_needs_windows_and_the_interop_has_the_windows_sizes()
    {
        // On this host no render devices are listed and there is no default device.
        Assert.Empty(AudioRenderDevices.Liste());
        Assert.Null(AudioRenderDevices.StandardId());
        Assert.Contains("Windows 10", Assert.Throws<PlatformNotSupportedException>(() => new ProcessLoopbackCapture(1234).Start()).Message);
        Assert.Contains("Windows", Assert.Throws<PlatformNotSupportedException>(() => new SystemAudioCapture(null).Start()).Message);

        // Interop structs must match the native layout: WAVEFORMATEX is 18 bytes.
        Assert.Equal(18, Marshal.SizeOf<WaveFormatEx>());
        Assert.Equal(12, Marshal.SizeOf<AudioClientActivationParams>());
        Assert.Equal(24, Marshal.SizeOf<PropVariantBlob>());
        // One channel of 16-bit PCM takes 2 bytes per frame.
        Assert.Equal(2, WaveFormatEx.CreatePcm(16000, 1).BlockAlign);
    }
}
