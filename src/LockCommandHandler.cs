/*
 * Handles the LOCK command: a first parameter of "1" locks the slot and "0" unlocks it through
 * LockController. The response becomes OK only when the lock state actually changes.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Manejador del comando LOCK que permite bloquear o desbloquear la slot
/// </summary>
public class LockCommandHandler : BaseCommandHandler
{
    public override CommandType CommandType => CommandType.LOCK;

    protected override IEnumerator ProcessCommandInternal(Command command, Message message, Command response)
    {
        // Validar que se ha pasado el parámetro necesario
        if (!ValidateParametersCount(command, response, 1, "Parámetro no especificado. Use 1 para bloquear o 0 para desbloquear."))
        {
            yield break;
        }

        // Obtener el estado de bloqueo del primer parámetro
        string lockStatus = command.Parameters[0];

        // The comparison is exact, so values such as " 1" or "true" fall through to the
        // invalid-parameter branch.
        if (lockStatus == "1")
        {
            // Si la slot ya está bloqueada, devolver mensaje informativo
            if (States.IsLocked)
            {
                // When the slot is already locked, the response keeps the ERROR type and only
                // gains this message.
                response.Parameters.Add("La slot ya está bloqueada");
                yield break;
            }

            // Bloquear la slot
            yield return LockController.LockSlot(true, "Bloqueado por comando", LockReason.AdminRequest);
            // Set after LockSlot has been yielded, so OK is reported only once the lock step has
            // finished.
            response.CommandType = CommandType.OK;
            response.Parameters.Add("Slot bloqueado correctamente");
        }
        else if (lockStatus == "0")
        {
            // Si la slot ya está desbloqueada, devolver mensaje informativo
            if (!States.IsLocked)
            {
                response.Parameters.Add("El slot no está bloqueado actualmente");
                yield break;
            }

            // Desbloquear la slot
            yield return LockController.LockSlot(false, "", LockReason.AdminRequest);
            response.CommandType = CommandType.OK;
            response.Parameters.Add("Slot desbloqueado correctamente");
        }
        else
        {
            // Parámetro inválido
            response.Parameters.Add("Parámetro incorrecto. Use 1 para bloquear o 0 para desbloquear.");
        }
    }
}
