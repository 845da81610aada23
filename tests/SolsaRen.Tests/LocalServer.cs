/*
 * Handles requests one at a time on a background loop started by the constructor. Each request has
 * its path and query recorded, then gets the body registered for its path, and Close ends the
 * loop.
 */
using System.Net;
using System.Net.Sockets;

namespace SolsaRen.Tests;

/// <summary>A small HTTP server on 127.0.0.1 for the tests: each path answers a fixed body.</summary>
internal sealed class LocalServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Dictionary<string, (int Status, byte[] Body)> _antworten = new();

    public LocalServer()
    {
        Address = new Uri($"http://127.0.0.1:{FreePort()}/");
        _listener.Prefixes.Add(Address.ToString());
        _listener.Start();
        _ = Task.Run(LoopAsync);
    }

    public Uri Address { get; }

    public List<string> Requests { get; } = [];

    public LocalServer Serve(string path, string body, int status = 200) => Serve(path, System.Text.Encoding.UTF8.GetBytes(body), status);

    public LocalServer Serve(string path, byte[] body, int status = 200)
    {
        _antworten[path] = (status, body);
        return this;
    }

    /// <summary>
    /// Binding to port 0 makes the system pick a free port; the probe is closed again so the caller
    /// can use that port.
    /// </summary>
    public static int FreePort()
    {
        using var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        return ((IPEndPoint)probe.LocalEndpoint).Port;
    }

    private async Task LoopAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            // Close makes the pending wait throw, which ends the loop.
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            using var response = context.Response;
            lock (Requests) Requests.Add(context.Request.Url!.PathAndQuery);
            // The lookup ignores the query string, and an unregistered path gets 404 with an empty
            // body.
            var (status, body) = _antworten.GetValueOrDefault(context.Request.Url!.AbsolutePath, (404, []));
            response.StatusCode = status;
            response.ContentLength64 = body.Length;
            await response.OutputStream.WriteAsync(body);
        }
    }

    public void Dispose() => _listener.Close();
}
