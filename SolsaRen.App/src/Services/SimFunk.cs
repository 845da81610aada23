/*
 * Sets and reads cockpit values in whichever flight simulator is detected as running. Laeuft picks
 * the simulator from the process list. StelleAsync and LiesZustandAsync then choose X-Plane's
 * local UDP interface or MSFS through a SimConnect.dll loaded at run time. For X-Plane, values are
 * sent as DREF packets, and readings come from a temporary RREF subscription. For MSFS, each
 * operation opens its own SimConnect connection through MitVerbindung and closes it again
 * afterwards. The expected exception types become a failure message or a null state instead of
 * propagating.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using SolsaRen.Core;

namespace SolsaRen.App.Services;

/// <summary>
/// Stellt Squawk, COM1-Bereitschaftsfrequenz und QNH im laufenden Simulator ein und liest seinen Flugzustand:
/// MSFS über die C-Schnittstelle der SimConnect.dll, X-Plane über seine UDP-Schnittstelle auf diesem Rechner.
/// </summary>
public static class SimFunk
{
    /// <summary>Der UDP-Port von X-Plane auf diesem Rechner.</summary>
    public static int XPlanePort { get; set; } = 49000;

    /// <summary>
    /// Shared time limit for X-Plane answers and for MSFS data polling.
    /// </summary>
    private static readonly TimeSpan Wartezeit = TimeSpan.FromSeconds(2);

    /// <summary>
    /// The array position is the RREF index, so LiesXPlaneAsync reads elevation, pressure altitude,
    /// vertical speed and on-ground at positions 0 to 3; reordering this list changes the meaning
    /// of the result.
    /// </summary>
    private static readonly string[] XPlaneLesen =
    [
        "sim/flightmodel/position/elevation",
        "sim/flightmodel2/position/pressure_altitude",
        "sim/flightmodel/position/vh_ind_fpm",
        "sim/flightmodel/failures/onground_any",
    ];

    /// <summary>Welcher Simulator läuft, an seinem Prozess erkannt.</summary>
    public static SimArt Laeuft()
    {
        // Each Process object is disposed as soon as it has been checked, including when a match
        // returns early.
        foreach (var prozess in Process.GetProcesses())
        {
            using (prozess)
            {
                string name;
                try
                {
                    name = prozess.ProcessName;
                }
                catch (InvalidOperationException)
                {
                    // The process ended while the list was read.
                    continue;
                }
                // The first matching process wins; if both simulators run, whichever appears first
                // in the list is used.
                if (name.StartsWith("FlightSimulator", StringComparison.OrdinalIgnoreCase))
                    return SimArt.Msfs;
                if (name.StartsWith("X-Plane", StringComparison.OrdinalIgnoreCase))
                    return SimArt.XPlane;
            }
        }
        return SimArt.Keiner;
    }

    /// <summary>
    /// Returns success with a localized summary of the values set, or failure with a reason; it
    /// never throws for the exception types listed in its catch.
    /// </summary>
    public static async Task<(bool Ok, string Meldung)> StelleAsync(SimWerte werte, string? simConnectPfad)
    {
        var sprache = Texts.Current.Language;
        try
        {
            switch (Laeuft())
            {
                case SimArt.XPlane:
                    // X-Plane needs no DLL, so it is handled before the MSFS cases.
                    await StelleXPlaneAsync(werte);
                    return (true, Texts.Pick(sprache, "Set in X-Plane: ", "In X-Plane gestellt: ") + werte.Anzeige);
                // The pattern guard both checks for and captures the DLL path, and the blocking
                // native calls are moved to the thread pool.
                case SimArt.Msfs when SimConnectSuche.Finde(simConnectPfad) is { } dll:
                    await Task.Run(() => StelleMsfs(werte, dll));
                    return (true, Texts.Pick(sprache, "Set in MSFS: ", "In MSFS gestellt: ") + werte.Anzeige);
                // Reached only when MSFS runs but the guard above found no SimConnect.dll.
                case SimArt.Msfs:
                    return (false, Texts.Pick(sprache, "MSFS is running, but no SimConnect.dll was found.", "MSFS läuft, aber keine SimConnect.dll gefunden."));
                default:
                    return (false, Texts.Pick(sprache, "No simulator is running.", "Kein Simulator läuft."));
            }
        }
        catch (Exception ex) when (ex is SocketException or IOException or DllNotFoundException or BadImageFormatException
                                       or EntryPointNotFoundException or InvalidOperationException or TimeoutException)
        {
            // Setup and communication errors become a failure message containing the exception
            // text.
            return (false, Texts.Pick(sprache, "The simulator did not take the values: ", "Der Simulator nahm die Werte nicht an: ") + ex.Message);
        }
    }

    /// <summary>Höhe, Druckhöhe, Steigrate und Bodenkontakt; null, wenn nichts zu lesen ist.</summary>
    public static async Task<Flugzustand?> LiesZustandAsync(string? simConnectPfad)
    {
        try
        {
            // Null when no simulator runs, when MSFS has no DLL, or when no answer arrives in
            // time.
            return Laeuft() switch
            {
                SimArt.XPlane => await LiesXPlaneAsync(),
                SimArt.Msfs when SimConnectSuche.Finde(simConnectPfad) is { } dll => await Task.Run(() => LiesMsfs(dll)),
                _ => null,
            };
        }
        catch (Exception ex) when (ex is SocketException or IOException or DllNotFoundException or BadImageFormatException
                                       or EntryPointNotFoundException or InvalidOperationException or TimeoutException)
        {
            return null;
        }
    }

    // ── X-Plane ─────────────────────────────────────────────────────────────

    private static IPEndPoint XPlane => new(IPAddress.Loopback, XPlanePort);

    /// <summary>
    /// Sends one DREF packet per value present; absent values are skipped, and nothing is
    /// acknowledged by X-Plane.
    /// </summary>
    private static async Task StelleXPlaneAsync(SimWerte werte)
    {
        using var udp = new UdpClient(AddressFamily.InterNetwork);
        if (werte.Squawk is { } code)
            await udp.SendAsync(Dref("sim/cockpit/radios/transponder_code", int.Parse(code)), XPlane);
        if (werte.ComStandby is { } khz)
            await udp.SendAsync(Dref("sim/cockpit2/radios/actuators/com1_standby_frequency_hz_833", khz), XPlane);
        if (werte.QnhHektopascal is { } hpa)
            await udp.SendAsync(Dref("sim/cockpit/misc/barometer_setting", (float)SimWerte.InHg(hpa)), XPlane);
    }

    /// <summary>"DREF\0", der Wert als float, der Name nullterminiert auf 500 Bytes.</summary>
    private static byte[] Dref(string name, float wert)
    {
        // 509 bytes = 5 header bytes ("DREF" and a zero) + 4-byte float + 500 name bytes; unused
        // name bytes stay zero, which terminates the name.
        var paket = new byte[509];
        "DREF"u8.CopyTo(paket);
        BitConverter.GetBytes(wert).CopyTo(paket, 5);
        Encoding.ASCII.GetBytes(name).CopyTo(paket, 9);
        return paket;
    }

    /// <summary>"RREF\0", Häufigkeit je Sekunde, Index, der Name nullterminiert auf 400 Bytes.</summary>
    private static byte[] Rref(int haeufigkeit, int index, string name)
    {
        // 413 bytes = 5 header bytes + 4-byte frequency + 4-byte index + 400 name bytes.
        var paket = new byte[413];
        "RREF"u8.CopyTo(paket);
        BitConverter.GetBytes(haeufigkeit).CopyTo(paket, 5);
        BitConverter.GetBytes(index).CopyTo(paket, 9);
        Encoding.ASCII.GetBytes(name).CopyTo(paket, 13);
        return paket;
    }

    private static async Task<Flugzustand?> LiesXPlaneAsync()
    {
        // Binding to an ephemeral loopback port gives X-Plane a reply address, so the RREF answers
        // come back to this socket.
        using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        for (var i = 0; i < XPlaneLesen.Length; i++)
            await udp.SendAsync(Rref(10, i, XPlaneLesen[i]), XPlane);
        var werte = new float?[XPlaneLesen.Length];
        using var ablauf = new CancellationTokenSource(Wartezeit);
        try
        {
            // Each answer is "RREF," followed by (index, value) pairs.
            while (werte.Any(w => w is null))
            {
                // The token cancels the receive after 2 s, which ends the loop even if some values
                // never arrive.
                var antwort = (await udp.ReceiveAsync(ablauf.Token)).Buffer;
                // Pairs start after the 5-byte header; each pair is 8 bytes, an int index followed
                // by a float value, and a trailing partial pair is ignored.
                for (var stelle = 5; stelle + 8 <= antwort.Length; stelle += 8)
                {
                    var index = BitConverter.ToInt32(antwort, stelle);
                    // Unknown indices, such as those from an older subscription, are ignored.
                    if (index >= 0 && index < werte.Length)
                        werte[index] = BitConverter.ToSingle(antwort, stelle + 4);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Partial results are discarded; all four values must arrive for a state to be
            // returned.
            return null;
        }
        finally
        {
            // Frequency 0 unsubscribes every index; this runs on success and on timeout so that
            // X-Plane stops sending.
            for (var i = 0; i < XPlaneLesen.Length; i++)
                await udp.SendAsync(Rref(0, i, XPlaneLesen[i]), XPlane);
        }
        // Elevation is divided by 0.3048 to give feet, like the MSFS reading; an on-ground value
        // of at least 0.5 counts as on the ground.
        return new Flugzustand(werte[0]!.Value / 0.3048, werte[1]!.Value, werte[2]!.Value, werte[3]!.Value >= 0.5f);
    }

    // ── MSFS über SimConnect ───────────────────────────────────────────────

    private const uint GruppeHoechste = 1;
    /// <summary>
    /// Flags and group value passed with every transmitted client event.
    /// </summary>
    private const uint GruppeIstPrioritaet = 0x10;
    /// <summary>
    /// Message id compared against the id field of each dispatched SimConnect message to pick out
    /// data replies.
    /// </summary>
    private const uint EmpfangDaten = 8;

    /// <summary>
    /// The delegates mirror the StdCall exports of SimConnect.dll; the strings are marshalled as
    /// ANSI, and non-zero return values mean failure.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int Oeffnen(out IntPtr verbindung, [MarshalAs(UnmanagedType.LPStr)] string name, IntPtr fenster, uint nachricht, IntPtr ereignis, uint konfiguration);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int Schliessen(IntPtr verbindung);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int EreignisZuordnen(IntPtr verbindung, uint ereignis, [MarshalAs(UnmanagedType.LPStr)] string simEreignis);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int EreignisSenden(IntPtr verbindung, uint objekt, uint ereignis, uint daten, uint gruppe, uint flags);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int DatenDefinieren(IntPtr verbindung, uint definition, [MarshalAs(UnmanagedType.LPStr)] string name,
        [MarshalAs(UnmanagedType.LPStr)] string einheit, uint typ, float epsilon, uint datum);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int DatenAnfordern(IntPtr verbindung, uint anfrage, uint definition, uint objekt, uint periode, uint flags,
        uint ursprung, uint intervall, uint grenze);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int NaechsteNachricht(IntPtr verbindung, out IntPtr daten, out uint laenge);

    /// <summary>
    /// Looks up the export by name and wraps it in a callable delegate; a missing export throws
    /// EntryPointNotFoundException, which the public methods catch.
    /// </summary>
    private static T Funktion<T>(IntPtr bibliothek, string name) where T : Delegate =>
        Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(bibliothek, name));

    /// <summary>
    /// Loads the DLL, opens a connection named "SolsaRen", runs the work, then closes the
    /// connection and frees the library in reverse order, even if the work throws.
    /// </summary>
    private static void MitVerbindung(string dll, Action<IntPtr, IntPtr> arbeit)
    {
        var bibliothek = NativeLibrary.Load(dll);
        try
        {
            // A non-zero result, for example when MSFS is not ready for clients, becomes an
            // InvalidOperationException.
            if (Funktion<Oeffnen>(bibliothek, "SimConnect_Open")(out var verbindung, "SolsaRen", IntPtr.Zero, 0, IntPtr.Zero, 0) != 0)
                throw new InvalidOperationException("SimConnect_Open");
            try
            {
                arbeit(bibliothek, verbindung);
            }
            finally
            {
                Funktion<Schliessen>(bibliothek, "SimConnect_Close")(verbindung);
            }
        }
        finally
        {
            NativeLibrary.Free(bibliothek);
        }
    }

    /// <summary>
    /// Client events 1 to 3 are mapped to sim events on the same connection and sent at once to
    /// object 0.
    /// </summary>
    private static void StelleMsfs(SimWerte werte, string dll) => MitVerbindung(dll, (bibliothek, verbindung) =>
    {
        var zuordnen = Funktion<EreignisZuordnen>(bibliothek, "SimConnect_MapClientEventToSimEvent");
        var senden = Funktion<EreignisSenden>(bibliothek, "SimConnect_TransmitClientEvent");
        void Sende(uint nummer, string ereignis, uint daten)
        {
            zuordnen(verbindung, nummer, ereignis);
            // A mapping failure is not checked itself, but a failed transmission throws with the
            // sim event name.
            if (senden(verbindung, 0, nummer, daten, GruppeHoechste, GruppeIstPrioritaet) != 0)
                throw new InvalidOperationException(ereignis);
        }
        if (werte.Squawk is { } code)
            Sende(1, "XPNDR_SET", SimWerte.Bcd(code));
        // The standby frequency in kHz is multiplied by 1000 to give Hz; 121500 becomes 121500000.
        if (werte.ComStandby is { } khz)
            Sende(2, "COM_STBY_RADIO_SET_HZ", (uint)khz * 1000);
        if (werte.QnhHektopascal is { } hpa)
            Sende(3, "KOHLSMAN_SET", (uint)Math.Round(hpa * 16));
    });

    private static Flugzustand? LiesMsfs(string dll)
    {
        Flugzustand? zustand = null;
        MitVerbindung(dll, (bibliothek, verbindung) =>
        {
            var definieren = Funktion<DatenDefinieren>(bibliothek, "SimConnect_AddToDataDefinition");
            // All four variables go into definition 1 in this order, which fixes their positions
            // in the reply read by Wert.
            foreach (var (name, einheit) in new[] { ("PLANE ALTITUDE", "feet"), ("PRESSURE ALTITUDE", "feet"), ("VERTICAL SPEED", "feet per minute"), ("SIM ON GROUND", "bool") })
                definieren(verbindung, 1, name, einheit, 4, 0, uint.MaxValue);
            // Period 1 is SIMCONNECT_PERIOD_ONCE for the user's aircraft (object 0).
            Funktion<DatenAnfordern>(bibliothek, "SimConnect_RequestDataOnSimObject")(verbindung, 1, 1, 0, 1, 0, 0, 0, 0);
            // Replies are fetched by polling rather than through a window message, so the loop
            // must keep asking.
            var naechste = Funktion<NaechsteNachricht>(bibliothek, "SimConnect_GetNextDispatch");
            var uhr = Stopwatch.StartNew();
            // Polls until one data reply has been parsed or 2 s have passed; the state stays null
            // on timeout.
            while (zustand is null && uhr.Elapsed < Wartezeit)
            {
                // The || short-circuits, so the message pointer is read only after a successful
                // call; no message, or any other message type, waits 20 ms and tries again.
                if (naechste(verbindung, out var daten, out _) != 0 || (uint)Marshal.ReadInt32(daten, 8) != EmpfangDaten)
                {
                    Thread.Sleep(20);
                    continue;
                }
                // The four doubles follow the 40-byte SIMCONNECT_RECV_SIMOBJECT_DATA header.
                double Wert(int i) => BitConverter.Int64BitsToDouble(Marshal.ReadInt64(daten, 40 + 8 * i));
                // Values are in definition order; on-ground counts as true from 0.5 upward.
                zustand = new Flugzustand(Wert(0), Wert(1), Wert(2), Wert(3) >= 0.5);
            }
        });
        // Null when no data message arrived within the wait time, so callers see the same result
        // as for a missing simulator.
        return zustand;
    }
}
