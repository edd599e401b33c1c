/*
 * Wire format for MQTT commands. Deserialize reads the JSON by hand through JObject, so
 * CommandType may be given as a name or a number, and parameters may come as a list, a dictionary
 * or both. A missing CommandType field throws, and so does a name that is not a CommandType
 * member. Serialize writes the object back with Json.NET.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;

[System.Serializable]
public class Command
{
    public string IdCommand;
    public List<string> Parameters = new List<string>();    // Inicializado para evitar null
    public CommandType CommandType;
    public string Sender;
    public string SecretKey;
    public string Token;

    // Propiedad que unifica el acceso a los parámetros, independientemente del formato
    public Dictionary<string, string> DictParameters { get; set; }

    /// <summary>
    /// Convierte un JSON a un objeto Command, manejando ambos formatos de Parameters (array o diccionario)
    /// </summary>
    public static Command Deserialize(string json)
    {
        // Primero parseamos a un JObject para saber exactamente el tipo de los campos
        JObject jsonObject = JObject.Parse(json);

        // Creamos el comando manualmente para manejar varios formatos de CommandType
        var command = new Command
        {
            IdCommand = jsonObject["IdCommand"]?.ToString(),
            Sender = jsonObject["Sender"]?.ToString(),
            SecretKey = jsonObject["SecretKey"]?.ToString(),
            Token = jsonObject["Token"]?.ToString(),
            CommandType = jsonObject["CommandType"].Type == JTokenType.String
             ? (CommandType)Enum.Parse(typeof(CommandType), jsonObject["CommandType"].ToString())
             : (CommandType)(int)jsonObject["CommandType"]
        };

        // Procesamos Parameters según su tipo
        if (jsonObject["Parameters"] is JToken parametersToken)
        {
            // A Parameters array replaces the default empty list; any other shape leaves
            // Parameters empty.
            if (parametersToken.Type == JTokenType.Array)
            {
                command.Parameters = parametersToken.ToObject<List<string>>();
            }
        }

        // An explicit DictParameters object takes priority; an object-shaped Parameters is read
        // only when DictParameters is absent or is not an object.
        if (jsonObject["DictParameters"] is JToken dictParametersToken && dictParametersToken.Type == JTokenType.Object)
        {
            command.DictParameters = dictParametersToken.ToObject<Dictionary<string, string>>();
        }
        //Se mantiene por retro compatibilidad
        else if (jsonObject["Parameters"] is JToken legacyParametersToken)
        {
            if (legacyParametersToken.Type == JTokenType.Object)
            {
                // Example: a Parameters value of {"a":"1"} leaves Parameters as an empty list and
                // sets DictParameters to a = 1.
                command.DictParameters = legacyParametersToken.ToObject<Dictionary<string, string>>();
            }
        }

        // DictParameters stays null when neither source is an object.
        return command;
    }

    /// <summary>
    /// Serializa un Command a JSON preservando la estructura original
    /// </summary>
    public static string Serialize(Command command)
    {
        // Json.NET writes the enum as its number and includes DictParameters, and Deserialize
        // accepts both of these back.
        return JsonConvert.SerializeObject(command);
    }
}
