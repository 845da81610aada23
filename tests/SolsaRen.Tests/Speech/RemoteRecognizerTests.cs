/*
 * Sends 16000 zero samples, one second of audio, to a WhisperServerStandIn that answers with the
 * text file's content. The test checks text, measured length, and reachability before and after
 * the server stops.
 */
using SolsaRen.Speech;
using SolsaRen.Stubs;

namespace SolsaRen.Tests.Speech;

public class RemoteRecognizerTests
{
    [Fact]
    public async Task Remote_recogniser_transcribes_on_the_server_and_sees_it_stop()
    {
        var text = Path.GetTempFileName();
        File.WriteAllText(text, "Lufthansa 123 squawk 4721\n");
        var server = new WhisperServerStandIn(LocalServer.FreePort(), text);
        using var erkennung = new RemoteWhisperRecognizer(server.Address);
        try
        {
            Assert.True(await erkennung.IsReachableAsync(CancellationToken.None));
            var ergebnis = await erkennung.TranscribeAsync(new float[16000], "DLH123");
            Assert.Equal("Lufthansa 123 squawk 4721", ergebnis.Text);
            Assert.Equal(1.0, server.LastAudioSeconds);
            Assert.Equal(TimeSpan.FromSeconds(1), ergebnis.AudioDuration);
        }
        finally
        {
            server.Dispose();
            File.Delete(text);
        }
        // The server is disposed by now, so the same recogniser must report it unreachable.
        Assert.False(await erkennung.IsReachableAsync(CancellationToken.None));
    }
}
