// Stand-in for X-Plane, a simulator that cannot be had: it listens on 127.0.0.1 like X-Plane's UDP
// interface, records the datarefs written to it with DREF, and answers RREF subscriptions with the
// values it holds (0 for a dataref never written), sending them at the requested rate until the
// subscription is ended with rate 0. It flies nothing.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SolsaRen.Stubs;

public sealed class XPlaneUdpStandIn : IDisposable
{
    private readonly UdpClient _udp;
    private readonly CancellationTokenSource _ende = new();
    private readonly ConcurrentDictionary<(IPEndPoint Client, int Index), string> _abos = new();

    public XPlaneUdpStandIn(int port)
    {
        _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        _ = Task.Run(EmpfangeAsync);
        _ = Task.Run(SendeAsync);
    }

    /// <summary>The datarefs written so far, with their last value.</summary>
    public ConcurrentDictionary<string, float> Datarefs { get; } = new();

    private async Task EmpfangeAsync()
    {
        while (!_ende.IsCancellationRequested)
        {
            UdpReceiveResult paket;
            try
            {
                paket = await _udp.ReceiveAsync(_ende.Token);
            }
            catch (Exception ex) when (ex is OperationCanceledException or ObjectDisposedException or SocketException)
            {
                return;
            }
            var daten = paket.Buffer;
            var kopf = daten.Length >= 5 ? Encoding.ASCII.GetString(daten, 0, 4) : string.Empty;
            if (kopf == "DREF" && daten.Length >= 10)
            {
                Datarefs[Name(daten, 9)] = BitConverter.ToSingle(daten, 5);
            }
            else if (kopf == "RREF" && daten.Length >= 14)
            {
                var rate = BitConverter.ToInt32(daten, 5);
                var index = BitConverter.ToInt32(daten, 9);
                if (rate > 0)
                    _abos[(paket.RemoteEndPoint, index)] = Name(daten, 13);
                else
                    _abos.TryRemove((paket.RemoteEndPoint, index), out _);
            }
        }
    }

    /// <summary>Every 100 ms each subscriber gets "RREF," followed by (index, value) pairs.</summary>
    private async Task SendeAsync()
    {
        while (!_ende.IsCancellationRequested)
        {
            foreach (var gruppe in _abos.GroupBy(a => a.Key.Client))
            {
                var antwort = new List<byte>("RREF,"u8.ToArray());
                foreach (var abo in gruppe)
                {
                    antwort.AddRange(BitConverter.GetBytes(abo.Key.Index));
                    antwort.AddRange(BitConverter.GetBytes(Datarefs.GetValueOrDefault(abo.Value)));
                }
                try
                {
                    await _udp.SendAsync(antwort.ToArray(), gruppe.Key);
                }
                catch (Exception ex) when (ex is ObjectDisposedException or SocketException)
                {
                    return;
                }
            }
            try
            {
                await Task.Delay(100, _ende.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }

    private static string Name(byte[] daten, int beginn)
    {
        var ende = Array.IndexOf(daten, (byte)0, beginn);
        return Encoding.ASCII.GetString(daten, beginn, (ende < 0 ? daten.Length : ende) - beginn);
    }

    public void Dispose()
    {
        _ende.Cancel();
        _udp.Dispose();
    }

    public static void Main(string[] args)
    {
        using var sim = new XPlaneUdpStandIn(args.Length > 0 ? int.Parse(args[0]) : 49000);
        Console.WriteLine("X-Plane UDP stand-in on 127.0.0.1; Ctrl+C ends it.");
        Thread.Sleep(Timeout.Infinite);
    }
}
