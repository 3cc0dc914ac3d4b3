using PrileVan.Core.Entity;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrileVan.Common.Base.Models.Entitys.Pay
{
    /// <summary>
    /// 门店支付/收款记录表(MODEL)
    /// </summary>
    [Serializable]
    [Table("tb_sto_pay_log")]
    public class StorePayLog : EntityBase
    {
        /// <summary>
        /// 订单所属门店Id
        /// </summary>
        public long store_id { get; set; }

        /// <summary>
        /// 订单支付金额(单位:分)
        /// </summary>
        public int pay_amount { get; set; }

        /// <summary>
        /// 商户号
        /// </summary>
        public string merchant_code { get; set; } = "";

        /// <summary>
        /// 终端机号
        /// </summary>
        public string terminal_code { get; set; } = "";

        /// <summary>
        /// 支付码
        /// </summary>
        public string pay_code { get; set; }

        /// <summary>
        /// 支付业务单号
        /// </summary>
        public string pay_biz_no { get; set; }

        /// <summary>
        /// 来源业务单号
        /// </summary>
        public string source_biz_no { get; set; } = "";

        /// <summary>
        /// 来源业务备注
        /// </summary>
        public string source_biz_remark { get; set; } = "";

        /// <summary>
        /// 扩展参数
        /// </summary>
        public string extern_param { get; set; } = "";

        /// <summary>
        /// 微信支付订单号
        /// </summary>
        public string transaction_id { get; set; } = "";

        /// <summary>
        /// 第三方的名称
        /// </summary>
        public string third_party_name { get; set; } = "";

        /// <summary>
        /// 第三方支付订单编号
        /// </summary>
        public string thirdparty_order_id { get; set; } = "";

        /// <summary>
        /// 第三方支付数据回包信息
        /// </summary>
        public string thirdparty_pay_info { get; set; } = "";

        /// <summary>
        /// 第三方买家Id
        /// </summary>
        public string thirdparty_buyer_id { get; set; } = "";

        /// <summary>
        /// 第三方买家名称
        /// </summary>
        public string thirdparty_buyer_name { get; set; } = "";


        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime create_time { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public EnumPayStatus status { get; set; }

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
