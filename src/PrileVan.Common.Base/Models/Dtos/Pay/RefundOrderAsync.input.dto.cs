namespace PrileVan.Common.Base.Models.Dtos.Pay
{
    /// <summary>
    /// All four fields are required, yet none has a default: strings start null and refund_amount
    /// starts at 0.
    /// </summary>
    public class RefundOrderAsyncInputDto
    {
        /// <summary>
        /// 原订单编号 必填
        /// </summary>
        public string order_no { get; set; }
        /// <summary>
        /// 退款单号 必填
        /// </summary>
        public string refund_no { get; set; }
        /// <summary>
        /// 退款金额 必填
        /// </summary>
        public decimal refund_amount { get; set; }
        /// <summary>
        /// 退款说明 必填
        /// </summary>
        public string refund_remark { get; set; }
    }
}
