/*
 * Checks how IBizRuleManager turns a return-deadline category and a school calendar into a date.
 * Each case goes through Deadline, which fixes the reference date at March 15 of year Y and falls
 * back to Calendar. The expected dates below follow from those four month-day pairs.
 */
using PrileVan.Common.Base.Models.Dtos.PurRetDeadline;
using PrileVan.Common.Base.Models.Entitys.PurRetDeadline;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Exceptions;
using Xunit;

namespace PrileVan.Common.Base.Tests
{
    public class BizRuleTests : TestBase
    {
        // a future school year, so that the "not before today" floor stays out of the way
        private static readonly int Y = DateTime.Today.Year + 2;

        private static readonly ReturnDeadLineSkuConfigTimeDto Calendar = new()
        {
            spring_start_date = "02-20",
            spring_exam_date = "07-01",
            autumn_start_date = "09-01",
            autumn_exam_date = "01-10",
        };

        /// <summary>
        /// Builds a category whose interval type is 之后 unless one is given; days, month and day
        /// stay null when left out.
        /// </summary>
        private static PurRetDeadlineCatg Catg(string timePoint, string intervalType = "之后", int? days = null, string month = null, string day = null)
            => new() { time_point_type = timePoint, interval_type = intervalType, interval_days = days, deadline_month = month, deadline_day = day };

        private DateOnly? Deadline(PurRetDeadlineCatg catg, DateTime? firstArrival = null, PurRetDeadlineSkuInfoDto sku = null, ReturnDeadLineSkuConfigTimeDto config = null)
            => Resolve<IBizRuleManager>().GetDeadlinePurRetAutoHandleDate(config ?? Calendar, catg, firstArrival, new DateOnly(Y, 3, 15), sku);

        [Fact]
        public void Deadline_follows_the_time_point_of_the_category()
        {
            // With no SKU, 开学日 resolves to the autumn start 09-01 plus 10 days, giving September
            // 11, and with 之前 to 10 days earlier, August 22. 考试日 takes the spring exam date 07-01.
            Assert.Equal(new DateOnly(Y, 9, 11), Deadline(Catg("开学日", days: 10)));
            Assert.Equal(new DateOnly(Y, 8, 22), Deadline(Catg("开学日", "之前", 10)));
            Assert.Equal(new DateOnly(Y, 7, 1), Deadline(Catg("考试日")));
            Assert.Equal(new DateOnly(Y, 5, 1), Deadline(Catg("首次到货日", days: 30), new DateTime(Y, 4, 1)));
            Assert.Equal(DateOnly.MaxValue, Deadline(Catg("无限期")));
        }

        [Fact]
        public void Deadline_takes_the_season_from_school_term_then_sku_name()
        {
            var autumnTerm = new PurRetDeadlineSkuInfoDto { school_year = $"{Y}-{Y + 1}", school_term = 1, sku_name = $"{Y % 100}春" };
            // school_term 1 picks autumn even though the SKU name says 春. The exam date 01-10
            // falls after the 09-01 start, so it lands in year Y+1.
            Assert.Equal(new DateOnly(Y, 9, 1), Deadline(Catg("开学日"), sku: autumnTerm));
            Assert.Equal(new DateOnly(Y + 1, 1, 10), Deadline(Catg("考试日"), sku: autumnTerm));

            var springName = new PurRetDeadlineSkuInfoDto { sku_name = $"{(Y + 1) % 100}春" };
            // Without a term, the season and year come from the name: (Y+1)%100 followed by 春
            // gives the spring exam of Y+1.
            Assert.Equal(new DateOnly(Y + 1, 7, 1), Deadline(Catg("考试日"), sku: springName));
        }

        [Fact]
        public void Deadline_month_and_day_and_the_errors()
        {
            Assert.Equal(new DateOnly(Y, 8, 15), Deadline(Catg("考试日", month: "8月", day: "15日")));
            // A fixed month and day replace the time point's date. June 1 comes before the 07-01
            // exam of year Y and is expected in Y+1, while August 15 stays in Y.
            Assert.Equal(new DateOnly(Y + 1, 6, 1), Deadline(Catg("考试日", month: "6月", day: "1日")));

            Assert.Equal("未指定SKU首次到货日", Assert.Throws<PrileVanException>(() => Deadline(Catg("首次到货日"))).Message);
            Assert.Equal("未知的限期退货处理关键时间点类型", Assert.Throws<PrileVanException>(() => Deadline(Catg("按月"))).Message);
            Assert.StartsWith("无效的限期退货日期配置", Assert.Throws<PrileVanException>(() => Deadline(Catg("考试日", month: "2月", day: "30日"))).Message);
            Assert.Equal("限期退货处理关键时间点配置为空",
                Assert.Throws<PrileVanException>(() => Deadline(Catg("考试日"), config: new ReturnDeadLineSkuConfigTimeDto())).Message);
        }
    }
}
