namespace SolsaRen.Licensing;

/// <summary>Antwort auf das Einlösen eines Codes.</summary>
public sealed record EinloeseAntwort(EinloeseStatus Status, string Message)
{
    public bool IsOk => Status == EinloeseStatus.Ok;
}
