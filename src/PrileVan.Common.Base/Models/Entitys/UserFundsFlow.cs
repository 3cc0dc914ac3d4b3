using PrileVan.Core.Entity;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrileVan.Common.Base.Models.Entitys
{
    //资金流水表
    //代表账户对资金的处理，每个账户操作都会产生资金流水记录
    [Serializable]
    [Table("tb_user_funds_flow")]
    public class UserFundsFlow : EntityBase
    {
        /// <summary>
        /// 用户Id
        /// </summary>
        public long user_id { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal amount { get; set; }
        /// <summary>
        /// 交易类型
        /// </summary>
        public int trade_type { get; set; }
        /// <summary>
        /// 余额=交易金额+余额
        /// </summary>
        public decimal balance { get; set; }
        /// <summary>
        /// 业务类型 PrileVan.Enum.Finance.FundsBizTypeEnum
        /// </summary>
        public int biz_type { get; set; }
        /// <summary>
        /// 业务Id
        /// </summary>
        public long biz_id { get; set; }
        /// <summary>
        /// 交易编号=业务类型2年+支付方式1位+6位有序数
        /// </summary>
        public string serial_no { get; set; }
        /// <summary>
        /// 支付渠道编号
        /// </summary>
        public string trade_no { get; set; }
        /// <summary>
        /// 系统订单号=生成交易编号时的备份
        /// </summary>
        public string order_no { get; set; }
        /// <summary>
        /// 支付方式Id PrileVan.Enum.Finance.PayMethedEnum
        /// </summary>
        public int pay_method { get; set; }
        /// <summary>
        /// 是否冻结
        /// </summary>
        public bool is_freeze { get; set; }
        /// <summary>
        /// 是否执行
        /// </summary>
        public bool is_enable { get; set; }
        /// <summary>
        /// 交易来源  PrileVan.Enum.Finance.TradeSourceEnum
        /// </summary>
        public int trade_source { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime created_date { get; set; }
        /// <summary>
        /// 店铺ID
        /// </summary>
        public long store_id { get; set; }
    }
}
