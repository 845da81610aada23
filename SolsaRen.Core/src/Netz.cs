namespace SolsaRen.Core;

/// <summary>Das Online-Netzwerk, aus dem ein Stand stammt.</summary>
public enum Netz
{
    Vatsim,
    Ivao,
}
