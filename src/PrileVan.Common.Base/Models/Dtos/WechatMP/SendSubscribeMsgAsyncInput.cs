using PrileVan.Common.Base.Models.Dtos.WechatMP;

namespace PrileVan.Common.Base.Models.Dtos.WechatMP
{
    /// <summary>
    /// https://developers.weixin.qq.com/miniprogram/dev/OpenApiDoc/mp-message-management/subscribe-message/sendMessage.html
    /// </summary>
    public class SendSubscribeMsgAsyncInputDto
    {
        /// <summary>
        /// 接收者（用户）的 openid
        /// </summary>
        public string touser { get; set; }

        /// <summary>
        /// 所需下发的订阅模板id
        /// </summary>
        public string template_id { get; set; }

        /// <summary>
        /// 点击模板卡片后的跳转页面，仅限本小程序内的页面。支持带参数,（示例index?foo=bar）。该字段不填则模板无跳转
        /// </summary>
        public string page { get; set; }
        /// <summary>
        /// Defaults to an empty string rather than null, so the field is still written by
        /// serializers that drop nulls.
        /// </summary>
        public string miniprogram_state { get; set; } = "";
        /// <summary>
        /// Defaults to zh_CN, so callers set it only for another language.
        /// </summary>
        public string lang { get; set; } = "zh_CN";

        /// <summary>
        /// 模板内容，格式形如 { "key1": { "value": any }, "key2": { "value": any } }
        /// </summary>
        public object data { get; set; }
    }
}
