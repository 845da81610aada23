/*
 * Downloads speech models into a local folder and resolves their on-disk paths.
 * EnsureAvailableAsync returns at once when IsAvailable finds the model; otherwise DownloadAsync
 * streams it to a temporary ".download" file. A single-file model is then renamed into place,
 * while an archive model is unpacked from bzip2 tar into the store folder. On any failure the
 * temporary file, and for archives the target folder, are removed before the exception is
 * rethrown.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.Tar;

namespace SolsaRen.Speech;

/// <summary>
/// Downloads speech models on demand and caches them in the user's app data
/// folder so each one is fetched exactly once.
/// </summary>
public sealed class SpeechModelStore
{
    private readonly string _directory;

    public SpeechModelStore(string? directory = null)
    {
        // A null directory falls back to LocalApplicationData/SolsaRen/models.
        _directory = directory
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "SolsaRen", "models");
    }

    public string Directory => _directory;

    /// <summary>Where a model lives on disk once downloaded and extracted.</summary>
    public string GetPath(SpeechModelInfo model) => Path.Combine(_directory, model.LocalName);

    /// <summary>
    /// Only existence is tested: a folder for archive models, a file otherwise. Contents are not
    /// checked.
    /// </summary>
    public bool IsAvailable(SpeechModelInfo model) =>
        model.IsArchive ? System.IO.Directory.Exists(GetPath(model)) : File.Exists(GetPath(model));

    /// <summary>
    /// Returns the on-disk path of the model, downloading and extracting it the
    /// first time it is needed.
    /// </summary>
    public async Task<string> EnsureAvailableAsync(SpeechModelInfo model,
        IProgress<ModelDownloadProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        var target = GetPath(model);
        if (IsAvailable(model))
            return target;

        System.IO.Directory.CreateDirectory(_directory);
        // The download goes to a sibling name, so an interrupted transfer never looks finished;
        // for example, LocalName "x.bin" downloads to "x.bin.download".
        var temp = Path.Combine(_directory, model.LocalName + ".download");
        try
        {
            await DownloadAsync(model.DownloadUrl, temp, progress, cancellationToken).ConfigureAwait(false);

            if (model.IsArchive)
            {
                // Extraction targets the store root rather than target, so the archive's top-level
                // folder must be named LocalName; the check below enforces this.
                ExtractBz2Tar(temp, _directory);
                File.Delete(temp);
                if (!System.IO.Directory.Exists(target))
                    throw new InvalidOperationException(
                        $"Downloaded archive did not contain expected folder '{model.LocalName}'.");
            }
            else
            {
                // The file appears at target only after the download has completed.
                File.Move(temp, target, overwrite: true);
            }
            return target;
        }
        catch
        {
            if (File.Exists(temp))
                File.Delete(temp);
            // A partly extracted model folder goes too, so the next start downloads it again.
            if (model.IsArchive && System.IO.Directory.Exists(target))
                System.IO.Directory.Delete(target, true);
            // A bare throw keeps the original exception and its stack trace after the cleanup.
            throw;
        }
    }

    private static async Task DownloadAsync(string url, string destination,
        IProgress<ModelDownloadProgress>? progress, CancellationToken cancellationToken)
    {
        // The infinite timeout replaces HttpClient's 100-second default, so only the cancellation
        // token can stop a long download.
        using var client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        // ResponseHeadersRead returns once the headers arrive, so the body is streamed instead of
        // buffered in memory.
        using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
                                         .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        // This is null when the server sends no Content-Length; progress then carries only the
        // received count.
        long? total = response.Content.Headers.ContentLength;
        await using var input = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        await using var output = File.Create(destination);

        var buffer = new byte[81920];
        long received = 0;
        int read;
        while ((read = await input.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
        {
            await output.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
            received += read;
            // Each report carries the cumulative bytes; for example, three full reads report
            // 81920, 163840 and 245760.
            progress?.Report(new ModelDownloadProgress(received, total));
        }
    }

    private static void ExtractBz2Tar(string archivePath, string destinationDirectory)
    {
        using var source = File.OpenRead(archivePath);
        using var bzip = new BZip2InputStream(source);
        // Tar entry names are decoded as UTF-8.
        using var tar = TarArchive.CreateInputTarArchive(bzip, System.Text.Encoding.UTF8);
        tar.ExtractContents(destinationDirectory);
    }
}
