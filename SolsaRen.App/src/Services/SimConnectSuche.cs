namespace SolsaRen.App.Services;

/// <summary>Findet die SimConnect.dll des MSFS-SDK und prüft, ob sie zu diesem 64-Bit-Programm passt.</summary>
public static class SimConnectSuche
{
    /// <summary>Der eingestellte Pfad, sonst die üblichen Orte des SDK; null, wenn keine da ist.</summary>
    public static string? Finde(string? pfad)
    {
        if (!string.IsNullOrWhiteSpace(pfad) && File.Exists(pfad))
            return pfad;
        var orte = new List<string> { Path.Combine(AppContext.BaseDirectory, "SimConnect.dll") };
        foreach (var variable in new[] { "MSFS_SDK", "MSFS2024_SDK" })
        {
            if (Environment.GetEnvironmentVariable(variable) is { Length: > 0 } sdk)
                orte.Add(Path.Combine(sdk, "SimConnect SDK", "lib", "SimConnect.dll"));
        }
        orte.Add(@"C:\MSFS SDK\SimConnect SDK\lib\SimConnect.dll");
        orte.Add(@"C:\MSFS 2024 SDK\SimConnect SDK\lib\SimConnect.dll");
        return orte.FirstOrDefault(File.Exists);
    }

    /// <summary>Ob die Datei ein 64-Bit-PE-Abbild ist (Maschinentyp AMD64 oder ARM64).</summary>
    public static bool Ist64Bit(string pfad)
    {
        try
        {
            using var leser = new BinaryReader(File.OpenRead(pfad));
            if (leser.ReadUInt16() != 0x5A4D)
                return false;
            leser.BaseStream.Position = 0x3C;
            leser.BaseStream.Position = leser.ReadInt32();
            return leser.ReadUInt32() == 0x00004550 && leser.ReadUInt16() is 0x8664 or 0xAA64;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return false;
        }
    }
}
