/*
 * Records the audio of one process tree, or of everything except that tree, as PCM in the fixed 16
 * kHz, mono, 16-bit format. Start checks for a 64-bit process and Windows build 19041, then runs
 * the capture loop on its own background thread. The loop activates an audio client through the
 * process loopback device and starts an event-driven shared loopback stream. It then drains
 * packets until cancelled, raising DataAvailable for each packet on that thread. Stop cancels the
 * token and waits up to two seconds for the thread. Errors end the thread and are reported through
 * Faulted instead of crashing the process.
 */
using System.Runtime.InteropServices;
using SolsaRen.Audio.Interop;

namespace SolsaRen.Audio;

/// <summary>
/// Zieht den Ton eines Prozessbaums aus dem Rechner
/// (<c>AUDIOCLIENT_ACTIVATION_TYPE_PROCESS_LOOPBACK</c>).
/// </summary>
/// <remarks>
/// Aktiviert wird über das virtuelle Gerät <c>VAD\Process_Loopback</c>.
/// </remarks>
public sealed class ProcessLoopbackCapture : IAudioCapture, IDisposable
{
    /// <summary>Sample-Rate der Aufnahme (16 kHz).</summary>
    public const int SampleRate = 16000;

    /// <summary>Einkanal.</summary>
    public const int Channels = 1;

    /// <summary>16 Bit, ganzzahlig.</summary>
    public const int BitsPerSample = 16;

    /// <summary>
    /// Raised on the capture thread with a fresh array per packet whose Count equals its length;
    /// with a frame size of 2 bytes, a 160-frame packet (10 ms at 16 kHz) arrives as 320 bytes.
    /// </summary>
    public event EventHandler<AudioDataEventArgs>? DataAvailable;

    /// <summary>
    /// Raised on the capture thread with the exception that ended the loop; afterwards the thread
    /// has exited and IsCapturing turns false by itself.
    /// </summary>
    public event EventHandler<Exception>? Faulted;
    /// <summary>
    /// A success code, so Marshal.ThrowExceptionForHR would not throw on it; the read loop
    /// therefore tests for it explicitly to stop draining.
    /// </summary>
    private const int AUDCLNT_S_BUFFER_EMPTY = unchecked((int)0x08890001);

    private readonly int _processId;
    private readonly bool _includeProcessTree;
    /// <summary>
    /// Set by Start and cleared by Stop; its liveness is what IsCapturing reports.
    /// </summary>
    private Thread? _captureThread;
    private CancellationTokenSource? _cancellation;

    /// <param name="processId">Prozess, dessen Ton aufgenommen wird.</param>
    /// <param name="includeProcessTree">
    /// <c>true</c>: Ton des Prozesses samt Kindprozessen;
    /// <c>false</c>: aller Ton außer dem dieses Prozessbaums.
    /// </param>
    public ProcessLoopbackCapture(int processId, bool includeProcessTree = true)
    {
        _processId = processId;
        _includeProcessTree = includeProcessTree;
    }

    public bool IsCapturing => _captureThread?.IsAlive == true;

    public void Start()
    {
        // A second Start while the thread is alive does nothing, so no second stream is opened.
        if (IsCapturing)
            return;

        if (IntPtr.Size != 8)
            throw new PlatformNotSupportedException("Die Aufnahme benötigt einen 64-Bit-Prozess.");

        if (!OperatingSystem.IsWindowsVersionAtLeast(10, 0, 19041))
            throw new PlatformNotSupportedException(
                "Prozessgenaue Aufnahme benötigt Windows 10 Version 2004 (Build 19041) oder neuer.");

        _cancellation = new CancellationTokenSource();
        // The token is copied into the thread's closure, so the loop keeps a valid token even
        // after Stop sets the field to null.
        var token = _cancellation.Token;
        _captureThread = new Thread(() => RunCaptureLoop(token))
        {
            IsBackground = true,
            Name = "SolsaRen audio capture",
            Priority = ThreadPriority.AboveNormal
        };
        // The apartment must be set before Thread.Start; the COM calls in the loop then run in the
        // multithreaded apartment.
        _captureThread.SetApartmentState(ApartmentState.MTA);
        _captureThread.Start();
    }

    public void Stop()
    {
        // Cancelling first lets the read loop notice within its 200 ms wait, well inside the
        // two-second join.
        _cancellation?.Cancel();
        _captureThread?.Join(TimeSpan.FromSeconds(2));
        _captureThread = null;
        _cancellation?.Dispose();
        _cancellation = null;
    }

    /// <summary>
    /// Ein Fehler im Lesezyklus würde als unbehandelte Ausnahme im eigenen Thread
    /// den ganzen Prozess beenden; er wird stattdessen über <see cref="Faulted"/> gemeldet.
    /// </summary>
    private void RunCaptureLoop(CancellationToken token)
    {
        try
        {
            CaptureLoop(token);
        }
        catch (OperationCanceledException)
        {
            // Normales Ende beim Stop.
        }
        catch (Exception ex)
        {
            Faulted?.Invoke(this, ex);
        }
    }

    private void CaptureLoop(CancellationToken token)
    {
        // Blocks for up to 10 seconds until activation completes, then returns the client or
        // throws.
        IAudioClient client = ActivateProcessLoopbackClient();

        WaveFormatEx format = WaveFormatEx.CreatePcm(SampleRate, Channels);

        // Initialize takes the format by pointer, so it is copied to unmanaged memory, which is
        // freed in the outer finally.
        IntPtr formatPointer = Marshal.AllocHGlobal(Marshal.SizeOf<WaveFormatEx>());
        using var bufferReady = new AutoResetEvent(false);
        try
        {
            Marshal.StructureToPtr(format, formatPointer, false);

            // The buffer duration is given in 100-ns units: 200_000 × 100 ns = 20 ms.
            // EventCallback makes the engine signal bufferReady whenever data is ready.
            int hresult = client.Initialize(
                AudioClientShareMode.Shared,
                AudioClientStreamFlags.Loopback | AudioClientStreamFlags.EventCallback,
                hnsBufferDuration: 200_000,
                hnsPeriodicity: 0,
                pFormat: formatPointer,
                audioSessionGuid: IntPtr.Zero);
            Marshal.ThrowExceptionForHR(hresult);

            // The event handle is attached after Initialize and before Start, as WASAPI requires
            // for event-driven streams.
            Marshal.ThrowExceptionForHR(client.SetEventHandle(bufferReady.SafeWaitHandle.DangerousGetHandle()));

            hresult = client.GetService(typeof(IAudioCaptureClient).GUID, out object serviceObject);
            Marshal.ThrowExceptionForHR(hresult);
            var captureClient = (IAudioCaptureClient)serviceObject;
            int frameSize = format.BlockAlign;

            // From here on, the inner finally stops the stream and releases the capture service
            // even if reading throws.
            Marshal.ThrowExceptionForHR(client.Start());
            try
            {
                ReadPackets(captureClient, bufferReady, frameSize, token);
            }
            finally
            {
                client.Stop();
                Marshal.ReleaseComObject(serviceObject);
            }
        }
        finally
        {
            Marshal.FreeHGlobal(formatPointer);
            Marshal.ReleaseComObject(client);
        }
    }

    private void ReadPackets(IAudioCaptureClient captureClient, AutoResetEvent bufferReady, int frameSize,
        CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            // Erst warten (Ereignis / Timeout), dann alle anstehenden Pakete
            // am Stück holen -- sonst stauen sie sich im WASAPI-Puffer.
            bufferReady.WaitOne(TimeSpan.FromMilliseconds(200));

            // Drains every pending packet after a single wake-up; it ends on buffer-empty or a
            // zero packet size and returns to waiting.
            while (true)
            {
                int hresult = captureClient.GetNextPacketSize(out uint packetFrames);
                // Zero frames on success also end the inner loop, so no empty GetBuffer call is
                // made; a failure code is thrown below whatever the frame count.
                if (hresult == AUDCLNT_S_BUFFER_EMPTY || (hresult >= 0 && packetFrames == 0))
                    break;
                Marshal.ThrowExceptionForHR(hresult);

                hresult = captureClient.GetBuffer(
                    out IntPtr dataPointer,
                    out uint framesAvailable,
                    out AudioClientBufferFlags flags,
                    out _,
                    out _);
                if (hresult == AUDCLNT_S_BUFFER_EMPTY)
                    break;
                Marshal.ThrowExceptionForHR(hresult);

                try
                {
                    // Continuing still runs the finally, so even an empty buffer is released
                    // before the next GetNextPacketSize.
                    if (framesAvailable == 0)
                        continue;

                    // Bytes = frames × block size; with a frame size of 2, 320 frames give 640
                    // bytes.
                    int byteCount = (int)framesAvailable * frameSize;

                    // AUDCLNT_BUFFERFLAGS_SILENT: Paket gilt als Stille, der Puffer bleibt genullt.
                    var pcm = new byte[byteCount];
                    // Silent packets still produce a zeroed buffer of full length, so listeners
                    // see the stream continue without gaps in time.
                    if (dataPointer != IntPtr.Zero && !flags.HasFlag(AudioClientBufferFlags.Silent))
                        Marshal.Copy(dataPointer, pcm, 0, byteCount);

                    DataAvailable?.Invoke(this, new AudioDataEventArgs(pcm, byteCount));
                }
                finally
                {
                    // Every successful GetBuffer is paired with a ReleaseBuffer for the same frame
                    // count; otherwise the next GetBuffer would fail.
                    captureClient.ReleaseBuffer(framesAvailable);
                }
            }
        }
    }

    private IAudioClient ActivateProcessLoopbackClient()
    {
        // Include or exclude mode decides whether the target tree is the only source or the only
        // one left out of the system mix.
        var activationParams = new AudioClientActivationParams
        {
            ActivationType = AudioClientActivationType.ProcessLoopback,
            ProcessLoopbackParams = new AudioClientProcessLoopbackParams
            {
                TargetProcessId = (uint)_processId,
                ProcessLoopbackMode = _includeProcessTree
                    ? ProcessLoopbackMode.IncludeTargetProcessTree
                    : ProcessLoopbackMode.ExcludeTargetProcessTree
            }
        };

        // AUDIOCLIENT_ACTIVATION_PARAMS wird als VT_BLOB im PROPVARIANT übergeben.
        IntPtr paramsPointer = Marshal.AllocHGlobal(Marshal.SizeOf<AudioClientActivationParams>());
        IntPtr propertyPointer = Marshal.AllocHGlobal(Marshal.SizeOf<PropVariantBlob>());
        try
        {
            Marshal.StructureToPtr(activationParams, paramsPointer, false);
            // The PROPVARIANT only points at the params block, so both unmanaged blocks must stay
            // alive until the activation result has been read.
            var blob = new PropVariantBlob
            {
                VarType = 65, // VT_BLOB
                BlobSize = (uint)Marshal.SizeOf<AudioClientActivationParams>(),
                BlobData = paramsPointer
            };
            Marshal.StructureToPtr(blob, propertyPointer, false);

            var handler = new ActivationHandler();
            CoreAudioInterop.ActivateAudioInterfaceAsync(
                "VAD\\Process_Loopback",
                CoreAudioInterop.IID_IAudioClient,
                propertyPointer,
                handler,
                out IActivateAudioInterfaceAsyncOperation operation);

            // Activation completes through the handler callback, so this waits on its event,
            // bounded at 10 seconds.
            if (!handler.Completed.Wait(TimeSpan.FromSeconds(10)))
                throw new TimeoutException("Die Audioschnittstelle hat nicht rechtzeitig geantwortet.");

            // Activation failures appear only here, as an HRESULT, and are turned into exceptions
            // before the cast.
            operation.GetActivateResult(out int hresult, out object activatedInterface);
            Marshal.ThrowExceptionForHR(hresult);
            return (IAudioClient)activatedInterface;
        }
        finally
        {
            Marshal.FreeHGlobal(propertyPointer);
            Marshal.FreeHGlobal(paramsPointer);
        }
    }

    /// <summary>
    /// Dispose only stops the capture; a stopped instance can be started again.
    /// </summary>
    public void Dispose() => Stop();

    /// <summary>
    /// IAgileObject marks the handler as callable from any thread, since the completion callback
    /// need not arrive on the capture thread.
    /// </summary>
    private sealed class ActivationHandler : IActivateAudioInterfaceCompletionHandler, IAgileObject
    {
        public ManualResetEventSlim Completed { get; } = new(false);

        public void ActivateCompleted(IActivateAudioInterfaceAsyncOperation activateOperation)
        {
            Completed.Set();
        }
    }
}

/// <summary>Ein Block PCM-Audio aus dem Ausgabestrom.</summary>
public sealed class AudioDataEventArgs(byte[] buffer, int count) : EventArgs
{
    /// <summary>
    /// PCM-Puffer (16 kHz / mono / 16 Bit). Kann größer sein als
    /// <see cref="Count"/> – defensiv immer mit Count arbeiten.
    /// </summary>
    public byte[] Buffer { get; } = buffer;

    /// <summary>Anzahl gültiger Bytes im Puffer.</summary>
    public int Count { get; } = count;
}
