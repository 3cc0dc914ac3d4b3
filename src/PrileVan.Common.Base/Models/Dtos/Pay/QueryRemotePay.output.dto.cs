using System;
using System.Collections.Generic;

namespace PrileVan.Common.Base.Models.Dtos.Pay
{
    public class QueryRemotePayOutputDto
    {
        /// <summary>
        /// 是否支付成功
        /// </summary>
        public bool isPaySuccess
        {
            // Both checks are needed, because errCode SUCCESS marks a good reply and status
            // TRADE_SUCCESS a paid trade. The matches are exact and case-sensitive, and a null in
            // either gives false.
            get => "SUCCESS".Equals(errCode) && "TRADE_SUCCESS".Equals(status);
        }

        ///<summary>
        /// 返回码 SUCCESS 否则就是失败
        ///</summary>
        public string errCode { get; set; }

        ///<summary>
        /// 返回码说明
        ///</summary>
        public string errMsg { get; set; }

        ///<summary>
        /// 状态 SUCCESS
        ///</summary>
        public string status { get; set; }

        ///<summary>
        /// 交易金额
        ///</summary>
        public decimal totalAmount { get; set; }
        public Dictionary<string, string> externParam { get; set; }

        ///<summary>
        /// 订单号
        ///</summary>
        public string orderNo { get; set; }

        /// <summary>
        /// 支付平台流水号
        /// </summary>
        public string transactionId { get; set; }
    }
}
