/*
 * Turns little-endian 16-bit PCM bytes into float samples scaled by 1/32768 and measures peak and
 * RMS level on the same scale. Each method steps through the span two bytes at a time, so an odd
 * trailing byte is ignored.
 */
using System.Buffers.Binary;

namespace SolsaRen.Core;

/// <summary>PCM16-Frames → float32 [-1,1] für Whisper.</summary>
public static class PcmConverter
{
    /// <summary>
    /// Dividing by 32768 maps -32768 to exactly -1 and 32767 to just under 1.
    /// </summary>
    private const float InvInt16 = 1f / 32768f;

    public static float[] Pcm16ToFloat(ReadOnlySpan<byte> pcm)
    {
        int samples = pcm.Length / 2;
        var result = new float[samples];
        for (int i = 0; i < samples; i++)
            result[i] = BinaryPrimitives.ReadInt16LittleEndian(pcm[(i * 2)..]) * InvInt16;
        return result;
    }

    /// <summary>Spitzenpegel 0..1 — für die ehrliche Mikro-Peilung vor der Aufnahme.</summary>
    public static float PeakLevel(ReadOnlySpan<byte> pcm)
    {
        int peak = 0;
        for (int i = 0; i + 1 < pcm.Length; i += 2)
        {
            int value = BinaryPrimitives.ReadInt16LittleEndian(pcm[i..]);
            // The value is an int, so Math.Abs(-32768) gives 32768 without overflow and the peak
            // reaches 1.0.
            if (Math.Abs(value) > peak) peak = Math.Abs(value);
        }
        return peak * InvInt16;
    }

    /// <summary>Effektivpegel 0..1 — ehrlichere Mikro-Peilung als der nackte Spitzenwert.</summary>
    public static float RmsLevel(ReadOnlySpan<byte> pcm)
    {
        int samples = pcm.Length / 2;
        // Returning early avoids dividing by zero when the input is empty or a single byte.
        if (samples == 0) return 0f;
        double sum = 0;
        for (int i = 0; i < samples; i++)
        {
            double value = BinaryPrimitives.ReadInt16LittleEndian(pcm[(i * 2)..]) * InvInt16;
            sum += value * value;
        }
        return (float)Math.Sqrt(sum / samples);
    }
}
