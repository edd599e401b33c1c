/*
 * Template for command handlers. ProcessCommand builds an ERROR response that carries the
 * request's IdCommand, runs the InitializeCommand hook, and runs the subclass's
 * ProcessCommandInternal only if initialization did not throw. It then runs the FinalizeCommand
 * hook and hands the response to the sendResponse callback. Subclasses report success by setting
 * response.CommandType themselves and add their messages to response.Parameters.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Clase base para los manejadores de comandos
/// </summary>
public abstract class BaseCommandHandler : ICommandHandler
{
    public abstract CommandType CommandType { get; }

    protected abstract IEnumerator ProcessCommandInternal(Command command, Message message, Command response);

    public virtual IEnumerator ProcessCommand(Command command, Message message, System.Action<Command> sendResponse)
    {
        // Inicializar respuesta
        Command response = new Command
        {
            IdCommand = command.IdCommand,
            CommandType = CommandType.ERROR
        };

        // Set when initialization throws; the command body is then skipped, but finalize and send
        // still run, so the caller still gets exactly one response.
        bool initError = false;

        // Ejecutar la inicialización (método virtual que pueden sobrescribir las clases hijas)
        try
        {
            InitializeCommand(command, response);
        }
        catch (System.Exception ex)
        {
            initError = true;
            response.Parameters.Add("Error al inicializar comando: " + ex.Message);
        }

        // Ejecutar lógica específica del comando
        if (!initError)
        {
            // Yielding the enumerator lets the command body wait across frames before the finalize
            // step runs.
            yield return ProcessCommandInternal(command, message, response);
        }

        // Finalizar, registrar log
        try
        {
            FinalizeCommand(command, response);
        }
        catch (System.Exception ex)
        {
            // A finalize failure forces the response back to ERROR even if the command body had
            // already set OK.
            response.CommandType = CommandType.ERROR;
            response.Parameters.Add("Error al finalizar comando: " + ex.Message);
            Debug.LogError($"[{GetType().Name}] Error al finalizar comando {CommandType}: {ex.Message}");
        }

        // Enviar respuesta a través del callback
        try
        {
            // If the callback throws, the error is only logged and the coroutine still ends
            // normally.
            sendResponse(response);
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"[{GetType().Name}] Error al enviar respuesta: {ex.Message}");
        }
    }

    /// <summary>
    /// Método virtual que puede ser sobrescrito para inicializar datos antes de procesar el comando
    /// </summary>
    protected virtual void InitializeCommand(Command command, Command response)
    {
        // Implementación por defecto vacía
    }

    /// <summary>
    /// Método virtual que puede ser sobrescrito para realizar operaciones de finalización
    /// </summary>
    protected virtual void FinalizeCommand(Command command, Command response)
    {
        // Implementación por defecto vacía
    }

    /// <summary>
    /// Obtiene los parámetros del comando como un string para logging
    /// </summary>
    protected string GetParametersString(Command command)
    {
        if (command.Parameters == null || command.Parameters.Count == 0)
            return "ninguno";

        // Example: a list of "1" and "x" gives "1, x".
        return string.Join(", ", command.Parameters);
    }

    /// <summary>
    /// Valida si el comando tiene parámetros y los agrega a la respuesta si no los tiene
    /// </summary>
    protected bool ValidateParametersCount(Command command, Command response, int minParamCount, string errorMessage = null)
    {
        // Example: minParamCount 1 with an empty list adds the message and returns false; callers
        // then stop, and the response stays ERROR.
        if (command.Parameters == null || command.Parameters.Count < minParamCount)
        {
            response.Parameters.Add(errorMessage ?? $"Se requieren al menos {minParamCount} parámetros");
            return false;
        }
        return true;
    }
}
