/*
 * Exposes configuration as static read-only properties, each returning the process environment
 * variable of the same name. Nothing is cached: every access calls GetEnvironmentVariable, so a
 * value appears only once EnvLoader.ParseAndSetEnv or the host has set it. A missing variable
 * yields null rather than an error. Values arrive as the loader stored them, already trimmed.
 */
using System;

public static class Env
{
    /// <summary>
    /// Returns null when unset, and C# string concatenation treats null as empty, so a URL joined
    /// onto it would lose its base without any error.
    /// </summary>
    public static string API_BASE_URL =>
        Environment.GetEnvironmentVariable("API_BASE_URL");

    // Jackpots
    public static string TERMINAL_JACKPOTS_ENDPOINT =>
        Environment.GetEnvironmentVariable("TERMINAL_JACKPOTS_ENDPOINT");

    /// <summary>
    /// Each property reads only its own variable, and a newly set value is seen on the next read.
    /// </summary>
    public static string TERMINAL_JACKPOTS_RESTART_ENDPOINT =>
        Environment.GetEnvironmentVariable("TERMINAL_JACKPOTS_RESTART_ENDPOINT");

    // Links
    public static string TERMINAL_LINKS_ENDPOINT =>
        Environment.GetEnvironmentVariable("TERMINAL_LINKS_ENDPOINT");

    public static string LINKS_ENDPOINT =>
        Environment.GetEnvironmentVariable("LINKS_ENDPOINT");

    public static string JACKPOT_LOGS_ENDPOINT =>
        Environment.GetEnvironmentVariable("JACKPOT_LOGS_ENDPOINT");

    public static string PAYED_JACKPOTS_CONSORTIUM_ENDPOINT =>
        Environment.GetEnvironmentVariable("PAYED_JACKPOTS_CONSORTIUM_ENDPOINT");

    public static string PAYED_JACKPOTS_ENDPOINT =>
        Environment.GetEnvironmentVariable("PAYED_JACKPOTS_ENDPOINT");

    public static string BANCAS_ENDPOINT =>
        Environment.GetEnvironmentVariable("BANCAS_ENDPOINT");

    public static string LAST_CONNECTION_TERMINAL_ENDPOINT_TERMINAL_ATTR =>
        Environment.GetEnvironmentVariable("LAST_CONNECTION_TERMINAL_ENDPOINT_TERMINAL_ATTR");

    public static string TERMINAL_STATUS_ENDPOINT_TERMINAL_ATTR =>
        Environment.GetEnvironmentVariable("TERMINAL_STATUS_ENDPOINT_TERMINAL_ATTR");

    public static string TERMINAL_STATUS_ENDPOINT_STATUS_ATTR =>
        Environment.GetEnvironmentVariable("TERMINAL_STATUS_ENDPOINT_STATUS_ATTR");

    // Modules
    public static string JACKPOT_MODULE_ENDPOINT =>
        Environment.GetEnvironmentVariable("JACKPOT_MODULE_ENDPOINT");

    public static string TERMINAL_MODULE_ENDPOINT =>
        Environment.GetEnvironmentVariable("TERMINAL_MODULE_ENDPOINT");

    // History
    public static string HISTORY_ENDPOINT =>
        Environment.GetEnvironmentVariable("HISTORY_ENDPOINT");

    public static string COMMANDS_MQTT_TOPIC =>
        Environment.GetEnvironmentVariable("COMMANDS_MQTT_TOPIC");

    /// <summary>
    /// MQTT broker credentials of a slot, joined to API_BASE_URL and followed by the slot id.
    /// </summary>
    public static string MQTT_CREDENTIALS_ENDPOINT =>
        Environment.GetEnvironmentVariable("MQTT_CREDENTIALS_ENDPOINT");

    public static string IMAGE_URL =>
        Environment.GetEnvironmentVariable("IMAGE_URL");

    /// <summary>
    /// Returned exactly as stored, with no check that the path exists.
    /// </summary>
    public static string LAUNCHER_PATH =>
        Environment.GetEnvironmentVariable("LAUNCHER_PATH");

    public static string FRAMES_URL =>
        Environment.GetEnvironmentVariable("FRAMES_URL");

    public static string LOGOS_URL =>
        Environment.GetEnvironmentVariable("LOGOS_URL");
}
