/*
 * Reads a named file from the Data folder beside the test binaries.
 */
namespace SolsaRen.Tests;

internal static class TestData
{
    public static string Read(string name) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", name));
}
