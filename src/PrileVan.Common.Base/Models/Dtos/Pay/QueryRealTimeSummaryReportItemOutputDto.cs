namespace PrileVan.Common.Base.Models.Dtos.Pay
{
    /// <summary>
    /// 实时交易汇总item出参
    /// </summary>
    public class QueryRealTimeSummaryReportItemOutputDto
    {
        /// <summary>
        /// 交易类型
        /// </summary>
        public string transType { get; set; }

        /// <summary>
        /// 交易笔数
        /// </summary>
        public int transQty { get; set; }

        /// <summary>
        /// 交易金额
        /// </summary>
        public decimal transAmt { get; set; }
    }
}
