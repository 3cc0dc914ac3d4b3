using PrileVan.Core.Entity;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrileVan.Common.Base.Models.Entitys.Pay
{
    /// <summary>
    /// 微信支付退款记录(MODEL)
    /// </summary>
    [Serializable]
    [Table("tb_sto_pay_refund_log")]
    public class StorePayRefundLog : EntityBase
    {
        /// <summary>
        /// 门店ID
        /// </summary>
        public long store_id { get; set; }

        /// <summary>
        /// 收款记录ID
        /// </summary>
        public long pay_log_id { get; set; }

        /// <summary>
        /// 退款金额(单位:分)
        /// </summary>
        public int refund_amount { get; set; }

        /// <summary>
        /// 微信支付侧订单编号
        /// </summary>
        public string transaction_id { get; set; }

        /// <summary>
        /// 掌玺支付平台退款订单号
        /// </summary>
        [StringLength(50)]
        public string serial_number { get; set; } = "";

        /// <summary>
        /// 退款备注
        /// </summary>
        [StringLength(50)]
        public string refund_remark { get; set; } = "";

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime create_time { get; set; }

        /// <summary>
        /// 退款状态
        /// </summary>
        public EnumPayRefundStatus refund_status { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime? update_time { get; set; }

        /// <summary>
        /// 原因
        /// </summary>
        public string reason { get; set; }
    }
}
