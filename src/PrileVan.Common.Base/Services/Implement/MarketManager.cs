/*
 * Marketing helpers: a lookup of the book fair active now for a store and user, digit generators
 * for coupon serial numbers, and a builder that turns a coupon activity into user coupons after
 * checking the activity and its stock. Each query maps its row onto an anonymous sample object
 * whose property names and types set the shape read from SQL. CreateUserCoupons calls CreateNo
 * once per coupon for its serial number.
 */
using PrileVan.Common.Base.Models;
using PrileVan.Common.Base.Models.Entitys.Market;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Dependency;
using PrileVan.Core.Exceptions;
using PrileVan.EntityFrameworkCore.Repositories;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace PrileVan.Common.Base.Services.Implement
{
    public class MarketManager : IMarketManager, IDependency
    {
        private readonly IRepository _repository;
        
        public MarketManager(IRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Returns whether a fair is active, its discount type and the excluded market ids. Only
        /// the first enabled fair whose time window contains the current time counts. With none, it
        /// returns false, NoUnSupported and an empty list. exclude_mkt_ids is stored as a JSON
        /// array of longs.
        /// </summary>
        public (bool, EnumBookFairDiscountType, List<long>) GetBookfairIsOnGoing(long store_id, long current_user_id)
        {
            var bookFair= _repository.SqlFirstOrDefaultAnonymousType(@"SELECT a.id,a.discount_type,a.exclude_mkt_ids FROM tb_mkt_book_fair a
JOIN tb_mkt_base b ON a.id=b.id
WHERE a.store_id=@store_id 
AND @now BETWEEN b.s_time AND b.e_time 
AND b.is_enable=1 AND a.sys_user_id=@user_id", 
                new
                {
                    id        = 0L,
                    discount_type=EnumBookFairDiscountType.NoUnSupported, exclude_mkt_ids = ""
                }, new
                {
                    store_id  = store_id,
                    now       = DateTime.Now,
                    user_id   = current_user_id
                });
            if (bookFair == null) return (false, EnumBookFairDiscountType.NoUnSupported, new List<long>());
            if (!string.IsNullOrEmpty(bookFair.exclude_mkt_ids))
            {
                var ids=JsonConvert.DeserializeObject<List<long>>(bookFair.exclude_mkt_ids)!;
                return (true, bookFair.discount_type, ids);
            }
            else return (true, bookFair.discount_type, new List<long>());
        }

        /// <summary>
        /// Builds len decimal digits, each drawn from the cryptographic random generator; a len of
        /// zero or less gives an empty string.
        /// </summary>
        public static string GetRandomNum(int len)
        {
            string result = "";
            for (int i = 0; i < len; i++)
            {
                result += RandomNumberGenerator.GetInt32(0, 10).ToString();
            }
            return result;
        }

        /// <summary>
        /// The timestamp part is 14 characters down to hundredths of a second, and random digits
        /// fill the rest of len. Example: CreateNo(21) gives 14 timestamp digits plus 7 random
        /// digits; any len under 15 returns an empty string.
        /// </summary>
        public static string CreateNo(int len)
        {
            if (len < 15) return "";
            var datePart = DateTime.Now.ToString("yyMMddHHmmssff");
            var randomPart = GetRandomNum(len - datePart.Length);
            return datePart + randomPart;
        }

        /// <summary>
        /// Builds give_qty coupon objects in memory and returns them; storing them and changing
        /// stocks are left to the caller. Throws when the market base is missing, disabled or past
        /// its e_time, when no coupon row exists for the activity, or when stocks is below
        /// give_qty.
        /// </summary>
        public List<UserCoupon> CreateUserCoupons(long mkt_base_id, int give_qty, string remarks, int source_type, long? source_biz_id, string source_biz_no,
            long created_user_id, string created_user_name,long to_user_id = default, long? presort_store_id = null)
        {
            var mktBase = _repository.SqlFirstOrDefaultAnonymousType(@"select id,is_enable,e_time from tb_mkt_base where id = @id", new
            {
                id = 0L,
                is_enable = false,
                e_time = default(DateTime?),
            }, new
            {
                id = mkt_base_id
            });

            if (mktBase == null) throw new PrileVanException($"优惠券活动不存在", Core.Domain.EnumStateCode.InternalServerError);
            if (!mktBase.is_enable) throw new PrileVanException($"优惠券活动已关闭", Core.Domain.EnumStateCode.InternalServerError);
            // A null e_time means no end, so the activity never counts as expired here.
            if (mktBase.e_time != null && mktBase.e_time < DateTime.Now) throw new PrileVanException($"优惠券活动已过期", Core.Domain.EnumStateCode.InternalServerError);

            var coupon = _repository.SqlFirstOrDefaultAnonymousType(
        @"SELECT id, activity_id, type, amount, module, is_register_give, full_amount, effective_type, expiry_sdate, expiry_edate, get_start, days, limit_get, stocks, apply_product, apply_store, apply_channel, apply_scene FROM tb_mkt_coupon WHERE activity_id = @activity_id", new
                {
                    id = 0L, activity_id = 0L, type = 1, amount = default(decimal), module = 0, is_register_give = 0, full_amount = default(decimal), effective_type = 1,
                    expiry_sdate = default(DateTime), expiry_edate = default(DateTime), get_start = 0, days = 0, limit_get = 0,
                    stocks = 0, apply_product = "", apply_store = "", apply_channel = "", apply_scene = "",
                }, new
                {
                    activity_id = mkt_base_id
                });

            if (coupon == null) throw new PrileVanException($"没有找到对应的活动优惠券信息", Core.Domain.EnumStateCode.InternalServerError);
            if (coupon.stocks < give_qty) throw new PrileVanException($"优惠券库存不足{give_qty}张，无法发放", Core.Domain.EnumStateCode.InternalServerError);

            // Default validity runs from midnight today to 23:59:59 and is kept for effective
            // types other than 1 and 5.
            var startDate = DateTime.Today;
            var endDate = startDate.AddDays(1).AddSeconds(-1);
            // Type 1 copies the coupon's fixed validity window.
            if (coupon.effective_type == 1)
            {
                startDate = coupon.expiry_sdate;
                endDate = coupon.expiry_edate;
            }
            else if (coupon.effective_type == 5)
            {//领取后多少天生效
                // Type 5 starts get_start days after today and ends days later at midnight.
                // Example: get_start 2 and days 30 run from today+2 at 00:00 to today+32 at 00:00.
                startDate = startDate.AddDays(coupon.get_start);
                endDate = startDate.Date.AddDays(coupon.days);
            }

            // The coupon name is taken from the market base record, not from the coupon row.
            var marketName = _repository.ExecuteSqlScalar<string>(@"SELECT name FROM tb_mkt_base WHERE id = @id", new { id = mkt_base_id });
            var coupons = new List<UserCoupon>();
            for (var i = 0; i < give_qty; i++)
            {
                var item = new UserCoupon
                {
                    user_id = to_user_id,
                    coupon_id = coupon.id,
                    activity_id = coupon.activity_id,
                    type = coupon.type,
                    module = coupon.module,
                    apply_scene = coupon.apply_scene,
                    serial_no = CreateNo(21),
                    full_amount = coupon.full_amount,
                    amount = coupon.amount,
                    expiry_sdate = startDate,
                    expiry_edate = endDate,
                    created_date = DateTime.Now,
                    is_used = false,
                    name = marketName,
                    remark = remarks,
                    created_user_id = created_user_id,
                    created_user_name = created_user_name,
                    source_type = source_type,
                    source_biz_id = source_biz_id,
                    source_order_no = source_biz_no,
                    presort_store_id = presort_store_id
                };
                coupons.Add(item);
            }

            return coupons;
        }
    }
}
