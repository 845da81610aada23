namespace SolsaRen.Core;

/// <summary>Feste Zeichenfolgen für Sprechererkennung, Erkennungsfilter, Simulatorwerte und SimBrief.</summary>
public static class Zeichenfolgen
{
    /// <summary>Wörter, mit denen ein Lotse anweist.</summary>
    public const string AnweisungMuster =
        @"\b(?:climb|descend|maintain|turn|heading|squawk|contact|monitor|cleared|taxi|hold short|line up|vacate|reduce|increase|expect|report|steigen|sinken|kurs|rollen|rufen)\b";

    /// <summary>Wörter, mit denen ein Pilot quittiert oder anfragt.</summary>
    public const string QuittungMuster =
        @"\b(?:wilco|roger|request|requesting|ready|with you|unable|verstanden|bereit|erbitten)\b";

    public const string FloskelZuschauen = "Thank you for watching";
    public const string FloskelAbonnieren = "Please subscribe to my channel";
    public const string FloskelAmara = "Subtitles by the Amara.org community";
    public const string FloskelAmaraDeutsch = "Untertitel der Amara.org-Community";
    public const string FloskelZdf = "Untertitelung des ZDF, 2020";
    public const string FloskelZuschauenDeutsch = "Vielen Dank fürs Zuschauen";

    public const string Zweierabstand = "  ";
    public const string SquawkAnzeige = "Squawk ";
    public const string ComStandbyAnzeige = "COM1 STBY ";
    public const string QnhAnzeige = "QNH ";
    public const string FrequenzFormat = "0.000";

    public const string OfpKeinGueltigesJson = "The SimBrief answer is not a valid OFP.";
    public const string OfpHatKeinenFlug = "The SimBrief OFP contains no flight.";

    /// <summary>Der Abrufstatus eines gelungenen Abrufs.</summary>
    public const string Erfolg = "Success";

    /// <summary>Vor der Fehlermeldung im Abrufstatus; SimbriefLeser schneidet es ab.</summary>
    public const string FehlerPraefix = "Error:";

    /// <summary>Wert von is_sid_star für einen Punkt eines Verfahrens.</summary>
    public const string IstVerfahren = "1";

    /// <summary>Art eines Wegpunkts im Navigationslog.</summary>
    public const string WegpunktType = "wpt";

    /// <summary>Zwischen Name und Nummer eines Verfahrens.</summary>
    public const string Zwischenraum = " ";
}
