namespace SolsaRen.Speech;

/// <summary>
/// The speech recognition inference backend.
/// </summary>
public enum SpeechBackend
{
    /// <summary>
    /// Automatically select the backend.
    /// </summary>
    Automatic,

    /// <summary>
    /// Vulkan GPU acceleration.
    /// </summary>
    Vulkan,

    /// <summary>
    /// NVIDIA CUDA GPU acceleration.
    /// </summary>
    Cuda,

    /// <summary>
    /// CPU-only inference.
    /// </summary>
    Cpu
}
