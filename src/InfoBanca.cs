/// <summary>
/// Two public strings, Nombre and direccion, filled after empty construction.
/// </summary>
public class InfoBanca
{
    public string Nombre;
    public string direccion;

    public InfoBanca() { }
}
