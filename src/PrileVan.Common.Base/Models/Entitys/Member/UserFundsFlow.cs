using System;
using System.ComponentModel.DataAnnotations.Schema;
using PrileVan.Core.Entity;

namespace PrileVan.Common.Base.Models.Entitys.Member
{
    /// <summary>
    /// 用户资金流水表(实物商品/虚拟商品兑换消费记录)(Model)
    /// </summary>
    [Serializable]
    [Table("tb_user_funds_flow")]
    public class UserFundsFlow : EntityBase
    {
        /// <summary>
        /// 零售顾客ID
        /// </summary>		
        public long user_id { get; set; }
        /// <summary>
        /// 变动金额
        /// </summary>		
        public decimal amount { get; set; }
        /// <summary>
        /// 收支类型 1:收入 2:支出
        /// </summary>		
        public int trade_type { get; set; }
        /// <summary>
        /// 余额
        /// </summary>		
        public decimal balance { get; set; }
        /// <summary>
        /// 业务类型 1.采购退货 
        /// </summary>		
        public int biz_type { get; set; }
        /// <summary>
        /// 业务ID
        /// </summary>		
        public long biz_id { get; set; }
        /// <summary>
        /// 流水单号，GUID
        /// </summary>		
        public string serial_no { get; set; }
        /// <summary>
        /// 交易单号
        /// </summary>		
        public string trade_no { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>		
        public string order_no { get; set; }
        /// <summary>
        /// 交易方式
        /// </summary>		
        public int pay_method { get; set; }
        /// <summary>
        /// 是否冻结
        /// </summary>		
        public bool is_freeze { get; set; }
        /// <summary>
        /// 是否可用
        /// </summary>		
        public bool is_enable { get; set; }
        /// <summary>
        /// 交易来源
        /// </summary>		
        public int trade_source { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>		
        public DateTime created_date { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>		
        public long store_id { get; set; } 
    }
}
