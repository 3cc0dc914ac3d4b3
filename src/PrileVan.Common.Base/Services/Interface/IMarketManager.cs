using PrileVan.Common.Base.Models;
using PrileVan.Common.Base.Models.Entitys.Market;
using PrileVan.Core.Domain;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PrileVan.Common.Base.Services.Interface
{
    /// <summary>
    /// 营销模块管理器
    /// </summary>
    public interface IMarketManager : PrileVan.Core.Dependency.IDependency
    {
        /// <summary>
        /// 发放优惠券
        /// </summary>
        /// <param name="mkt_base_id">优惠券基本信息ID</param>
        /// <param name="give_qty">发放次数</param>
        /// <param name="remarks">备注</param>
        /// <param name="source_type">来源类型  1 后台发放  2 订单抵扣退回  3 赔偿调拨差异  4 赔偿调拨差异</param>
        ///  <param name="source_biz_id">来源业务表ID，如领取记录ID  或者 内耗登记ID</param>
        ///  <param name="source_biz_no">来源业务编号</param>
        /// <param name="created_user_id">操作人ID</param>
        /// <param name="created_user_name">创建人姓名</param>
        /// <param name="to_user_id">领取者ID</param>
        /// <param name="presort_store_id">对门店优惠券，前台预筛选出来的门店ID</param>
        List<UserCoupon> CreateUserCoupons(long mkt_base_id, int give_qty, string remarks, int source_type,
            long? source_biz_id, string source_biz_no, long created_user_id, string created_user_name, long to_user_id = 0,long? presort_store_id =null);


        /// <summary>
        /// 获取某个门店当前是否是书展活动进行中状态
        /// </summary>
        /// <param name="store_id">门店ID</param>
        /// <param name="current_user_id">当前操作人用户ID</param>
        ValueTuple<bool, EnumBookFairDiscountType, List<long>> GetBookfairIsOnGoing(long store_id, long current_user_id);
    }
}
