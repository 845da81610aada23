/*
 * Declares what is needed to capture the output of one process tree through Core Audio. The
 * activation parameters go into a blob that ActivateAudioInterfaceAsync receives along with a
 * completion handler. The handler reads an IAudioClient from the operation, and that client is
 * initialized with a PCM format. Its capture service then hands out packets, and each packet must
 * be released after reading. Struct sizes must match the native ones given in their summaries, and
 * reordering interface members would call the wrong native function.
 */
using System.Runtime.InteropServices;

namespace SolsaRen.Audio.Interop;

// Windows Core Audio declarations for process loopback capture (audioclient.h,
// audioclientactivationparams.h, mmdeviceapi.h), with built-in COM interop. Methods stand in
// vtable order.

internal enum AudioClientShareMode
{
    Shared = 0,
    Exclusive = 1,
}

[Flags]
internal enum AudioClientStreamFlags : uint
{
    None = 0,
    CrossProcess = 0x00010000,
    Loopback = 0x00020000,
    EventCallback = 0x00040000,
    NoPersist = 0x00080000,
    RateAdjust = 0x00100000,
    SrcDefaultQuality = 0x08000000,
    /// <summary>
    /// AutoConvertPcm and SrcDefaultQuality let Initialize accept a format other than the mix
    /// format, such as 16 kHz mono, with the audio engine doing the conversion.
    /// </summary>
    AutoConvertPcm = 0x80000000,
}

[Flags]
internal enum AudioClientBufferFlags : uint
{
    None = 0,
    DataDiscontinuity = 0x1,
    /// <summary>
    /// Silent means the packet should be treated as silence whatever its bytes contain.
    /// </summary>
    Silent = 0x2,
    TimestampError = 0x4,
}

internal enum AudioClientActivationType
{
    Default = 0,
    /// <summary>
    /// ProcessLoopback selects the ProcessLoopbackParams member of the activation union.
    /// </summary>
    ProcessLoopback = 1,
}

internal enum ProcessLoopbackMode
{
    /// <summary>
    /// Include captures the target process and its children; Exclude captures all other audio
    /// instead.
    /// </summary>
    IncludeTargetProcessTree = 0,
    ExcludeTargetProcessTree = 1,
}

/// <summary>AUDIOCLIENT_PROCESS_LOOPBACK_PARAMS (8 bytes).</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct AudioClientProcessLoopbackParams
{
    public uint TargetProcessId;
    public ProcessLoopbackMode ProcessLoopbackMode;
}

/// <summary>AUDIOCLIENT_ACTIVATION_PARAMS (12 bytes): the type and the loopback member of its union.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct AudioClientActivationParams
{
    public AudioClientActivationType ActivationType;
    /// <summary>
    /// The loopback member follows the type directly: 4 + 8 = 12 bytes.
    /// </summary>
    public AudioClientProcessLoopbackParams ProcessLoopbackParams;
}

/// <summary>WAVEFORMATEX (18 bytes).</summary>
[StructLayout(LayoutKind.Sequential, Pack = 2)]
internal struct WaveFormatEx
{
    /// <summary>
    /// Pack = 2 keeps the native 18-byte size, which default packing would pad to 20.
    /// </summary>
    public ushort FormatTag;
    public ushort Channels;
    public uint SamplesPerSec;
    public uint AvgBytesPerSec;
    public ushort BlockAlign;
    /// <summary>
    /// For 16 kHz mono, CreatePcm gives BlockAlign 2 and AvgBytesPerSec 16000 × 1 × 2 = 32000.
    /// </summary>
    public ushort BitsPerSample;
    /// <summary>
    /// Size counts the extra bytes after the struct and is zero for plain PCM.
    /// </summary>
    public ushort Size;

    /// <summary>16-bit integer PCM.</summary>
    public static WaveFormatEx CreatePcm(int sampleRate, int channels) => new()
    {
        FormatTag = 1,
        Channels = (ushort)channels,
        SamplesPerSec = (uint)sampleRate,
        AvgBytesPerSec = (uint)(sampleRate * channels * 2),
        BlockAlign = (ushort)(channels * 2),
        BitsPerSample = 16,
        Size = 0,
    };
}

/// <summary>PROPVARIANT holding a VT_BLOB (24 bytes on 64-bit).</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct PropVariantBlob
{
    public ushort VarType;
    public ushort Reserved1;
    public ushort Reserved2;
    public ushort Reserved3;
    public uint BlobSize;
    /// <summary>
    /// On 64-bit, 4 padding bytes align BlobData, so 8 + 4 + 4 + 8 = 24.
    /// </summary>
    public IntPtr BlobData;
}

[ComImport, Guid("1CB9AD4C-DBFA-4c32-B178-C2F568A703B2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IAudioClient
{
    /// <summary>
    /// With PreserveSig, failures come back as HRESULTs to check and are not thrown; durations are
    /// in 100-ns units.
    /// </summary>
    [PreserveSig]
    int Initialize(AudioClientShareMode shareMode, AudioClientStreamFlags streamFlags, long hnsBufferDuration,
        long hnsPeriodicity, IntPtr pFormat, IntPtr audioSessionGuid);

    [PreserveSig]
    int GetBufferSize(out uint bufferFrames);

    [PreserveSig]
    int GetStreamLatency(out long latency);

    [PreserveSig]
    int GetCurrentPadding(out uint paddingFrames);

    [PreserveSig]
    int IsFormatSupported(AudioClientShareMode shareMode, IntPtr pFormat, out IntPtr closestMatch);

    [PreserveSig]
    int GetMixFormat(out IntPtr deviceFormat);

    [PreserveSig]
    int GetDevicePeriod(out long defaultPeriod, out long minimumPeriod);

    [PreserveSig]
    int Start();

    [PreserveSig]
    int Stop();

    [PreserveSig]
    int Reset();

    [PreserveSig]
    int SetEventHandle(IntPtr eventHandle);

    /// <summary>
    /// Called with the IAudioCaptureClient IID to reach the capture client.
    /// </summary>
    [PreserveSig]
    int GetService(in Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object service);
}

[ComImport, Guid("C8ADBD64-E71E-48a0-A4DE-185C395CD317"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IAudioCaptureClient
{
    /// <summary>
    /// Each successful GetBuffer must be matched by ReleaseBuffer before the next GetBuffer.
    /// </summary>
    [PreserveSig]
    int GetBuffer(out IntPtr data, out uint framesToRead, out AudioClientBufferFlags flags, out ulong devicePosition,
        out ulong qpcPosition);

    [PreserveSig]
    int ReleaseBuffer(uint framesRead);

    /// <summary>
    /// Zero means no packet is waiting yet.
    /// </summary>
    [PreserveSig]
    int GetNextPacketSize(out uint framesInNextPacket);
}

[ComImport, Guid("72A22D78-CDE4-431D-B8CC-843A71199B6D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IActivateAudioInterfaceAsyncOperation
{
    /// <summary>
    /// activateResult carries the activation's own HRESULT; the return value only reports whether
    /// it could be read.
    /// </summary>
    [PreserveSig]
    int GetActivateResult(out int activateResult, [MarshalAs(UnmanagedType.IUnknown)] out object activatedInterface);
}

[ComImport, Guid("41D949AB-9862-444A-80F6-C261334DA5EB"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IActivateAudioInterfaceCompletionHandler
{
    /// <summary>
    /// Runs when activation finishes, possibly on another thread, which is what IAgileObject is
    /// for.
    /// </summary>
    void ActivateCompleted(IActivateAudioInterfaceAsyncOperation activateOperation);
}

/// <summary>Marks an object as callable from any apartment without marshalling.</summary>
[ComImport, Guid("94EA2B94-E9CC-49E0-C0FF-EE64CA8F5B90"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IAgileObject
{
}

internal static class CoreAudioInterop
{
    public static readonly Guid IID_IAudioClient = new("1CB9AD4C-DBFA-4c32-B178-C2F568A703B2");

    /// <summary>
    /// PreserveSig = false turns a failed HRESULT into an exception; the result itself arrives
    /// later through the handler.
    /// </summary>
    [DllImport("Mmdevapi.dll", ExactSpelling = true, PreserveSig = false)]
    public static extern void ActivateAudioInterfaceAsync(
        [MarshalAs(UnmanagedType.LPWStr)] string deviceInterfacePath,
        [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
        IntPtr activationParams,
        IActivateAudioInterfaceCompletionHandler completionHandler,
        out IActivateAudioInterfaceAsyncOperation activationOperation);
}
