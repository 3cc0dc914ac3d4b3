namespace PrileVan.Common.Base.Models.Dtos.EWallet
{
    /// <summary>
    /// 钱包交易入参
    /// </summary>
    public class EwalletProcessingInputDto
    {
        /// <summary>
        /// 用户Id
        /// </summary>
        public long user_id { get; set; }
        /// <summary>
        /// 店铺Id
        /// </summary>
        public long store_id { get; set; }
        /// <summary>
        /// 业务编号
        /// </summary>
        public string biz_no { get; set; }
        /// <summary>
        /// 业务Id
        /// </summary>
        public long biz_id { get; set; }
        /// <summary>
        /// 业务类型 PrileVan.Common.Base.Enums.Finance.FundsBizTypeEnum
        /// </summary>
        public int biz_type { get; set; }
        /// <summary>
        /// 交易来源  PrileVan.Common.Base.Enums.Finance.TradeSourceEnum
        /// </summary>
        public int trade_source { get; set; }
        /// <summary>
        /// 交易编号
        /// </summary>
        public string trade_no { get; set; }
        /// <summary>
        /// 交易类型 PrileVan.Common.Base.Enums.Finance.TradeTypeEnum
        /// </summary>
        public int trade_type { get; set; }
        /// <summary>
        /// 支付金额
        /// </summary>
        public int pay_amount { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remarks { get; set; }
    }
}
