/*
 * Loads a sherpa-onnx offline transducer from a model directory and turns one block of 16 kHz
 * samples into a transcription result. The constructor finds the encoder, decoder and joiner
 * files, checks for tokens.txt and builds the recognizer once. Each TranscribeAsync call runs
 * synchronously under a lock with its own fresh stream. The prompt and cancellation token are not
 * used. Dispose takes the same lock, so it waits for any decode still running.
 */
using System.Diagnostics;
using SherpaOnnx;

namespace SolsaRen.Speech
{
    /// <summary>
    /// NVIDIA NeMo <b>Parakeet</b> auf der <b>sherpa-onnx</b>-Laufzeitumgebung (offline transducer,
    /// int8-ONNX).
    /// </summary>
    public sealed class ParakeetRecognizer : ISpeechRecognizer
    {
        /// <summary>
        /// Also sets the audio length: 24000 samples / 16000 = 1.5 s.
        /// </summary>
        private const int SampleRate = 16000;   // Parakeet erwartet 16 kHz-/16-Bit-Mono-PCM.

        private readonly OfflineRecognizer _recognizer;
        private readonly object _lock = new();

        /// <param name="modelDirectory">entpacktes sherpa-onnx-Modellverzeichnis (Modell + tokens.txt).</param>
        /// <param name="threads">Threadzahl; leer = automatisch nach Leistungsstufe.</param>
        /// <exception cref="DirectoryNotFoundException">Verzeichnis fehlt.</exception>
        public ParakeetRecognizer(string modelDirectory, int? threads = null)
        {
            // FindModelFile is what checks that the directory exists, so a missing folder fails
            // here with DirectoryNotFoundException before tokens.txt is looked at.
            var encoder = FindModelFile(modelDirectory, "encoder");
            var decoder = FindModelFile(modelDirectory, "decoder");
            var joiner = FindModelFile(modelDirectory, "joiner");
            var tokens = Path.Combine(modelDirectory, "tokens.txt");
            if (!File.Exists(tokens))
                throw new FileNotFoundException(
                    "tokens.txt fehlt — bitte das Modell neu herunterladen: " + modelDirectory, tokens);

            var config = new OfflineRecognizerConfig();
            config.FeatConfig.SampleRate = SampleRate;
            config.FeatConfig.FeatureDim = 80;
            config.ModelConfig.Tokens = tokens;
            config.ModelConfig.Transducer.Encoder = encoder;
            config.ModelConfig.Transducer.Decoder = decoder;
            config.ModelConfig.Transducer.Joiner = joiner;
            config.ModelConfig.ModelType = "nemo_transducer";
            // Without an explicit count, 8 logical cores give 8 / 2 = 4 threads, and 16 cores give
            // 8, which is clamped to 6.
            config.ModelConfig.NumThreads = threads ?? Leistungswahl.Threads(Leistungsstufe.Auto);
            config.DecodingMethod = "greedy_search";
            _recognizer = new OfflineRecognizer(config);

            // Only the last folder name goes into Name, so two engines loaded from the same folder
            // name get the same label.
            Name = "Parakeet " + new DirectoryInfo(modelDirectory).Name;
            ModelDirectory = modelDirectory;
        }

        public string Name { get; }
        public string ModelDirectory { get; }

        public Task<TranscriptionResult> TranscribeAsync(
            float[] samples, string prompt = "", CancellationToken cancellationToken = default)
        {
            // Empty input returns the shared Empty result without creating a stream.
            if (samples.Length == 0)
                return Task.FromResult(TranscriptionResult.Empty);

            var audioDuration = TimeSpan.FromSeconds(samples.Length / (double)SampleRate);
            var stopwatch = Stopwatch.StartNew();
            string text;
            // The lock serializes decodes on the one recognizer. The stream is created per call,
            // so no audio carries over from one section to the next.
            lock (_lock)
            {
                using var stream = _recognizer.CreateStream();
                stream.AcceptWaveform(SampleRate, samples);
                _recognizer.Decode(stream);
                text = stream.Result.Text.Trim();
            }
            stopwatch.Stop();

            // Parakeet liefert kein Start/Ende/Sicherheitswert pro Wort — ein Abschnitt deckt die ganze Stelle.
            var segments = text.Length == 0
                ? (IReadOnlyList<TranscribedSegment>)[]
                : [new TranscribedSegment(TimeSpan.Zero, audioDuration, text, 0f)];
            // The task is already complete when returned. RealTimeFactor is 1.5 s of audio /
            // elapsed time, so 0.5 s of work gives 3.
            return Task.FromResult(new TranscriptionResult(segments, audioDuration, stopwatch.Elapsed));
        }

        /// <summary>Datei per sherpa-onnx-Modell-Schema: int8 vor voll.</summary>
        private static string FindModelFile(string directory, string role)
        {
            if (!Directory.Exists(directory))
                throw new DirectoryNotFoundException("Modellverzeichnis fehlt: " + directory);
            // OrderBy is stable, so int8 files come first and ties keep enumeration order; with
            // encoder.onnx and encoder.int8.onnx, the int8 file is chosen.
            string? file = Directory.EnumerateFiles(directory, role + "*.onnx")
                .OrderBy(f => f.Contains(".int8.", StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                .FirstOrDefault();
            if (file is null)
                throw new FileNotFoundException(
                    $"Kein {role}*.onnx im Modellverzeichnis {directory} — bitte das Modell neu herunterladen.");
            return file;
        }

        public void Dispose()
        {
            lock (_lock) _recognizer.Dispose();
        }
    }
}
