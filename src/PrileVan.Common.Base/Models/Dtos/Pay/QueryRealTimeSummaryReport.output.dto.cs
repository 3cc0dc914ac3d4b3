using System.Collections.Generic;

namespace PrileVan.Common.Base.Models.Dtos.Pay
{
    /// <summary>
    /// One summary row per transaction type: transQty is a count and transAmt a decimal total.
    /// </summary>
    public class QueryRealTimeSummaryReportItemDto
    {
        /// <summary>
        /// 支付交易类型
        /// </summary>
        public string transType { get; set; }

        /// <summary>
        /// 支付笔数
        /// </summary>
        public int transQty { get; set; }

        /// <summary>
        /// 支付总金额
        /// </summary>
        public decimal transAmt { get; set; }
    }

    /// <summary>
    /// items is not initialized and stays null until assigned.
    /// </summary>
    public class QueryRealTimeSummaryReportOutputDto
    {
        /// <summary>
        /// 统计汇总
        /// </summary>
        public List<QueryRealTimeSummaryReportItemDto> items { get; set; }

        /// <summary>
        /// 商户号
        /// </summary>
        public string mchntNo { get; set; }

        /// <summary>
        /// 终端编码
        /// </summary>
        public string termNo { get; set; }
    }
}
