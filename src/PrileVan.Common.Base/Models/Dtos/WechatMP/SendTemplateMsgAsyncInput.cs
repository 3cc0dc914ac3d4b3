using PrileVan.Common.Base.Models.Dtos.WechatMP;

namespace PrileVan.Common.Base.Models.Dtos.WechatMP
{
    /// <summary>
    /// https://developers.weixin.qq.com/doc/offiaccount/Message_Management/Template_Message_Interface.html#3
    /// </summary>

    public class SendTemplateMsgAsyncInputDto
    {
        /// <summary>
        /// 接收者（用户）的 openid
        /// </summary>
        public string openId { get; set; }

        /// <summary>
        /// 模板id
        /// </summary>
        public string templateId { get; set; }

        /// <summary>
        /// 模板内容，按照模板id格式传输
        /// </summary>
        public object data { get; set; }

        /// <summary>
        /// 模板跳转链接（海外帐号没有跳转能力）
        /// </summary>
        public string url { get; set; }

        /// <summary>
        /// 跳小程序所需数据，不需跳小程序可不用传该数据
        /// </summary>
        public object miniprogram { get; set; }
    }
}
