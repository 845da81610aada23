using System.Runtime.CompilerServices;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolsaRen.Tests;

internal static class TestSetup
{
    /// <summary>The user's data folder (keys, tokens, settings, logs) points at a temporary folder for every test.</summary>
    public static readonly string Daten = Directory.CreateTempSubdirectory("solsaren-data").FullName;

    [ModuleInitializer]
    internal static void Init()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Daten);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Daten);
    }
}
