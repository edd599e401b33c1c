/// <summary>
/// Command kinds carried by MQTT commands and their responses; JsonUtility writes them as numbers.
/// </summary>
public enum CommandType
{
    ERROR,
    OK,
    LOCK,
    GAME_UPDATE
}
