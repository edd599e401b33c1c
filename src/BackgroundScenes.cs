/// <summary>
/// Themed background scenes, in the order TestsController steps through them.
/// </summary>
public enum BackgroundScenes
{
    @default,
    deporte,
    desierto,
    invierno,
    oeste,
    ruleta,
    vegas,
    zeus
}
