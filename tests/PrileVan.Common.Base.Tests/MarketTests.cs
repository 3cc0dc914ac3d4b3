/*
 * Inserts activities into tb_mkt_base and coupons into tb_mkt_coupon, then checks how
 * IMarketManager issues user coupons and reports book fairs. Activity defaults to an enabled
 * window from a day ago to 30 days ahead. Coupon sets an amount of 10, with fixed 2030 dates only
 * for effective type 1; other types are left to get_start and days.
 */
using PrileVan.Common.Base.Models;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Exceptions;
using Xunit;

namespace PrileVan.Common.Base.Tests
{
    public class MarketTests : TestBase
    {
        private long Activity(bool enabled = true, DateTime? end = null, DateTime? start = null)
        {
            return Scalar<long>("INSERT INTO tb_mkt_base(name,is_enable,s_time,e_time) VALUES(@name,@enabled,@start,@end); SELECT SCOPE_IDENTITY()",
                new { name = Unique("活动"), enabled, start = start ?? DateTime.Now.AddDays(-1), end = end ?? DateTime.Now.AddDays(30) });
        }

        private long Coupon(long activityId, int effectiveType, int stocks, int getStart = 0, int days = 0)
        {
            DateTime? start = effectiveType == 1 ? new DateTime(2030, 1, 1) : null, end = effectiveType == 1 ? new DateTime(2030, 2, 1) : null;
            return Scalar<long>(@"INSERT INTO tb_mkt_coupon(activity_id,type,amount,module,full_amount,effective_type,expiry_sdate,expiry_edate,get_start,days,stocks,apply_scene)
VALUES(@activityId,1,10,2,100,@effectiveType,@start,@end,@getStart,@days,@stocks,'pos'); SELECT SCOPE_IDENTITY()",
                new { activityId, effectiveType, start, end, stocks, getStart, days });
        }

        [Fact]
        public void CreateUserCoupons_gives_the_quantity_with_the_coupon_dates()
        {
            var manager = Resolve<IMarketManager>();
            var fixedDates = Activity();
            var fixedCoupon = Coupon(fixedDates, effectiveType: 1, stocks: 10);

            // Asks for 3 coupons for user 42 against a stock of 10. Each is expected to copy the
            // coupon's dates and amount and to carry a 21-character serial number.
            var coupons = manager.CreateUserCoupons(fixedDates, 3, "备注", 1, 5, "NO1", 8, "李四", 42);

            Assert.Equal(3, coupons.Count);
            Assert.All(coupons, c =>
            {
                Assert.Equal(new DateTime(2030, 1, 1), c.expiry_sdate);
                Assert.Equal(new DateTime(2030, 2, 1), c.expiry_edate);
                Assert.Equal(21, c.serial_no.Length);
                Assert.Equal(42, c.user_id);
                Assert.Equal(fixedCoupon, c.coupon_id);
                Assert.Equal(10m, c.amount);
                // The coupon name is expected to come from the activity, whose name starts with
                // 活动.
                Assert.StartsWith("活动", c.name);
            });

            var afterGet = Activity();
            var afterGetCoupon = Coupon(afterGet, effectiveType: 5, stocks: 10, getStart: 1, days: 7);
            var coupon = manager.CreateUserCoupons(afterGet, 1, "", 1, null, "", 8, "李四").Single();
            Assert.Equal(afterGetCoupon, coupon.coupon_id);
            // Effective type 5 with get_start 1 and days 7 runs from today plus 1 to today plus 1
            // plus 7, that is day 8.
            Assert.Equal(DateTime.Today.AddDays(1), coupon.expiry_sdate);
            Assert.Equal(DateTime.Today.AddDays(8), coupon.expiry_edate);
        }

        [Fact]
        public void CreateUserCoupons_refuses_closed_expired_missing_and_short_stocked_activities()
        {
            var manager = Resolve<IMarketManager>();
            var closed = Activity(enabled: false);
            var expired = Activity(end: DateTime.Now.AddDays(-1));
            var noCoupon = Activity();
            var shortStock = Activity();
            Coupon(shortStock, effectiveType: 1, stocks: 2);

            // Each refusal has its own message: an unknown id, a disabled activity, one that ended
            // yesterday, one with no coupon row, and a stock of 2 against 3 requested.
            Assert.Equal("优惠券活动不存在", Assert.Throws<PrileVanException>(() => manager.CreateUserCoupons(-1, 1, "", 1, null, "", 1, "")).Message);
            Assert.Equal("优惠券活动已关闭", Assert.Throws<PrileVanException>(() => manager.CreateUserCoupons(closed, 1, "", 1, null, "", 1, "")).Message);
            Assert.Equal("优惠券活动已过期", Assert.Throws<PrileVanException>(() => manager.CreateUserCoupons(expired, 1, "", 1, null, "", 1, "")).Message);
            Assert.Equal("没有找到对应的活动优惠券信息", Assert.Throws<PrileVanException>(() => manager.CreateUserCoupons(noCoupon, 1, "", 1, null, "", 1, "")).Message);
            Assert.Equal("优惠券库存不足3张，无法发放", Assert.Throws<PrileVanException>(() => manager.CreateUserCoupons(shortStock, 3, "", 1, null, "", 1, "")).Message);
        }

        [Fact]
        public void GetBookfairIsOnGoing_reports_a_running_fair_of_the_store_and_user()
        {
            var manager = Resolve<IMarketManager>();
            var fair = Activity();
            // Offsetting the activity id gives each run its own store id, and the fair row reuses
            // the activity id.
            var storeId = fair + 500000;
            Sql("INSERT INTO tb_mkt_book_fair(id,store_id,sys_user_id,discount_type,exclude_mkt_ids) VALUES(@fair,@storeId,3,2,'[11,12]')", new { fair, storeId });

            // Store and user 3 match the fair, giving discount_type 2 as 单品最优 and the exclusion
            // list parsed from its JSON text.
            var (ongoing, type, ids) = manager.GetBookfairIsOnGoing(storeId, 3);
            Assert.True(ongoing);
            Assert.Equal(EnumBookFairDiscountType.单品最优, type);
            Assert.Equal(new List<long> { 11, 12 }, ids);

            (ongoing, type, ids) = manager.GetBookfairIsOnGoing(storeId, 4);
            // User 4 has no fair in this store, so the result is false, NoUnSupported and an empty
            // list.
            Assert.False(ongoing);
            Assert.Equal(EnumBookFairDiscountType.NoUnSupported, type);
            Assert.Empty(ids);
        }
    }
}
