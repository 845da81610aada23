namespace SolsaRen.Core;

/// <summary>Die Stationsarten, wie <see cref="NetzLeser.TypAus"/> sie aus dem Rufzeichen liest.</summary>
public static class NetzLotsenTyp
{
    public const string Tower = "TWR";
    public const string Ground = "GND";
}
