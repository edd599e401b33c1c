/*
 * Serializable record holding one integer, LinkId, created empty and then filled.
 */
using System;

[Serializable]
public class Links
{
    public int LinkId;

    public Links() { }
}
