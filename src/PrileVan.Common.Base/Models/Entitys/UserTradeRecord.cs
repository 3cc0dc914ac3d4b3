using PrileVan.Core.Entity;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrileVan.Common.Base.Models.Entitys
{
    //用户交易流水明细
    //记录支付订单的交易流水，和跟踪支付订单的支付状态变动信息
    [Serializable]
    [Table("tb_user_trade_record")]
    public class UserTradeRecord : EntityBase
    {
        /// <summary>
        /// 用户Id
        /// </summary>
        public long user_id { get; set; }
        /// <summary>
        /// 资金流水Id
        /// </summary>
        public long flow_id { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string order_no { get; set; }
        /// <summary>
        /// 交易流水号
        /// </summary>
        public string serial_no { get; set; }
        /// <summary>
        /// 交易金额
        /// </summary>
        public decimal amount { get; set; }
        /// <summary>
        /// 交易类型 PrileVan.Enum.Finance.TradeTypeEnum
        /// </summary>
        public int trade_type { get; set; }
        /// <summary>
        /// 业务类型 PrileVan.Enum.Finance.TradeBizTypeEnum
        /// </summary>
        public int biz_type { get; set; }
        /// <summary>
        /// 支付方式 PrileVan.Enum.Payment.PaymentMethodEnum
        /// </summary>
        public int pay_method { get; set; }
        /// <summary>
        /// 支付内容
        /// </summary>
        public string content { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime created_date { get; set; }
    }
}
