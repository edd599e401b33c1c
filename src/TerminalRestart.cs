/*
 * Serializable single-flag object whose constructor sets Restart from its argument.
 */
using System;

[Serializable]
public class TerminalRestart
{
    public bool Restart;

    public TerminalRestart(bool restart)
    {
        Restart = restart;
    }
}
