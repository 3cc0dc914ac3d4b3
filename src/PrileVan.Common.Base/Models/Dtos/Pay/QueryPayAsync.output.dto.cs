using System;

namespace PrileVan.Common.Base.Models.Dtos.Pay
{
    public class QueryPayAsyncOutputDto
    {
        /// <summary>
        /// Both TRADE_SUCCESS and TRADE_FINISHED count as paid. Calling Equals on the literal keeps
        /// a null orderStatus from throwing.
        /// </summary>
        public bool isPaySuccess
        {
            get => "TRADE_SUCCESS".Equals(orderStatus) || "TRADE_FINISHED".Equals(orderStatus);
        }
        /// <summary>
        /// Only WAIT_BUYER_PAY is pending. TRADE_CLOSED or a null status makes both flags false.
        /// </summary>
        public bool isPayPending
        {
            get => "WAIT_BUYER_PAY".Equals(orderStatus);
        }

        ///<summary>
        /// 支付宝返回的状态 WAIT_BUYER_PAY TRADE_CLOSED TRADE_SUCCESS TRADE_FINISHED
        ///</summary>
        public string orderStatus { get; set; }

        ///<summary>
        /// 支付当前状态
        ///</summary>
        public string queryResCode { get; set; }

        ///<summary>
        /// 商户单号
        ///</summary>
        public string merchantOrderId { get; set; }

        ///<summary>
        /// 订单支付号
        ///</summary>
        public string orderId { get; set; }
    }
}
