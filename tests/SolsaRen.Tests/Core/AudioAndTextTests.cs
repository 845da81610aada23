/*
 * Tests PCM conversion and WAV wrapping, level normalisation of float samples, and the language
 * switch for interface texts.
 */
using SolsaRen.Core;

namespace SolsaRen.Tests.Core;

public class AudioAndTextTests
{
    [Fact]
    public void Pcm_is_converted_measured_and_wrapped_as_wav()
    {
        // Little-endian samples -32768, 32767 and 0, plus one trailing byte that is ignored.
        byte[] pcm = [0x00, 0x80, 0xFF, 0x7F, 0x00, 0x00, 0x01];

        Assert.Equal([-1f, 32767 / 32768f, 0f], PcmConverter.Pcm16ToFloat(pcm));
        Assert.Equal(1f, PcmConverter.PeakLevel(pcm));
        var wav = WavEncoder.Encode(pcm.AsSpan(0, 6));
        Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));
        Assert.Equal(44 + 6, wav.Length);
        // Byte rate at offset 28: 16000 Hz × 2 bytes = 32000.
        Assert.Equal(32000, BitConverter.ToInt32(wav, 28));
        // Two floats become two 16-bit samples, so 4 data bytes follow the header.
        Assert.Equal(44 + 4, WavEncoder.Encode([0.5f, -2f]).Length);
    }

    [Fact]
    public void Audio_preparation_normalises_the_level()
    {
        var proben = new float[16000];
        for (int i = 4000; i < 12000; i++)
            proben[i] = 0.1f * MathF.Sin(i * 2 * MathF.PI * 500 / 16000);

        var aufbereitet = AudioAufbereitung.Aufbereiten(proben);

        // A 0.1 amplitude tone in the middle half is raised to a peak between 0.6 and 0.81.
        Assert.InRange(aufbereitet.Max(Math.Abs), 0.6f, 0.81f);
        var kurz = new float[100];
        // Short input comes back as the same array.
        Assert.Same(kurz, AudioAufbereitung.Aufbereiten(kurz));
    }

    [Fact]
    public void Texts_follow_the_chosen_language()
    {
        var eintrag = Texts.All.First(e => e.English != e.German);
        try
        {
            Assert.Equal(eintrag.English, Texts.Current[eintrag.Key]);
            // Current is shared state and is reset in finally.
            Texts.Current.IsGerman = true;
            Assert.Equal(eintrag.German, Texts.Current[eintrag.Key]);
            // An unknown key is returned as it is.
            Assert.Equal("no such key", Texts.Current["no such key"]);
        }
        finally
        {
            Texts.Current.IsGerman = false;
        }
    }
}
