/*
 * Serializable record of a won jackpot, with link, id_Banca, address, consortium, amount, machine
 * position, payment date and version, all set by one constructor.
 */
using System;

[Serializable]
public class JackpotWon
{
    public int IdLink;
    public string id_Banca;
    public string direccion;
    public int id_Consorcio;
    public int ImporteJackpot;
    public int PosicionMaquina;
    public string FechaPago;
    public string Version;

    /// <summary>
    /// Parameters map in field order; importeJackpot and posicionMaquina are adjacent ints, so
    /// swapped arguments still compile.
    /// </summary>
    public JackpotWon(int idLink, string id_Banca, string direccion, int id_Consorcio, int importeJackpot, int posicionMaquina, string fechaPago, string version)
    {
        this.IdLink = idLink;
        this.id_Banca = id_Banca;
        this.direccion = direccion;
        this.id_Consorcio = id_Consorcio;
        this.ImporteJackpot = importeJackpot;
        this.PosicionMaquina = posicionMaquina;
        this.FechaPago = fechaPago;
        this.Version = version;
    }
}
