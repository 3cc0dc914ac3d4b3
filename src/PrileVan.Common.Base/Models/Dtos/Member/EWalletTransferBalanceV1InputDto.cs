using PrileVan.Core.Domain;

namespace PrileVan.Common.Base.Models.Dtos.Member
{
    /// <summary>
    /// Input for moving an amount out of a user's wallet balance. to_user_id is nullable because
    /// only transfer_type 3 names a receiving user; types 1 and 2 leave it null.
    /// </summary>
    public class EWalletTransferBalanceV1InputDto
    {
        /// <summary>
        /// 客户id
        /// </summary>
        public long user_id { get; set; }
        /// <summary>
        /// 所属机构Id
        /// </summary>
        public long store_id { get; set; }
        /// <summary>
        /// 交易来源
        /// null:未知 0：ecp 1：crm
        /// </summary>
        public int trade_source { get; set; }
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
        /// <summary>
        /// 转账类型
        /// 1:余额转入零钱【现只支持这个】
        /// 2:零钱转入余额
        /// 3:余额与余额转移
        /// </summary>
        public int transfer_type { get; set; }
        /// <summary>
        /// 转入客户id
        /// transfer_type=3时必填
        /// </summary>
        public long? to_user_id { get; set; }

    }
}
