/// <summary>
/// Public fields stay at defaults (0, null, false) until filled after empty construction.
/// </summary>
public class MacTerminalResponse
{
    public int IdTerminal;
    public string id_banca;
    public string Mensaje;
    public int id_cliente;
    public string Background;
    public string Frames;
    public bool Restart;
    public string CodigoFormato;

    public MacTerminalResponse() { }
}
