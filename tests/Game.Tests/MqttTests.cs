/*
 * An MQTTnet 5 broker runs inside the test process on a free loopback port. The extern alias
 * reaches that library's types through mqtt5:: and the short names Server and V5. Broker records
 * every published message and whether any client has subscribed. Tests point the game's MQTT port
 * at the broker through the API data, then inject commands on the commands topic plus the machine
 * MAC. They read the game's answers from the response topic and check the lock state, the quit
 * request and the connection watchdog.
 */
extern alias mqtt5;

using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using static TestGame;
using Server = mqtt5::MQTTnet.Server;
using V5 = mqtt5::MQTTnet;

/// <summary>An MQTTnet 5 broker hosted in the test, recording what is published on it.</summary>
public sealed class Broker : IDisposable
{
    public readonly int Port;
    public readonly ConcurrentQueue<(string Topic, string Payload)> Published = new ConcurrentQueue<(string, string)>();
    public volatile bool Subscribed;
    private readonly Server.MqttServer server;

    public Broker()
    {
        // Binding port 0 makes the system choose a free port. The listener is stopped at once so
        // the broker can bind that same port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        server = new Server.MqttServerFactory().CreateMqttServer(new Server.MqttServerOptionsBuilder().WithDefaultEndpoint().WithDefaultEndpointPort(Port).Build());
        server.InterceptingPublishAsync += e =>
        {
            // The payload arrives as a byte sequence, which is copied to an array and decoded as
            // UTF-8 before it is queued.
            Published.Enqueue((e.ApplicationMessage.Topic, System.Text.Encoding.UTF8.GetString(System.Buffers.BuffersExtensions.ToArray(e.ApplicationMessage.Payload))));
            return Task.CompletedTask;
        };
        // Any client's subscription sets the flag. It is volatile because the broker raises this
        // event on its own threads while the test thread polls the flag.
        server.ClientSubscribedTopicAsync += e => { Subscribed = true; return Task.CompletedTask; };
    }

    public Broker Start()
    {
        // Start blocks until the broker listens and returns the broker itself, so that new
        // Broker().Start() works inside a using statement.
        server.StartAsync().Wait();
        return this;
    }

    public void Send(string topic, string payload)
    {
        var message = new V5.MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(payload).Build();
        // The message is delivered as if the client "backoffice" had published it, so no second
        // client connection is needed.
        server.InjectApplicationMessage(new Server.InjectedMqttApplicationMessage(message) { SenderClientId = "backoffice" }).Wait();
    }

    /// <summary>
    /// Only payloads on this machine's response topic are parsed. The last one with the given
    /// IdCommand wins, and none gives the default, which the tests check against null.
    /// </summary>
    public Command Response(string id) => Published.Where(p => p.Topic == "slots/vfr/response/" + MachineMac)
        .Select(p => Command.Deserialize(p.Payload)).LastOrDefault(c => c.IdCommand == id);

    public void Stop() => server.StopAsync(new Server.MqttServerStopOptions()).Wait();

    public void Dispose() => server.Dispose();
}

/// <summary>Remote commands, the game update and the connection watchdog.</summary>
public class MqttTests
{
    private static TestGame Connected(Broker broker)
    {
        // Started runs with the broker's port written into the API's mqtt settings, so the game
        // connects to this broker.
        var game = Started(data => data["mqtt"]["mqttServerPort"] = broker.Port);
        Assert.True(RunUntil(() => broker.Subscribed, 30), "subscribed");
        // The pause is in real time, not game time, and comes after the subscription event and
        // before any command is sent.
        System.Threading.Thread.Sleep(200);
        return game;
    }

    /// <summary>
    /// CommandType 2 is the lock command, where parameter "1" locks and "0" unlocks. For example,
    /// Lock("7", "1") gives {"IdCommand":"7","CommandType":2,"Parameters":["1"]}.
    /// </summary>
    private static string Lock(string id, string parameter) => $"{{\"IdCommand\":\"{id}\",\"CommandType\":2,\"Parameters\":[\"{parameter}\"]}}";

    [Fact]
    public void Commands_WithCredentialsFromTheApi_LockAndUnlockTheSlot_AndAnswerOnTheResponseTopic()
    {
        using var broker = new Broker().Start();
        using var game = Connected(broker);
        Assert.Equal(3600, Settings.ConnectionTimeout);
        Assert.True(PlayerPrefs.HasKey(MqttSettings.PlayerPrefsKey));
        var topic = Env.COMMANDS_MQTT_TOPIC + MachineMac;

        broker.Send(topic, Lock("7", "1"));
        Assert.True(RunUntil(() => broker.Response("7") != null, 30));
        Assert.Equal(CommandType.OK, broker.Response("7").CommandType);
        Assert.True(States.IsLocked);
        Assert.Equal(LockReason.AdminRequest, States.LockReason);
        // A command lock sends the game back to the Loading scene with its own message.
        Assert.True(RunUntil(() => SceneLoaded("Loading") && Text("ErrorMessage") == "Bloqueado por comando", 2));

        broker.Send(topic, Lock("8", "0"));
        Assert.True(RunUntil(() => broker.Response("8") != null, 30));
        Assert.Equal(CommandType.OK, broker.Response("8").CommandType);
        Assert.False(States.IsLocked);
        Assert.False(SceneLoaded("Loading"));

        // The command type may also arrive as the string "LOCK" instead of the number 2.
        broker.Send(topic, "{\"IdCommand\":\"10\",\"CommandType\":\"LOCK\",\"Parameters\":[\"1\"]}");
        Assert.True(RunUntil(() => broker.Response("10") != null, 30));
        Assert.Equal(CommandType.OK, broker.Response("10").CommandType);
        Assert.True(States.IsLocked);
    }

    /// <summary>
    /// The rows are a missing parameter, an unknown parameter, a lock while already locked, an
    /// unlock while unlocked, and an unknown command type. Each must be answered with ERROR and a
    /// non-empty reason, and must leave the lock state as it was.
    /// </summary>
    [Theory]
    [InlineData("{\"IdCommand\":\"9\",\"CommandType\":2,\"Parameters\":[]}", false)]
    [InlineData("{\"IdCommand\":\"9\",\"CommandType\":2,\"Parameters\":[\"2\"]}", false)]
    [InlineData("{\"IdCommand\":\"9\",\"CommandType\":2,\"Parameters\":[\"1\"]}", true)]
    [InlineData("{\"IdCommand\":\"9\",\"CommandType\":2,\"Parameters\":[\"0\"]}", false)]
    [InlineData("{\"IdCommand\":\"9\",\"CommandType\":9}", false)]
    public void Commands_AnswerError_ForAMissingOrBadParameter_ALockInPlace_OrAnUnknownCommand(string command, bool locked)
    {
        using var broker = new Broker().Start();
        using var game = Connected(broker);
        States.IsLocked = locked;
        States.LockReason = LockReason.AdminRequest;

        broker.Send(Env.COMMANDS_MQTT_TOPIC + MachineMac, command);
        Assert.True(RunUntil(() => broker.Response("9") != null, 30));
        Assert.Equal(CommandType.ERROR, broker.Response("9").CommandType);
        Assert.NotEmpty(broker.Response("9").Parameters);
        Assert.Equal(locked, States.IsLocked);
    }

    [Fact]
    public void GameUpdate_StartsTheUpdaterAndQuits()
    {
        using var broker = new Broker().Start();
        using var game = Connected(broker);
        // CommandType 3 starts the updater.
        broker.Send(Env.COMMANDS_MQTT_TOPIC + MachineMac, "{\"IdCommand\":\"5\",\"CommandType\":3}");
        // Quit must not come within 2 s but must come within the 5 s after that, so the game waits
        // before quitting.
        Assert.False(RunUntil(() => EngineLoop.QuitRequested, 2));
        Assert.True(RunUntil(() => EngineLoop.QuitRequested, 5));
    }

    [Fact]
    public void Watchdog_LocksAfterTheConnectionTimeout_AndUnlocksOnReconnection()
    {
        using var broker = new Broker();
        using var game = Started(data => { data["mqtt"]["mqttServerPort"] = broker.Port; data["mqtt"]["mqttTimeout"] = 20; });
        Assert.True(RunUntil(() => States.IsLocked, 40));
        Assert.Equal(LockReason.ConnectionTimeout, States.LockReason);
        Assert.True(RunUntil(() => Text("ErrorMessage") == "Sin conexión al servidor. Intentando reconectar...", 2));
        // A fresh client must fail to connect, which confirms that the lock comes from a broker
        // that is really down.
        Assert.ThrowsAny<Exception>(() => new MqttNetClient().ConnectAsync(new MqttSettings { Broker = "127.0.0.1", Port = broker.Port, ClientId = "probe" }).Wait());

        broker.Start();
        // Once the broker is up, the watchdog must both reconnect and lift its own connection
        // lock.
        Assert.True(RunUntil(() => !States.IsLocked, 120));
        Assert.True(MqttNetService.Instance.IsConnected);
    }

    [Fact]
    public void Watchdog_LeavesAnAdminLock_WhenTheConnectionComesUp()
    {
        using var broker = new Broker().Start();
        // The test builds a TestGame instead of calling Started, so it can set the admin lock
        // before the first connection is made.
        using var game = new TestGame(data => data["mqtt"]["mqttServerPort"] = broker.Port);
        States.IsLocked = true;
        States.LockReason = LockReason.AdminRequest;
        Assert.True(RunUntil(() => MqttNetService.Instance.IsConnected, 30));
        Run(12);
        Assert.True(States.IsLocked);

        // Nor when the connection drops for a moment and comes back.
        broker.Stop();
        Run(6);
        broker.Start();
        Assert.True(RunUntil(() => MqttNetService.Instance.IsConnected, 60));
        Run(12);
        // The reason is checked along with the lock, so a watchdog that relocked with its own
        // reason would still fail the test.
        Assert.Equal((true, LockReason.AdminRequest), (States.IsLocked, States.LockReason));
    }

    [Fact]
    public void Watchdog_StopMonitoring_NeverLocks()
    {
        using var broker = new Broker();
        // The broker never starts and the timeout is 10 s, so running 30 s would pass the timeout
        // several times if monitoring were still active.
        using var game = Started(data => { data["mqtt"]["mqttServerPort"] = broker.Port; data["mqtt"]["mqttTimeout"] = 10; });
        ConnectionMonitor.Instance.StopMonitoring();
        Run(30);
        Assert.False(States.IsLocked);
    }
}
