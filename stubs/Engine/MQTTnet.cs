// Stand-in for the MQTTnet 2.x client surface that the game calls, handed on to the served MQTTnet 5
// (referenced under the alias mqtt5, so that only these 2.x names are visible to the game).
extern alias mqtt5;

using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MQTTnet.Client;
using V5 = mqtt5::MQTTnet;

namespace MQTTnet.Exceptions
{
    public class MqttCommunicationException : Exception
    {
        public MqttCommunicationException(Exception innerException) : base(innerException.Message, innerException) { }
    }
}

namespace MQTTnet
{
    /// <summary>
    /// Carries no Retain or QualityOfServiceLevel property, unlike the 2.x class; only the
    /// exactly-once flag is passed on, so messages sent through this stub are never retained.
    /// </summary>
    public class MqttApplicationMessage
    {
        public string Topic { get; set; }
        public byte[] Payload { get; set; }
        internal bool ExactlyOnce { get; set; }
    }

    public class MqttApplicationMessageReceivedEventArgs : EventArgs
    {
        public MqttApplicationMessageReceivedEventArgs(string clientId, MqttApplicationMessage applicationMessage)
        {
            ClientId = clientId;
            ApplicationMessage = applicationMessage;
        }

        public string ClientId { get; }
        public MqttApplicationMessage ApplicationMessage { get; }
    }

    public class MqttApplicationMessageBuilder
    {
        private readonly MqttApplicationMessage message = new MqttApplicationMessage();
        public MqttApplicationMessageBuilder WithTopic(string topic) { message.Topic = topic; return this; }
        public MqttApplicationMessageBuilder WithPayload(string payload) { message.Payload = System.Text.Encoding.UTF8.GetBytes(payload ?? ""); return this; }
        public MqttApplicationMessageBuilder WithExactlyOnceQoS() { message.ExactlyOnce = true; return this; }
        public MqttApplicationMessage Build() => message;
    }

    /// <summary>
    /// Holds only a topic, with no QualityOfServiceLevel as in 2.x, so every subscription made
    /// through SubscribeAsync uses MQTTnet 5's default of at most once.
    /// </summary>
    public class TopicFilter
    {
        public string Topic { get; set; }
    }

    public class TopicFilterBuilder
    {
        private readonly TopicFilter filter = new TopicFilter();
        public TopicFilterBuilder WithTopic(string topic) { filter.Topic = topic; return this; }
        public TopicFilter Build() => filter;
    }

    public class MqttFactory
    {
        public IMqttClient CreateMqttClient() => new MqttClientAdapter(new V5.MqttClientFactory().CreateMqttClient());
    }
}

namespace MQTTnet.Client
{
    public class MqttClientConnectedEventArgs : EventArgs { }
    /// <summary>
    /// Empty in this stub; the 2.x class also carries ClientWasConnected and the Exception that
    /// caused the disconnect.
    /// </summary>
    public class MqttClientDisconnectedEventArgs : EventArgs { }

    public interface IMqttClientOptions { }

    public interface IMqttClient
    {
        event EventHandler<MqttClientConnectedEventArgs> Connected;
        event EventHandler<MqttClientDisconnectedEventArgs> Disconnected;
        event EventHandler<MqttApplicationMessageReceivedEventArgs> ApplicationMessageReceived;
        bool IsConnected { get; }
        Task ConnectAsync(IMqttClientOptions options);
        Task DisconnectAsync();
        Task PublishAsync(MqttApplicationMessage applicationMessage);
        Task SubscribeAsync(params TopicFilter[] topicFilters);
    }

    public class MqttClientOptionsBuilder
    {
        private readonly V5.MqttClientOptionsBuilder builder = new V5.MqttClientOptionsBuilder();
        public MqttClientOptionsBuilder WithTcpServer(string server, int? port = null) { builder.WithTcpServer(server, port); return this; }
        public MqttClientOptionsBuilder WithClientId(string clientId) { builder.WithClientId(clientId); return this; }
        public MqttClientOptionsBuilder WithCredentials(string username, string password) { builder.WithCredentials(username, password); return this; }
        public MqttClientOptionsBuilder WithKeepAlivePeriod(TimeSpan value) { builder.WithKeepAlivePeriod(value); return this; }
        public MqttClientOptionsBuilder WithCommunicationTimeout(TimeSpan value) { builder.WithTimeout(value); return this; }
        public IMqttClientOptions Build() => new Options { Value = builder.Build() };

        internal sealed class Options : IMqttClientOptions
        {
            public V5.MqttClientOptions Value;
        }
    }

    /// <summary>The 2.x client interface over an MQTTnet 5 client; a failed connect raises Disconnected, as 2.x did.</summary>
    internal sealed class MqttClientAdapter : IMqttClient
    {
        private readonly V5.IMqttClient client;

        public MqttClientAdapter(V5.IMqttClient client)
        {
            this.client = client;
            client.ConnectedAsync += e => { Connected?.Invoke(this, new MqttClientConnectedEventArgs()); return Task.CompletedTask; };
            client.DisconnectedAsync += e =>
            {
                if (e.ClientWasConnected) Disconnected?.Invoke(this, new MqttClientDisconnectedEventArgs());
                return Task.CompletedTask;
            };
            client.ApplicationMessageReceivedAsync += e =>
            {
                var message = new MqttApplicationMessage { Topic = e.ApplicationMessage.Topic, Payload = e.ApplicationMessage.Payload.ToArray() };
                ApplicationMessageReceived?.Invoke(this, new MqttApplicationMessageReceivedEventArgs(e.ClientId, message));
                return Task.CompletedTask;
            };
        }

        public event EventHandler<MqttClientConnectedEventArgs> Connected;
        public event EventHandler<MqttClientDisconnectedEventArgs> Disconnected;
        public event EventHandler<MqttApplicationMessageReceivedEventArgs> ApplicationMessageReceived;

        public bool IsConnected => client.IsConnected;

        public async Task ConnectAsync(IMqttClientOptions options)
        {
            try
            {
                await client.ConnectAsync(((MqttClientOptionsBuilder.Options)options).Value);
            }
            catch (Exception ex)
            {
                Disconnected?.Invoke(this, new MqttClientDisconnectedEventArgs());
                throw new Exceptions.MqttCommunicationException(ex);
            }
        }

        public Task DisconnectAsync() => client.DisconnectAsync(new V5.MqttClientDisconnectOptionsBuilder().Build());

        public Task PublishAsync(MqttApplicationMessage applicationMessage)
        {
            var message = new V5.MqttApplicationMessageBuilder()
                .WithTopic(applicationMessage.Topic)
                .WithPayload(applicationMessage.Payload)
                .WithQualityOfServiceLevel(applicationMessage.ExactlyOnce ? V5.Protocol.MqttQualityOfServiceLevel.ExactlyOnce : V5.Protocol.MqttQualityOfServiceLevel.AtMostOnce)
                .Build();
            return client.PublishAsync(message);
        }

        public Task SubscribeAsync(params TopicFilter[] topicFilters)
        {
            var builder = new V5.MqttClientSubscribeOptionsBuilder();
            foreach (var filter in topicFilters) builder.WithTopicFilter(filter.Topic);
            return client.SubscribeAsync(builder.Build());
        }
    }
}
