// Stand-in for the sherpa-onnx engine, whose C# package is not served: only the members that
// ParakeetRecognizer calls. It holds the configuration and the audio it is given, but runs no
// model, so every decode comes back with empty text. No catalog entry uses Parakeet.
namespace SherpaOnnx;

public sealed class FeatureConfig
{
    public int SampleRate { get; set; }
    public int FeatureDim { get; set; }
}

public sealed class OfflineTransducerModelConfig
{
    public string Encoder { get; set; } = string.Empty;
    public string Decoder { get; set; } = string.Empty;
    public string Joiner { get; set; } = string.Empty;
}

public sealed class OfflineModelConfig
{
    public OfflineTransducerModelConfig Transducer { get; set; } = new();
    public string Tokens { get; set; } = string.Empty;
    public string ModelType { get; set; } = string.Empty;
    public int NumThreads { get; set; }
}

public sealed class OfflineRecognizerConfig
{
    public FeatureConfig FeatConfig { get; set; } = new();
    public OfflineModelConfig ModelConfig { get; set; } = new();
    public string DecodingMethod { get; set; } = string.Empty;
}

public sealed class OfflineRecognizerResult
{
    public string Text { get; internal set; } = string.Empty;
}

public sealed class OfflineStream : IDisposable
{
    internal List<float> Samples { get; } = [];

    public OfflineRecognizerResult Result { get; } = new();

    public void AcceptWaveform(int sampleRate, float[] samples) => Samples.AddRange(samples);

    public void Dispose() => Samples.Clear();
}

public sealed class OfflineRecognizer(OfflineRecognizerConfig config) : IDisposable
{
    public OfflineRecognizerConfig Config { get; } = config;

    public OfflineStream CreateStream() => new();

    /// <summary>Without the engine nothing is recognised: the result text stays empty.</summary>
    public void Decode(OfflineStream stream) => stream.Result.Text = string.Empty;

    public void Dispose()
    {
    }
}
