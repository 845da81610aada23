/*
 * Tests the model store and recogniser creation against a LocalServer serving single files and
 * tar.bz2 archives built in memory. Each test gets its own temporary model folder, which Dispose
 * removes. The tests check where downloads land, that a second request is skipped, that failed
 * downloads leave nothing behind, and how performance levels map to threads and models.
 */
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.Tar;
using SolsaRen.Speech;

namespace SolsaRen.Tests.Speech;

public sealed class SpeechModelTests : IDisposable
{
    private readonly string _ordner = Directory.CreateTempSubdirectory("solsaren-models").FullName;
    private readonly LocalServer _server = new();

    public void Dispose()
    {
        _server.Dispose();
        Directory.Delete(_ordner, true);
    }

    private SpeechModelInfo Modell(string datei, bool archiv, string name, SpeechEngine engine = SpeechEngine.Whisper) =>
        new("test", engine, name, archiv, new Uri(_server.Address, datei).ToString(), 1);

    private static byte[] TarBz2(params (string Name, string Text)[] dateien)
    {
        using var puffer = new MemoryStream();
        // IsStreamOwner false keeps the memory buffer open when the BZip2 stream is disposed.
        // ToArray runs only after both streams close, so all compressed data is flushed.
        using (var bzip = new BZip2OutputStream(puffer) { IsStreamOwner = false })
        using (var tar = new TarOutputStream(bzip, System.Text.Encoding.UTF8))
        {
            foreach (var (name, text) in dateien)
            {
                var bytes = System.Text.Encoding.UTF8.GetBytes(text);
                var eintrag = TarEntry.CreateTarEntry(name);
                // The entry size must be set before PutNextEntry, because the tar header carries
                // it.
                eintrag.Size = bytes.Length;
                tar.PutNextEntry(eintrag);
                tar.Write(bytes, 0, bytes.Length);
                tar.CloseEntry();
            }
        }
        return puffer.ToArray();
    }

    [Fact]
    public async Task Recogniser_is_created_after_the_model_archive_is_downloaded()
    {
        _server.Serve("/parakeet.tar.bz2", TarBz2(("parakeet-test/encoder.int8.onnx", "e"), ("parakeet-test/decoder.onnx", "d"),
            ("parakeet-test/joiner.onnx", "j"), ("parakeet-test/tokens.txt", "a 0")));
        var store = new SpeechModelStore(_ordner);
        var modell = Modell("parakeet.tar.bz2", true, "parakeet-test", SpeechEngine.Parakeet);
        var fortschritt = new List<ModelDownloadProgress>();

        // The factory downloads and unpacks the archive, then names the recogniser after engine
        // and folder. The last progress report reaches 1.0.
        using var erkennung = await SpeechRecognizerFactory.CreateAsync(modell, store, new SynchronProgress(fortschritt));

        Assert.Equal("Parakeet parakeet-test", erkennung.Name);
        Assert.True(store.IsAvailable(modell));
        Assert.Equal(1.0, fortschritt[^1].Fraction);
        Assert.Equal(TranscriptionResult.Empty, await erkennung.TranscribeAsync([]));
    }

    [Fact]
    public async Task Model_file_lands_in_the_store_once()
    {
        _server.Serve("/ggml-test.bin", new byte[200_000]);
        var store = new SpeechModelStore(_ordner);
        var modell = Modell("ggml-test.bin", false, "ggml-test.bin");

        var pfad = await store.EnsureAvailableAsync(modell);
        // The second call finds the file already in the store, so the server sees exactly one
        // request. An unknown total size leaves Fraction null.
        await store.EnsureAvailableAsync(modell);

        Assert.Equal(Path.Combine(_ordner, "ggml-test.bin"), pfad);
        Assert.Equal(200_000, new FileInfo(pfad).Length);
        Assert.Single(_server.Requests);
        Assert.Null(new ModelDownloadProgress(5, null).Fraction);
    }

    [Fact]
    public async Task Failed_or_wrong_download_leaves_no_model()
    {
        _server.Serve("/wrong.tar.bz2", TarBz2(("other/tokens.txt", "a 0")));
        var zufall = new Random(1);
        // Random letters barely compress, so the archive is large enough that half of it cuts the
        // entry mid-stream.
        var gross = TarBz2(("parakeet-cut/tokens.txt", new string(Enumerable.Range(0, 2_000_000).Select(_ => (char)('a' + zufall.Next(26))).ToArray())));
        _server.Serve("/cut.tar.bz2", gross[..(gross.Length / 2)]);
        var store = new SpeechModelStore(_ordner);
        var fehlt = Modell("missing.bin", false, "ggml-missing.bin");
        var falsch = Modell("wrong.tar.bz2", true, "parakeet-test");
        var abgebrochen = Modell("cut.tar.bz2", true, "parakeet-cut");

        // A 404, an archive without the expected top folder, and a truncated archive each fail
        // with their own exception. None leaves a model or a *.download file behind.
        await Assert.ThrowsAsync<HttpRequestException>(() => store.EnsureAvailableAsync(fehlt));
        await Assert.ThrowsAsync<InvalidOperationException>(() => store.EnsureAvailableAsync(falsch));
        await Assert.ThrowsAnyAsync<IOException>(() => store.EnsureAvailableAsync(abgebrochen));

        Assert.False(store.IsAvailable(fehlt));
        Assert.False(store.IsAvailable(falsch));
        Assert.False(store.IsAvailable(abgebrochen));
        Assert.Empty(Directory.GetFiles(_ordner, "*.download"));
    }

    [Fact]
    public async Task Local_whisper_needs_its_model_file_and_skips_empty_audio()
    {
        var fehlt = Path.Combine(_ordner, "ggml-none.bin");
        var modell = Path.Combine(_ordner, "ggml-tiny.bin");
        File.WriteAllBytes(modell, new byte[64]);
        // A 64-byte file is enough to construct the recogniser, whose Name comes from the file
        // name. Empty audio returns the shared Empty instance.
        using (var erkennung = new WhisperRecognizer(modell, 2))
        {
            Assert.Equal("whisper/tiny", erkennung.Name);
            Assert.Same(TranscriptionResult.Empty, await erkennung.TranscribeAsync([]));
            Assert.Same(TranscriptionResult.Empty, Assert.Single(await erkennung.TranscribeCandidatesAsync([])));
        }

        Assert.Equal(fehlt, Assert.Throws<FileNotFoundException>(() => new WhisperRecognizer(fehlt)).FileName);
        // 2 s of audio (32000 samples) gives a context of 256, and 30 s gives 1500.
        Assert.Equal(256, WhisperRecognizer.Kontextgroesse(32000));
        Assert.Equal(1500, WhisperRecognizer.Kontextgroesse(16000 * 30));
        // The first configured backend stays; the later Vulkan call leaves Wunsch at Cpu. This
        // static state is shared between tests.
        WhisperRuntimeSelector.Configure(SpeechBackend.Cpu);
        WhisperRuntimeSelector.Configure(SpeechBackend.Vulkan);
        Assert.Equal(SpeechBackend.Cpu, WhisperRuntimeSelector.Wunsch);
    }

    [Fact]
    public void Performance_level_chooses_threads_and_model()
    {
        Assert.InRange(Leistungswahl.Threads(Leistungsstufe.Light), 2, 3);
        Assert.InRange(Leistungswahl.Threads(Leistungsstufe.Quality), 2, 6);
        // Light maps to SmallEn and Quality to LargeV3Turbo, while Auto picks between the two by
        // the boolean argument.
        Assert.Equal(SpeechModelCatalog.SmallEn, Leistungswahl.Modell(Leistungsstufe.Light, true));
        Assert.Equal(SpeechModelCatalog.LargeV3Turbo, Leistungswahl.Modell(Leistungsstufe.Quality, false));
        Assert.Equal(SpeechModelCatalog.SmallEn, Leistungswahl.Modell(Leistungsstufe.Auto, false));
        Assert.Equal(SpeechModelCatalog.LargeV3Turbo, Leistungswahl.Modell(Leistungsstufe.Auto, true));
    }

    /// <summary>
    /// Records each report on the calling thread. Progress&lt;T&gt; would post reports
    /// asynchronously, so the last one might be missing when the assertions run.
    /// </summary>
    private sealed class SynchronProgress(List<ModelDownloadProgress> liste) : IProgress<ModelDownloadProgress>
    {
        public void Report(ModelDownloadProgress value) => liste.Add(value);
    }
}
