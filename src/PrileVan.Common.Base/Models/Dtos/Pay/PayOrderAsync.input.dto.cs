using System.Collections.Generic;

namespace PrileVan.Common.Base.Models.Dtos.Pay
{
    /// <summary>
    /// extend_attributes here takes object values, unlike the string-only dictionaries of the H5
    /// and WeChat inputs. is_wait_pay_result starts as false, so a caller must opt in to waiting
    /// for the pay result.
    /// </summary>
    public class PayOrderAsyncInputDto
    {
        /// <summary>
        /// 支付编码,为AppAccountPayConfig表的配置编码
        /// </summary>
        public string pay_code { get; set; }
        /// <summary>
        /// 支付金额
        /// </summary>
        public decimal pay_amount { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string order_no { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public string scene { get; set; }
        /// <summary>
        /// 来源IP
        /// </summary>
        public string ip { get; set; }
        /// <summary>
        /// 额外参数
        /// </summary>
        public Dictionary<string,object> extend_attributes { get; set; }
        /// <summary>
        /// 是否等待支付结果 
        /// 【这样做的原因是：后续可以对接其它支付渠道，但可能存在只接收支付成功回掉,不主动查询结果的】
        /// </summary>
        public bool is_wait_pay_result { get; set; }
    }
}
