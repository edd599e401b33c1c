/// <summary>
/// Process-wide slot id and disconnection timeout, defaulting to 300 seconds.
/// </summary>
public class Settings
{
    public static string SlotId { get; set; } = string.Empty;
    
    public static float ConnectionTimeout { get; set; } = 300;//300seg
}
