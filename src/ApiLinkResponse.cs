/// <summary>
/// Plain data record of six public fields, five integers and one string.
/// </summary>
public class ApiLinkResponse
{
    public int id_Link;
    public int ValorJackpot;
    public int LimiteJackpot;
    public string BancaPremiada;
    public int PosicionMaquina;
    public int Id_TipoJackpot;
}
