/*
 * A handler of one CommandType processes commands as coroutines, replying through sendResponse.
 */
using System;
using System.Collections;

public interface ICommandHandler
{
    CommandType CommandType { get; }

    IEnumerator ProcessCommand(Command command, Message message, Action<Command> sendResponse);
}
