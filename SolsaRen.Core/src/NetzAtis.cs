namespace SolsaRen.Core;

/// <summary>Ein ATIS im Netz: Flughafen, Informationsbuchstabe, Luftdruck, Pisten, Wortlaut und Rufzeichen.</summary>
public sealed record NetzAtis(string Flughafen, char Kennung, string Qnh, string Pisten, string Text, string Callsign);
