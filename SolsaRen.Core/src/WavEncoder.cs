/*
 * Builds a 44-byte RIFF/WAVE header for 16-bit PCM and places it in front of the given sample
 * bytes. The float overload converts samples to little-endian 16-bit values, then calls the byte
 * overload with one channel.
 */
using System.Buffers.Binary;

namespace SolsaRen.Core;

/// <summary>Wraps PCM samples in a WAV container.</summary>
public static class WavEncoder
{
    private const int HeaderSize = 44;

    /// <summary>Encodes 16-bit PCM audio.</summary>
    public static byte[] Encode(ReadOnlySpan<byte> pcm16, int sampleRate = 16000, short channels = 1)
    {
        const short bits = 16;
        var block = (short)(channels * bits / 8);
        var wav = new byte[HeaderSize + pcm16.Length];
        var span = wav.AsSpan();
        "RIFF"u8.CopyTo(span);
        // The RIFF chunk size counts everything after the first 8 bytes: the remaining 36 header
        // bytes plus the data.
        BinaryPrimitives.WriteInt32LittleEndian(span[4..], 36 + pcm16.Length);
        "WAVE"u8.CopyTo(span[8..]);
        "fmt "u8.CopyTo(span[12..]);
        // The fmt chunk is 16 bytes long, and format tag 1 marks uncompressed PCM.
        BinaryPrimitives.WriteInt32LittleEndian(span[16..], 16);
        BinaryPrimitives.WriteInt16LittleEndian(span[20..], 1);
        BinaryPrimitives.WriteInt16LittleEndian(span[22..], channels);
        BinaryPrimitives.WriteInt32LittleEndian(span[24..], sampleRate);
        // Byte rate is sampleRate × block, so 32000 at the default 16000 Hz mono.
        BinaryPrimitives.WriteInt32LittleEndian(span[28..], sampleRate * block);
        BinaryPrimitives.WriteInt16LittleEndian(span[32..], block);
        BinaryPrimitives.WriteInt16LittleEndian(span[34..], bits);
        "data"u8.CopyTo(span[36..]);
        BinaryPrimitives.WriteInt32LittleEndian(span[40..], pcm16.Length);
        pcm16.CopyTo(span[HeaderSize..]);
        return wav;
    }

    /// <summary>Converts mono float sample buffer.</summary>
    public static byte[] Encode(float[] samples, int sampleRate = 16000)
    {
        var pcm = new byte[samples.Length * 2];
        for (var i = 0; i < samples.Length; i++)
        {
            // Samples outside −1..1 are clamped to the 16-bit range. The cast truncates, so 0.5
            // becomes 16383.
            var sample = (short)Math.Clamp(samples[i] * short.MaxValue, short.MinValue, short.MaxValue);
            BinaryPrimitives.WriteInt16LittleEndian(pcm.AsSpan(i * 2), sample);
        }
        return Encode(pcm, sampleRate);
    }
}
