namespace PrileVan.Common.Base.Models.Dtos.Pay
{
    /// <summary>
    /// Identifiers and app_key a payment channel needs for one merchant and terminal; none has a
    /// default, so unset values are null.
    /// </summary>
    public class PaySettingDto
    {
        /// <summary>
        /// appid
        /// </summary>
        public string app_id { get; set; }
        /// <summary>
        /// appKey
        /// </summary>
        public string app_key { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>
        public string merchant_code { get; set; }
        /// <summary>
        /// 终端号
        /// </summary>
        public string terminal_code { get; set; }
        /// <summary>
        /// 支付来源
        /// </summary>
        public string source_no { get; set; }
    }
}
