namespace SolsaRen.App.Services;

/// <summary>
/// Die Belegung der Sprechtaste: eine Taste der Tastatur oder, wenn <see cref="Knopf"/> gesetzt
/// ist, ein Knopf eines Handreglers.
/// </summary>
public sealed record SprechtastenBelegung(string Taste, string Geraet = "", int Knopf = -1)
{
    /// <summary>Ob ein Knopf eines Handreglers belegt ist statt einer Taste.</summary>
    public bool IstKnopf => Knopf >= 0;

    /// <summary>Die Belegung, wie sie angezeigt wird.</summary>
    public string Anzeige => IstKnopf
        ? $"{Geraet} · {Knopf + 1}"
        : Taste switch
        {
            "Space" => "Space",
            "RightCtrl" => "Right Ctrl",
            "LeftCtrl" => "Left Ctrl",
            _ => Taste,
        };

    /// <summary>Die Leertaste.</summary>
    public static SprechtastenBelegung Standard { get; } = new("Space", "", -1);
}
