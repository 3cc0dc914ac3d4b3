using System.Collections.Concurrent;
using System.Text.Json;
using DotNetCore.CAP;

namespace PrileVan.Common.Base.Tests
{
    /// <summary>
    /// The caller's subscriber: keeps what CAP delivers on the library's topics.
    /// </summary>
    public class CapConsumer : ICapSubscribe
    {
        /// <summary>
        /// This queue is static so deliveries to any subscriber instance are kept. It is shared by
        /// every test, so callers must filter with their own match.
        /// </summary>
        private static readonly ConcurrentQueue<(string Topic, JsonElement Body)> Received = new();

        [CapSubscribe("sys.biz.msg.generate")]
        public void OnSysBizMsg(JsonElement body) => Received.Enqueue(("sys.biz.msg.generate", body));

        [CapSubscribe("push.template.msg")]
        public void OnTemplateMsg(JsonElement body) => Received.Enqueue(("push.template.msg", body));

        [CapSubscribe("account.storevaluecard.change")]
        public void OnStoreValueCardChange(JsonElement body) => Received.Enqueue(("account.storevaluecard.change", body));

        /// <summary>The messages of a topic that match, waiting up to ten seconds for at least one.</summary>
        public static async Task<List<JsonElement>> WaitFor(string topic, Func<JsonElement, bool> match, int atLeast = 1)
        {
            // 100 polls × 100 ms gives the ten-second wait.
            for (var i = 0; i < 100; i++)
            {
                var found = Received.Where(x => x.Topic == topic && match(x.Body)).Select(x => x.Body).ToList();
                if (found.Count >= atLeast) return found;
                await Task.Delay(100);
            }
            // After the timeout this may return fewer than atLeast, so callers still check the
            // count themselves.
            return Received.Where(x => x.Topic == topic && match(x.Body)).Select(x => x.Body).ToList();
        }
    }
}
