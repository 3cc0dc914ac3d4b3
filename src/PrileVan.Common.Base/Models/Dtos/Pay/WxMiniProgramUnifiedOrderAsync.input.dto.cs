using System.Collections.Generic;

namespace PrileVan.Common.Base.Models.Dtos.Pay
{
    /// <summary>
    /// Unlike the JSAPI input this carries no return_url. open_id is required, and
    /// extend_attributes takes string values only.
    /// </summary>
    public class WxMiniProgramUnifiedOrderAsyncInputDto
    {      
        /// <summary>
        /// 订单号
        /// </summary>
        public string order_no { get; set; }
        /// <summary>
        /// 支付金额
        /// </summary>
        public decimal pay_amount { get; set; }
        /// <summary>
        /// appid
        /// </summary>
        public string app_id { get; set; }
        /// <summary>
        /// 用户的openid 必填
        /// </summary>
        public string open_id { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }

        /// <summary>
        /// 异步通知地址
        /// </summary>
        public string notify_url { get; set; }


        /// <summary>
        /// 额外参数
        /// </summary>
        public Dictionary<string, string> extend_attributes { get; set; }
       
    }
}
