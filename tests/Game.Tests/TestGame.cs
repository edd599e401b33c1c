using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One run of the display as the player starts it, against the stand-in API on a free port with
/// its own data file and persistent folder.
/// </summary>
public sealed class TestGame : IDisposable
{
    public static readonly string MachineMac = GameManager.GetEthernetMacAddress();
    public readonly string Folder = Directory.CreateTempSubdirectory("jackpot").FullName;
    public readonly int Port = FreePort();
    /// <summary>The path of every request that the stand-in API has answered.</summary>
    public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
    private WebApplication api;

    public string DataFile => Path.Combine(Folder, "data.json");
    public string Url => $"http://127.0.0.1:{Port}/";
    public JsonNode Data => JsonNode.Parse(File.ReadAllText(DataFile));

    public TestGame(Action<JsonNode> edit = null, bool testing = false, string testingMac = "TESTINGMAC01")
    {
        EngineLoop.Reset();
        ResetStatics();
        Application.persistentDataPath = Path.Combine(Folder, "persistent");
        StartApi(testing ? testingMac : MachineMac);
        // No broker in most tests: the connection watchdog must not lock the display during them.
        Edit(data => data["mqtt"]["mqttTimeout"] = 3600);
        if (edit != null) Edit(edit);
        Scenes.Load(testing, testingMac);
        // The encrypted settings point at port 5080; the tests' stand-in listens on its own port.
        EnvLoader.ParseAndSetEnv($"API_BASE_URL={Url}api/\nIMAGE_URL={Url}api/anuncios/terminal/\nFRAMES_URL={Url}images/frames/\nLOGOS_URL={Url}images/logos/");
    }

    public void StartApi(string mac = null)
    {
        api = JackpotApi.Create(DataFile, Url.TrimEnd('/'), mac);
        api.Use((context, next) => { Requests.Enqueue(context.Request.Path); return next(context); });
        api.StartAsync().Wait();
    }

    public void StopApi() => api.StopAsync().Wait();

    public void Edit(Action<JsonNode> edit)
    {
        var data = Data;
        edit(data);
        File.WriteAllText(DataFile + ".edit", data.ToJsonString());
        File.Move(DataFile + ".edit", DataFile, true);
    }

    public static bool RunUntil(Func<bool> done, float seconds, float step = 0.1f)
    {
        for (float time = 0; time < seconds; time += step)
        {
            EngineLoop.Step(step);
            if (done()) return true;
            Thread.Sleep(5);
        }
        return done();
    }

    public static void Run(float seconds, float step = 0.1f) => RunUntil(() => false, seconds, step);

    /// <summary>Starts the display and waits until its jackpot frames are staged.</summary>
    public static TestGame Started(Action<JsonNode> edit = null, bool testing = false)
    {
        var game = new TestGame(edit, testing);
        // Small steps while the first requests are slow, so that the staging does not time out in game time.
        Assert.True(RunUntil(() => GameManager.areFramesReady && !SceneLoaded("Loading"), 60, 0.02f), "frames staged");
        return game;
    }

    public static T Find<T>(string name) where T : Component => UnityEngine.Object.FindObjectsOfType<T>().First(c => c.name == name);
    public static string Text(string name) => Find<TMP_Text>(name).text;
    public static bool SceneLoaded(string name) => SceneManager.GetSceneByName(name).isLoaded;
    public static JackpotFrame[] Frames() => UnityEngine.Object.FindObjectsOfType<JackpotFrame>();

    /// <summary>Holds a key for a moment; says whether the condition was seen meanwhile.</summary>
    public static bool Press(KeyCode key, Func<bool> seen = null)
    {
        Input.SetKey(key, true);
        bool result = RunUntil(seen ?? (() => false), 0.2f);
        Input.SetKey(key, false);
        Run(0.1f);
        return result;
    }

    private static void ResetStatics()
    {
        GameManager.areFramesReady = false;
        GameManager.isPrizeActive = false;
        GameManager.prizeStatus.Clear();
        GameManager.jackpotValues.Clear();
        GameManager.jackpotPrizeValue = 0;
        APIHandler.terminal = null;
        APIHandler.restarting = false;
        APIHandler.isAboutToStageFrames = false;
        JackpotManager.typeJackpot = null;
        JackpotManager.isPlaying = true;
        ErrorNotificationBehavior.showNotification = false;
        ErrorNotificationBehavior.message = null;
        States.IsLocked = false;
        Settings.SlotId = string.Empty;
        Settings.ConnectionTimeout = 300;
        ShowErrorMessage.input = "";
        foreach (var theme in new[] { "framesTheme", "backgroundTheme" })
        {
            typeof(TestsController).GetField(theme, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, "default");
        }
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        api.StopAsync().Wait();
        Directory.Delete(Folder, true);
    }
}
