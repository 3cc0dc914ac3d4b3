/*
 * Entity mapped to tb_user_trade_record, one wallet trade line for a user. It stores the amount,
 * the trade and business type codes, the payment method code, free text and an optional path to a
 * proof image.
 */
using PrileVan.Core.Domain;
using PrileVan.Core.Entity;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrileVan.Common.Base.Models.Entitys.Member
{
    [Serializable]
    [Table("tb_user_trade_record")]
    public class UserTradeRecord : EntityBase
    {
        /// <summary>
        /// user_id and flow_id are non-nullable longs, so a row always has both; an unset value is
        /// stored as 0.
        /// </summary>
        public long user_id { set; get; }

        public long flow_id { set; get; }

        public string order_no { set; get; }

        public string serial_no { set; get; }

        public decimal amount { set; get; }

        /// <summary>
        /// 交易类型
        /// <see cref="EnumWalletTradeType"/>
        /// </summary>
        public int trade_type { set; get; }

        /// <summary>
        /// 业务类型
        /// <see cref="PrileVan.Core.Domain.EnumStudentWalletBizType"/>
        /// </summary>
        public int biz_type { set; get; }

        /// <summary>
        /// 支付方式
        /// null:未知 0：微信 1：支付宝 2：线下转账
        /// </summary>
        public int pay_method { set; get; }

        public string content { set; get; }

        /// <summary>
        /// created_date is a plain DateTime with no default here, so the writer must set it.
        /// </summary>
        public DateTime created_date { set; get; }

        public string cert_img_path { set; get; }
    }
}
