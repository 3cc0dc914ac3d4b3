/*
 * Drives the managers that publish through CAP and reads the results back from CapConsumer. Its
 * received queue is shared by every test, so each case filters by a random or unique id. Template
 * cases first store their configuration in tb_sys_config_param under TemplateKey. The push case
 * also looks up the data kept in redis under the flag each message carries.
 */
using System.Text.Json;
using PrileVan.Common.Base.Models;
using PrileVan.Common.Base.Models.Dtos.Member;
using PrileVan.Common.Base.Models.Dtos.WechatMP;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Exceptions;
using Xunit;

namespace PrileVan.Common.Base.Tests
{
    public class CapMessageTests : TestBase
    {
        private const string TemplateKey = "wx_template_msg_业务变更通知";

        /// <summary>
        /// Configuration JSON whose dataFormat is itself a JSON string with {{thing}}, {{thing2}}
        /// and {{time3}} placeholders. The dataRule lengthLimit of [4,6] is expected to clip the
        /// first and second fields to 4 and 6 characters.
        /// </summary>
        private const string TemplateConfig = "{\"templateId\":\"TPL-BIZ\",\"dataFormat\":\"{\\\"thing1\\\":{\\\"value\\\":\\\"{{thing}}\\\"},\\\"thing2\\\":{\\\"value\\\":\\\"{{thing2}}\\\"},\\\"time3\\\":{\\\"value\\\":\\\"{{time3}}\\\"}}\",\"dataRule\":\"{\\\"lengthLimit\\\":[4,6]}\"}";

        private void SetTemplateConfig(string value)
        {
            // Deleting first keeps a single row for the key and lets null mean that no
            // configuration exists.
            Sql("DELETE FROM tb_sys_config_param WHERE config_key=@key", new { key = TemplateKey });
            if (value != null) Sql("INSERT INTO tb_sys_config_param(config_key,config_value) VALUES(@key,@value)", new { key = TemplateKey, value });
        }

        [Fact]
        public async Task SendSysBizMsg_publishes_once_within_30_seconds()
        {
            var manager = Resolve<ISysBizMsgManager>();
            // A random biz id keeps messages from earlier runs, still in the shared queue, from
            // matching.
            var bizId = Random.Shared.NextInt64(1, long.MaxValue);

            manager.SendSysBizMsg(EnumSysBizMsgType.公告需回复, bizId, "请回复");
            manager.SendSysBizMsg(EnumSysBizMsgType.公告需回复, bizId, "请回复");

            bool Match(JsonElement m) => m.GetProperty("bizId").GetInt64() == bizId;
            await CapConsumer.WaitFor("sys.biz.msg.generate", Match);
            // After the first message arrives, this pause gives a second publish of the repeated
            // call time to show up before Assert.Single counts them.
            await Task.Delay(1000);
            var message = Assert.Single(await CapConsumer.WaitFor("sys.biz.msg.generate", Match));
            Assert.Equal((int)EnumSysBizMsgType.公告需回复, message.GetProperty("type").GetInt32());
            Assert.Equal("请回复", message.GetProperty("content").GetString());
        }

        [Fact]
        public void GetBizChangeTemplateMsgData_fills_and_clips_the_configured_template()
        {
            var manager = Resolve<IWXMPManager>();
            SetTemplateConfig(null);
            Assert.Equal("模板消息配置为空", Assert.Throws<PrileVanException>(() => manager.GetBizChangeTemplateMsgData("已支付", "OPEN1", "t", "c", null, null, null)).Message);
            SetTemplateConfig(TemplateConfig);

            var data = manager.GetBizChangeTemplateMsgData("已支付", "OPEN1", "订单已经支付", "您的订单已支付成功", "https://u", null, null);

            Assert.Equal("TPL-BIZ", data.templateId);
            Assert.Equal("OPEN1", data.openId);
            // data.data is a plain object, so it is serialized with Newtonsoft and reparsed to
            // read its fields.
            var json = JsonDocument.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(data.data)).RootElement;
            // Clipping at work: 订单已经支付 keeps its first 4 characters and 您的订单已支付成功 keeps its first
            // 6.
            Assert.Equal("订单已经", json.GetProperty("thing1").GetProperty("value").GetString());
            Assert.Equal("您的订单已支", json.GetProperty("thing2").GetProperty("value").GetString());
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), json.GetProperty("time3").GetProperty("value").GetString()[..10]);
            Assert.Null(data.miniprogram);
            // Giving an app id and a page builds the miniprogram part; an empty openId on the next
            // line is refused.
            Assert.NotNull(manager.GetBizChangeTemplateMsgData("已支付", "OPEN1", "t", "c", null, "wxapp", "pages/index").miniprogram);
            Assert.Throws<PrileVanException>(() => manager.GetBizChangeTemplateMsgData("已支付", "", "t", "c", null, null, null));

            // no length limit in the rule, quotes and backslashes in the text
            SetTemplateConfig(TemplateConfig.Replace("\\\"lengthLimit\\\":[4,6]", ""));
            // With lengthLimit removed the rule is an empty object, so nothing is clipped. The
            // quotes and the backslash must survive substitution into the dataFormat JSON.
            var unclipped = manager.GetBizChangeTemplateMsgData("已支付", "OPEN1", "他说\"好\"", "C:\\单据", null, null, null);
            json = JsonDocument.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(unclipped.data)).RootElement;
            Assert.Equal("他说\"好\"", json.GetProperty("thing1").GetProperty("value").GetString());
            Assert.Equal("C:\\单据", json.GetProperty("thing2").GetProperty("value").GetString());
            Assert.Equal(3, json.EnumerateObject().Count());
        }

        [Fact]
        public async Task PushBizChangeTemplateMsg_keeps_the_data_in_redis_and_publishes_once()
        {
            var manager = Resolve<IWXMPManager>();
            SetTemplateConfig(TemplateConfig);
            var title = Unique("退款");

            Assert.True(manager.PushBizChangeTemplateMsg("已退款", "OPEN2", title, "退款成功"));
            // The same category, openId and title a second time returns false, and an empty
            // category is refused too.
            Assert.False(manager.PushBizChangeTemplateMsg("已退款", "OPEN2", title, "退款成功"));
            Assert.False(manager.PushBizChangeTemplateMsg("", "OPEN2", Unique("退款"), "退款成功"));

            // Only the title's first four characters are matched, because lengthLimit clips thing1
            // to 4. The redis key is push_wxmp_template_msg_data: plus the message's flag.
            var published = await CapConsumer.WaitFor("push.template.msg", m => RedisHelper.Get<SendTemplateMsgAsyncInputDto>("push_wxmp_template_msg_data:" + m.GetProperty("flag").GetString())?.data?.ToString()?.Contains(title[..4]) == true);
            var message = Assert.Single(published);
            Assert.Equal("已退款", message.GetProperty("msgCate").GetString());
            var kept = RedisHelper.Get<SendTemplateMsgAsyncInputDto>("push_wxmp_template_msg_data:" + message.GetProperty("flag").GetString());
            Assert.Equal("OPEN2", kept.openId);
        }

        [Fact]
        public async Task UpdateMbrACAccount_and_a_notified_spend_publish_the_card_change()
        {
            var manager = Resolve<IMemberManager>();
            var userId = Random.Shared.NextInt64(1_000_000, 1_000_000_000);
            Sql("INSERT INTO tb_mbr_card_user(user_id,balance) VALUES(@userId,100)", new { userId });

            // Type 4 with 77 as the last argument is expected to publish to_user_id 77, amount
            // 12.5 and order_no NO-1.
            manager.UpdateMbrACAccount(4, userId, 12.5m, "NO-1", "转账", 77);
            manager.EWalletChangeBalanceV2(new EwalletBalanceChangeInputDto { user_id = userId, trade_type = -1, pay_amount = 30, trade_source = 1, biz_no = "NO-2", remarks = "消费" });

            // Waits for at least two messages for this random user, one from each call.
            var messages = await CapConsumer.WaitFor("account.storevaluecard.change", m => m.GetProperty("user_id").GetInt64() == userId, 2);
            Assert.Equal(2, messages.Count);
            var transfer = messages.Single(m => m.GetProperty("type").GetInt32() == 4);
            Assert.Equal(77, transfer.GetProperty("to_user_id").GetInt64());
            Assert.Equal(12.5m, transfer.GetProperty("amount").GetDecimal());
            Assert.Equal("NO-1", transfer.GetProperty("order_no").GetString());
            var spend = messages.Single(m => m.GetProperty("type").GetInt32() == 2);
            // trade_type -1 with pay_amount 30 is expected to publish type 2 with the amount
            // negated to -30.
            Assert.Equal(-30m, spend.GetProperty("amount").GetDecimal());
            Assert.Equal("消费", spend.GetProperty("remark").GetString());
        }
    }
}
