using System;

// Clase Wrapper para poder procesar los datos recibidos correctamente.
[Serializable]
public class Wrapper<T>
{
    /// <summary>
    /// A top-level array is wrapped in an Items field because JsonUtility cannot parse a bare
    /// array.
    /// </summary>
    public T[] Items;
}
