// Stand-in for a speech engine behind the HTTP interface of the whisper.cpp server. It recognises
// nothing: it reads the uploaded WAV, checks that it is 16-bit PCM audio, and answers with the text
// of the transcript file named on its command line (or given by a test). GET / answers that it is
// up. It listens on 127.0.0.1 only.
using System.Net;
using System.Text;
using System.Text.Json;

namespace SolsaRen.Stubs;

public sealed class WhisperServerStandIn : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly string _transcriptFile;

    public WhisperServerStandIn(int port, string transcriptFile)
    {
        _transcriptFile = transcriptFile;
        Address = new Uri($"http://127.0.0.1:{port}/");
        _listener.Prefixes.Add(Address.ToString());
        _listener.Start();
        _ = Task.Run(LoopAsync);
    }

    public Uri Address { get; }

    /// <summary>How many seconds of audio the last accepted upload held.</summary>
    public double LastAudioSeconds { get; private set; }

    private async Task LoopAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException or InvalidOperationException)
            {
                return;
            }
            using var response = context.Response;
            var (status, body) = context.Request switch
            {
                { HttpMethod: "GET", Url.AbsolutePath: "/" } => (200, "whisper server stand-in"),
                { HttpMethod: "POST", Url.AbsolutePath: "/inference" } => Inference(await ReadAsync(context.Request.InputStream)),
                _ => (404, JsonSerializer.Serialize(new { error = "not found" })),
            };
            response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(body);
            await response.OutputStream.WriteAsync(bytes);
        }
    }

    private (int, string) Inference(byte[] upload)
    {
        var riff = upload.AsSpan().IndexOf("RIFF"u8);
        if (riff < 0 || upload.Length < riff + 44 || !upload.AsSpan(riff + 8, 8).SequenceEqual("WAVEfmt "u8))
            return (400, JsonSerializer.Serialize(new { error = "no WAV file in the upload" }));
        var format = BitConverter.ToInt16(upload, riff + 20);
        var channels = BitConverter.ToInt16(upload, riff + 22);
        var rate = BitConverter.ToInt32(upload, riff + 24);
        var bits = BitConverter.ToInt16(upload, riff + 34);
        var data = BitConverter.ToInt32(upload, riff + 40);
        if (format != 1 || bits != 16 || channels < 1 || rate <= 0)
            return (400, JsonSerializer.Serialize(new { error = "the WAV file is not 16-bit PCM" }));
        LastAudioSeconds = data / (double)(rate * channels * 2);
        return (200, JsonSerializer.Serialize(new { text = File.ReadAllText(_transcriptFile).Trim() }));
    }

    private static async Task<byte[]> ReadAsync(Stream stream)
    {
        using var buffer = new MemoryStream();
        await stream.CopyToAsync(buffer);
        return buffer.ToArray();
    }

    public void Dispose() => _listener.Close();

    public static void Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: WhisperServer <port> <transcript file>");
            Environment.Exit(2);
        }
        using var server = new WhisperServerStandIn(int.Parse(args[0]), args[1]);
        Console.WriteLine($"Whisper server stand-in on {server.Address}, answering with {args[1]}; Ctrl+C ends it.");
        Thread.Sleep(Timeout.Infinite);
    }
}
