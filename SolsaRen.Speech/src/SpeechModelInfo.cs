namespace SolsaRen.Speech;

/// <summary>
/// Ein herunterladbares Sprachmodell: eine ggml-Datei (<see cref="LocalName"/> beginnt mit "ggml-") oder ein
/// .tar.bz2-Archiv, dessen oberster Ordner <see cref="LocalName"/> heißt.
/// </summary>
public sealed record SpeechModelInfo(
    string Id,
    SpeechEngine Engine,
    string LocalName,
    bool IsArchive,
    string DownloadUrl,
    int ApproximateSizeMb);
