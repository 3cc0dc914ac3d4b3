using PrileVan.Core.Domain;

namespace PrileVan.Common.Base.Models.Dtos.Member
{
    /// <summary>
    /// One change to a user's wallet balance. biz_type and trade_type are separate codes and both
    /// are set for each change. is_notify_vc_balance_change starts as true, so every change asks
    /// for the notification unless the caller sets it to false.
    /// </summary>
    public class EwalletBalanceChangeInputDto
    {
        /// <summary>
        /// 用户id
        /// </summary>
        public long user_id { get; set; }
        /// <summary>
        /// 所属机构Id
        /// </summary>
        public long store_id { get; set; }
        /// <summary>
        /// 业务订单号
        /// </summary>
        public string biz_no { get; set; }
        /// <summary>
        /// 业务id
        /// </summary>
        public long biz_id { get; set; }
        /// <summary>
        /// 业务类型
        /// 【业务类型已固定,请参考 EnumStudentWalletDtlBizType】
        /// </summary>
        public int biz_type { get; set; }
        /// <summary>
        /// 交易来源
        /// null:未知 0：ecp 1：crm
        /// </summary>
        public int trade_source { get; set; }
        /// <summary>
        /// 支付流水号
        /// </summary>
        public string trade_no { get; set; }
        /// <summary>
        /// 交易类型
        /// 25101:在线充值
        /// 25102:下单消费
        /// 25103:订单退款
        /// 25104:流水退款
        /// 25105:代金券支付
        /// 25106:客户收款
        /// 25107:客户提现
        /// 25108:客户转入
        /// 25109:转入余额
        /// </summary>
        public int trade_type { get; set; }
        /// <summary>
        /// 支付金额 必须大于0
        /// </summary>
        public decimal pay_amount { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remarks { get; set; }
        /// <summary>
        /// 支付凭证
        /// </summary>
        public string cert_img_path { get; set; }
        ///<summary>
        /// 是否通知微商城系统余额已发生需改            
        ///</summary>
        public bool is_notify_vc_balance_change { get; set; } = true;
    }
}
