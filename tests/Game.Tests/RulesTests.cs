/*
 * Each test starts with the engine loop reset and Unity's persistent data path pointed at a new
 * temporary folder, which is deleted with everything in it afterwards, so saved settings, tokens
 * and image folders never carry over between tests. The tests cover command JSON, stored MQTT
 * settings and tokens, environment files, history dates, the jackpot value rules, scene cleanup
 * and the cursor, and a credential request made with the API running or stopped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>The public calls, and the rules the display rests on.</summary>
public class RulesTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own folder.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("jackpot-rules").FullName;

    public RulesTests()
    {
        EngineLoop.Reset();
        // Settings, tokens and the Frames and Logos folders are all read and written under this
        // path, so it must be set before any test body runs.
        Application.persistentDataPath = folder;
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        // The delete is recursive, so whatever files a test wrote go with the folder.
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// The object is deactivated before the component is added, which holds back the lifecycle
    /// callbacks Unity runs for active objects, so only the plain methods under test run.
    /// </summary>
    private static T Inactive<T>() where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    [Fact]
    public void Command_Deserialize_ReadsNamedOrNumberedTypesAndBothParameterForms_AndSerializeKeepsThem()
    {
        // CommandType is given here by name and Parameters as a JSON array.
        var named = Command.Deserialize("{\"IdCommand\":\"1\",\"CommandType\":\"LOCK\",\"Parameters\":[\"1\"],\"Sender\":\"bo\"}");
        Assert.Equal((CommandType.LOCK, "1", "bo"), (named.CommandType, named.Parameters[0], named.Sender));

        // CommandType 3 reads as GAME_UPDATE, and an object under Parameters fills DictParameters
        // while Parameters stays empty rather than null.
        var numbered = Command.Deserialize("{\"IdCommand\":\"2\",\"CommandType\":3,\"Parameters\":{\"path\":\"x\"}}");
        Assert.Equal(CommandType.GAME_UPDATE, numbered.CommandType);
        Assert.Equal("x", numbered.DictParameters["path"]);
        Assert.Empty(numbered.Parameters);

        var again = Command.Deserialize(Command.Serialize(named));
        Assert.Equal((named.IdCommand, named.CommandType, named.Parameters[0]), (again.IdCommand, again.CommandType, again.Parameters[0]));
        // A type name that matches no CommandType throws ArgumentException.
        Assert.Throws<ArgumentException>(() => Command.Deserialize("{\"CommandType\":\"REBOOT\"}"));
    }

    [Fact]
    public void MqttSettings_ReadIsNullUntilWritten_AndFromJsonIgnoresUnknownMembers()
    {
        // The folder is new, so nothing has been written and Read gives null.
        Assert.Null(new MqttSettings().Read());
        new MqttSettings { Broker = "b", Port = 1 }.Write();
        var read = new MqttSettings().Read();
        Assert.Equal(("b", 1), (read.Broker, read.Port));

        // The unknown member "Extra" is skipped without an error.
        var settings = MqttSettings.FromJson("{\"Broker\":\"emqx\",\"Port\":8883,\"Username\":\"u\",\"Extra\":true}");
        Assert.Equal(("emqx", 8883, "u"), (settings.Broker, settings.Port, settings.Username));
    }

    [Fact]
    public void MqttToken_SaveLoad_AndExpiry()
    {
        new MqttToken("abc", 3600).Save();
        var token = MqttToken.Load();
        Assert.Equal("abc", token.token);
        Assert.False(token.IsExpired());
        // A one-hour token should have 3590 to 3600 seconds left, which leaves ten seconds for the
        // test to run.
        Assert.InRange(token.GetTimeUntilExpiration().TotalSeconds, 3590, 3600);

        // A creation time two hours back with a 3600-second lifetime is expired, and the time left
        // is held at zero rather than going negative.
        token.creationTimeUtc = DateTime.UtcNow.AddHours(-2).ToString("o");
        Assert.True(token.IsExpired());
        Assert.Equal(TimeSpan.Zero, token.GetTimeUntilExpiration());

        // A zero lifetime and a creation time that cannot be parsed both count as expired.
        foreach (var broken in new[] { new MqttToken("a", 0), new MqttToken("a", 60) { creationTimeUtc = "yesterday" } })
        {
            Assert.True(broken.IsExpired());
            Assert.Equal(TimeSpan.Zero, broken.GetTimeUntilExpiration());
        }

        // On a machine whose time zone is not UTC.
        var zone = Environment.GetEnvironmentVariable("TZ");
        Environment.SetEnvironmentVariable("TZ", "America/Santo_Domingo");
        // Clearing the cached data makes .NET read the new TZ, so a fresh token must still show
        // about an hour left when local time is not UTC.
        TimeZoneInfo.ClearCachedData();
        try
        {
            var fresh = new MqttToken("abc", 3600);
            Assert.False(fresh.IsExpired());
            Assert.InRange(fresh.GetTimeUntilExpiration().TotalSeconds, 3590, 3600);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }
    }

    [Fact]
    public void EnvLoader_ParsesKeyValueLines_AndReadsPlainFiles()
    {
        // Lines may end in CRLF or LF. The value is split at the first '=' only, so "b=c"
        // survives, keys and values are trimmed, and comment lines and lines without '=' are
        // skipped.
        EnvLoader.ParseAndSetEnv("# comment\r\nJACKPOT_A=b=c\r\n  JACKPOT_B = two \nnot a pair\n");
        Assert.Equal("b=c", Environment.GetEnvironmentVariable("JACKPOT_A"));
        Assert.Equal("two", Environment.GetEnvironmentVariable("JACKPOT_B"));

        var file = Path.Combine(folder, "plain.env");
        File.WriteAllText(file, "JACKPOT_A=from file\n");
        // A missing file throws nothing and leaves the variables as they were.
        EnvLoader.LoadPlainEnvFile(Path.Combine(folder, "missing.env"));
        Assert.Equal("b=c", Environment.GetEnvironmentVariable("JACKPOT_A"));
        // Values from a file overwrite ones already set.
        EnvLoader.LoadPlainEnvFile(file);
        Assert.Equal("from file", Environment.GetEnvironmentVariable("JACKPOT_A"));
    }

    [Fact]
    public void FormatHistoryDateTime_GivesMonthDayYearAndTwelveHourTime_AndNeedsFractionalSeconds()
    {
        var history = Inactive<JackpotHistory>();
        // 14:30 becomes 02:30 PM and 00:05 becomes 12:05 AM, a trailing Z is accepted, and the
        // seconds are dropped, so 59.9 does not round up to 06.
        Assert.Equal("05/01/2023 02:30 PM", history.FormatHistoryDateTime("2023-05-01T14:30:00.123"));
        Assert.Equal("12/10/2026 12:05 AM", history.FormatHistoryDateTime("2026-12-10T00:05:59.900Z"));
        // Without fractional seconds the call throws ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => history.FormatHistoryDateTime("2023-05-01T14:30:00"));
    }

    [Fact]
    public void JackpotValues_AreStoredByType_RiseOrFallByMoreThanTen_AndUnknownIdsThrow()
    {
        // jackpotValues is static and outlives a test, so it is cleared first.
        GameManager.jackpotValues.Clear();
        new GameObject("GameManager").AddComponent<GameManager>();
        EngineLoop.Step(0.1f);

        Assert.Equal("mini-jackpot", GameManager.CheckJackpotFromAPI(3, 500));
        Assert.Equal(500, GameManager.GetJackpotValue("mini-jackpot"));
        // 495 is within ten of 500, so the stored value stays 500.
        GameManager.CheckJackpotFromAPI(3, 495);
        Assert.Equal(500, GameManager.GetJackpotValue("mini-jackpot"));
        // A fall counts as an update only when it is more than ten (490 no, 489 yes), while any
        // rise counts, even 501.
        Assert.False(GameManager.WasValueUpdated("mini-jackpot", 495));
        Assert.False(GameManager.WasValueUpdated("mini-jackpot", 490));
        Assert.True(GameManager.WasValueUpdated("mini-jackpot", 489));
        Assert.True(GameManager.WasValueUpdated("mini-jackpot", 501));
        GameManager.CheckJackpotFromAPI(3, 420);
        Assert.Equal(420, GameManager.GetJackpotValue("mini-jackpot"));

        // An unknown name is ignored rather than added, but an unknown numeric id such as 5 throws
        // KeyNotFoundException.
        GameManager.SetJackpotValue("unknown", 1);
        Assert.False(GameManager.jackpotValues.ContainsKey("unknown"));
        Assert.Throws<KeyNotFoundException>(() => GameManager.CheckJackpotFromAPI(5, 1));
    }

    [Fact]
    public void SceneController_DeletesTheLocalImageFolders_AndShowsOrLocksTheMouse()
    {
        Directory.CreateDirectory(Path.Combine(folder, "Frames", "default"));
        Directory.CreateDirectory(Path.Combine(folder, "Logos"));
        var scenes = Inactive<SceneController>();
        scenes.DeleteLocalDataFolders();
        Assert.False(Directory.Exists(Path.Combine(folder, "Frames")));
        Assert.False(Directory.Exists(Path.Combine(folder, "Logos")));
        // Once the Frames folder is gone, DeleteFrameFolder returns false.
        Assert.False(AssetManager.DeleteFrameFolder());

        // A hidden cursor is also locked, and a shown cursor is unlocked.
        scenes.ShowMouse(false);
        Assert.Equal((false, CursorLockMode.Locked), (Cursor.visible, Cursor.lockState));
        scenes.ShowMouse(true);
        Assert.Equal((true, CursorLockMode.None), (Cursor.visible, Cursor.lockState));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void RequestMqttCredentialsRenvaRia_GivesWhatTheApiAnswers_OrReportsAnEmptyAnswer(bool apiUp)
    {
        using var game = new TestGame();
        if (!apiUp) game.StopApi();
        MqttSettings settings = null;
        string error = null;
        bool done = false;
        // The callback receives either settings or an error message.
        Find<MQTTManager>("MQTTManager").RequestMqttCredentialsRenvaRia(MachineMac, (s, e) => { settings = s; error = e; done = true; });
        Assert.True(RunUntil(() => done, 30));
        Assert.Equal(apiUp, settings != null);
        Assert.Equal(apiUp, error == null);
        if (apiUp) Assert.Equal((1883, "jackpot"), (settings.Port, settings.Username));
    }
}
