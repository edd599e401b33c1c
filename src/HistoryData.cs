/*
 * Serializable record of one jackpot payout history entry; the constructor copies its five
 * arguments into the public fields in order.
 */
using System;

[Serializable]
public class HistoryData 
{
    public int PosicionMaquina;
    public string FechaPago;
    public string Nombre;
    public string direccion;
    public int ImporteJackpot;

    public HistoryData(int idMachine, string payoutDate, string shopName, string shopAddress, int prizeAmount)
    {
        PosicionMaquina = idMachine;
        FechaPago = payoutDate;
        Nombre = shopName;
        direccion = shopAddress;
        ImporteJackpot = prizeAmount;

    }

    
}
