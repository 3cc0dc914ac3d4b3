/*
 * Entity mapped to tb_user_coupon, one row for each coupon issued. It holds the face amount and
 * threshold, the validity window, usage against an order, the source of the coupon and creation
 * and update fields. user_id is nullable, so a row can exist with no owner.
 */
using PrileVan.Core.Entity;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrileVan.Common.Base.Models.Entitys.Market
{
    /// 
    /// 用户优惠券
    /// 
    [Serializable]
	[Table("tb_user_coupon")]
    public class UserCoupon:EntityBase
    {
        public long? user_id { get; set; }

			public long coupon_id { get; set; }

			public int module { get; set; }

			public string apply_scene { get; set; }

			public int type { get; set; }

			public long activity_id { get; set; }

			public string serial_no { get; set; }

			public string use_order_no { get; set; }

			/// <summary>
			/// is_used, used_date and use_order_no are separate columns, so code that changes usage
			/// has to update all three together.
			/// </summary>
			public bool is_used { get; set; }

			/// <summary>
			/// These order amounts are nullable, unlike amount and full_amount, so readers must
			/// handle them being empty.
			/// </summary>
			public decimal? order_total_amount { get; set; }

			public decimal? order_coupon_amount { get; set; }

			public string remark { get; set; }

			public string remark1 { get; set; }

			public string name { get; set; }

			public decimal amount { get; set; }

			public decimal full_amount { get; set; }

			public int source_type { get; set; }

			public long? source_biz_id { get; set; }

			public string source_order_no { get; set; }

			public DateTime expiry_sdate { get; set; }

			public DateTime expiry_edate { get; set; }

			public DateTime created_date { get; set; }
        

			public DateTime? used_date { get; set; }

			public long created_user_id { get; set; }

			public string created_user_name { get; set; }

			public long? updated_user_id { get; set; }

			public string updated_user_name { get; set; }

			public DateTime? updated_date { get; set; }

			public string wirte_off_remark { get; set; }

			public long? presort_store_id { get; set; }
		

    }
}
