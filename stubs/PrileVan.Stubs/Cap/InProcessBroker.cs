// Stand-in for CAP's message broker: an in-process transport. A message sent to a topic is handed, with its
// Group header set, to every consumer group subscribed to that topic; a topic nobody subscribed to is dropped.
using System.Collections.Concurrent;
using System.Threading.Channels;
using DotNetCore.CAP;
using DotNetCore.CAP.Messages;
using DotNetCore.CAP.Transport;
using Microsoft.Extensions.DependencyInjection;

namespace PrileVan.Stubs.Cap
{
    public class InProcessBroker
    {
        public static readonly BrokerAddress Address = new("InProcess", "in-process");

        private readonly ConcurrentDictionary<string, (HashSet<string> Topics, Channel<TransportMessage> Queue)> _groups = new();

        public Channel<TransportMessage> Subscribe(string group, IEnumerable<string> topics)
        {
            var entry = _groups.GetOrAdd(group, _ => (new HashSet<string>(), Channel.CreateUnbounded<TransportMessage>()));
            lock (entry.Topics) entry.Topics.UnionWith(topics);
            return entry.Queue;
        }

        public void Send(TransportMessage message)
        {
            foreach (var (group, entry) in _groups)
            {
                bool subscribed;
                lock (entry.Topics) subscribed = entry.Topics.Contains(message.GetName());
                if (!subscribed) continue;
                var headers = new Dictionary<string, string>(message.Headers) { [Headers.Group] = group };
                entry.Queue.Writer.TryWrite(new TransportMessage(headers, message.Body.ToArray()));
            }
        }
    }

    public class InProcessTransport(InProcessBroker broker) : ITransport
    {
        public BrokerAddress BrokerAddress => InProcessBroker.Address;

        public Task<OperateResult> SendAsync(TransportMessage message)
        {
            broker.Send(message);
            return Task.FromResult(OperateResult.Success);
        }
    }

    public class InProcessConsumerClientFactory(InProcessBroker broker) : IConsumerClientFactory
    {
        public Task<IConsumerClient> CreateAsync(string groupName, byte groupConcurrent)
            => Task.FromResult<IConsumerClient>(new InProcessConsumerClient(broker, groupName));
    }

    public class InProcessConsumerClient(InProcessBroker broker, string group) : IConsumerClient
    {
        private Channel<TransportMessage> _queue;

        public BrokerAddress BrokerAddress => InProcessBroker.Address;
        public Func<TransportMessage, object, Task> OnMessageCallback { get; set; }
        public Action<LogMessageEventArgs> OnLogCallback { get; set; }

        public Task<ICollection<string>> FetchTopicsAsync(IEnumerable<string> topicNames) => Task.FromResult<ICollection<string>>(topicNames.ToList());

        public Task SubscribeAsync(IEnumerable<string> topics)
        {
            _queue = broker.Subscribe(group, topics);
            return Task.CompletedTask;
        }

        public async Task ListeningAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            _queue ??= broker.Subscribe(group, Array.Empty<string>());
            try
            {
                await foreach (var message in _queue.Reader.ReadAllAsync(cancellationToken))
                {
                    await OnMessageCallback(message, null);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Commit and reject do nothing here, whereas CAP's broker-backed consumer clients
        /// acknowledge or reject the delivery with their broker. A message read from the channel is
        /// already gone, so a rejected one is not delivered again.
        /// </summary>
        public Task CommitAsync(object sender) => Task.CompletedTask;
        public Task RejectAsync(object sender) => Task.CompletedTask;
        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }

    public class InProcessBrokerOptionsExtension : ICapOptionsExtension
    {
        public void AddServices(IServiceCollection services)
        {
            services.AddSingleton(new CapMessageQueueMakerService("InProcess"));
            services.AddSingleton<InProcessBroker>();
            services.AddSingleton<ITransport, InProcessTransport>();
            services.AddSingleton<IConsumerClientFactory, InProcessConsumerClientFactory>();
        }
    }

    public static class InProcessBrokerCapOptionsExtensions
    {
        public static CapOptions UseInProcessBroker(this CapOptions options)
        {
            options.RegisterExtension(new InProcessBrokerOptionsExtension());
            return options;
        }
    }
}
