/*
 * Holds one log entry for a terminal (id, timestamp text, message, stack trace and version), all
 * assigned once by the constructor.
 */
using System;

public class LogsJackpot
{
    public int Id_Terminal;
    public string FechaHora;
    public string Mensaje;
    public string StackTrace;
    public string Version;
    public LogsJackpot(int idTerminal, string timestamp, string message, string stackTrace,string version)
    {
        this.Id_Terminal = idTerminal;
        this.FechaHora = timestamp;
        this.Mensaje = message;
        this.StackTrace = stackTrace;
        this.Version = version;
    }
}
