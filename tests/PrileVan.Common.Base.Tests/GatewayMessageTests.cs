using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using PrileVan.Common.Base.Models.Dtos.WechatMP;
using PrileVan.Common.Base.Services.Implement;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Exceptions;
using PrileVan.Stubs;
using PrileVan.Stubs.Gateway;
using Xunit;

namespace PrileVan.Common.Base.Tests
{
    public class GatewayMessageTests : TestBase
    {
        private static SendTemplateMsgAsyncInputDto Template(string openId, string templateId = "TPL-1")
            => new() { openId = openId, templateId = templateId, data = new { thing1 = new { value = "已发货" } }, url = "https://erp/o/1" };

        private static IEnumerable<(string Path, JObject Message)> Held(string receiver)
            => CallerHost.Gateway.Messages.Where(m => m.Receiver == receiver).Select(m => (m.Path, m.Message));

        [Fact]
        public async Task WXMPManager_sends_subscribe_and_template_messages_to_the_gateway()
        {
            var manager = Resolve<IWXMPManager>();
            var openId = Unique("open_");

            var subscribe = await manager.SendWxSubscribeMsgAsync("token-1", new SendSubscribeMsgAsyncInputDto { touser = openId, template_id = "SUB-1", page = "pages/index", data = new { } });
            var template = await manager.SendWxTemplateMsgAsync("token-1", Template(openId));

            Assert.True(subscribe.Success);
            Assert.True(template.Success);
            // Subscribe and template messages go to different gateway paths and are recorded in
            // call order.
            Assert.Equal(new[] { "/erpxcx/weixin/sendsubscribe", "/thirdpart/wechat/sendTemplate" }, Held(openId).Select(m => m.Path));
            Assert.Equal("已发货", Held(openId).Last().Message.SelectToken("data.thing1.value")!.Value<string>());

            // A null template id is refused with 模板为空 in the result rather than by an exception.
            var refused = await manager.SendWxTemplateMsgAsync("token-1", Template(openId, templateId: null));
            Assert.False(refused.Success);
            Assert.Equal("模板为空", refused.Message);
        }

        [Fact]
        public async Task ThirdPartManager_sends_a_template_message_through_the_service_gateway()
        {
            var manager = Resolve<IThirdPartManager>();
            var openId = Unique("open_");

            Assert.True((await manager.SendWxTemplateMsgAsync("token-2", Template(openId))).Success);
            // Exactly one message is held for this receiver, on the service gateway path.
            Assert.Equal("/ump/api/thirdpart/wxmp/sendtemplate", Held(openId).Single().Path);
        }

        [Fact]
        public void ServiceGateWayAPIManager_posts_and_gets_through_the_gateway()
        {
            var manager = Resolve<IServiceGateWayAPIManager>();
            var openId = Unique("open_");

            // The typed Post returns the gateway's message id as Data, while the untyped one
            // returns the raw JSON text.
            var posted = manager.Post<string>("ump/api/thirdpart/wxmp/sendtemplate", Template(openId), "token-3");
            Assert.True(posted.Success);
            Assert.Contains("\"Success\":true", manager.Post("ump/api/thirdpart/wxmp/sendtemplate", Template(openId, "TPL-2"), "token-3"));

            // Reads the gateway's message list back by openId, which gives the two posted message
            // ids in order. The path is passed without its leading slash.
            var held = manager.Get<List<JObject>>(ServiceGatewayStandIn.MessagesPath.TrimStart('/'), new { openId }, "token-3");
            Assert.Equal(new[] { posted.Data, Held(openId).Last().Message.Value<string>("msgId") }, held.Data.Select(m => m.Value<string>("msgId")));
            Assert.Contains("TPL-2", manager.Get(ServiceGatewayStandIn.MessagesPath.TrimStart('/'), new { openId }));

            // Built over an empty configuration, the manager has no ServiceGateWayDomain and
            // throws.
            var unconfigured = new ServiceGateWayAPIManager(new ConfigurationBuilder().Build());
            Assert.Equal("ServiceGateWayDomain未配置", Assert.Throws<PrileVanException>(() => unconfigured.Get("x", null)).Message);
        }
    }
}
