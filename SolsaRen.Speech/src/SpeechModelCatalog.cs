namespace SolsaRen.Speech;

/// <summary>Die Modelle, die das Programm anbietet, mit ihren öffentlichen Download-Adressen.</summary>
public static class SpeechModelCatalog
{
    public static SpeechModelInfo SmallEn { get; } = new(
        "small.en", SpeechEngine.Whisper, "ggml-small.en.bin", false,
        "https://huggingface.co/ggerganov/whisper.cpp/resolve/main/ggml-small.en.bin", 466);

    public static SpeechModelInfo LargeV3Turbo { get; } = new(
        "large-v3-turbo", SpeechEngine.Whisper, "ggml-large-v3-turbo.bin", false,
        "https://huggingface.co/ggerganov/whisper.cpp/resolve/main/ggml-large-v3-turbo.bin", 1624);

    /// <summary>Das Modell, das ohne eigene Wahl geladen wird: das kleine, schnell geladene.</summary>
    public static SpeechModelInfo Default => SmallEn;
}
