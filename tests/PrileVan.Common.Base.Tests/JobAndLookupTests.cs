/*
 * Runs an empty BaseJob subclass registered in tb_sys_job and reads its rows from tb_logs_job. It
 * then checks the flow serial number format and the fallbacks of the payment and trade lookups.
 */
using Autofac;
using System.Text.RegularExpressions;
using PrileVan.Common.Base.Job;
using PrileVan.Common.Base.Models;
using PrileVan.Common.Base.Services.Implement;
using PrileVan.Common.Base.Services.Interface;
using Xunit;

namespace PrileVan.Common.Base.Tests
{
    public class SampleJob : BaseJob
    {
    }

    public class JobAndLookupTests : TestBase
    {
        /// <summary>
        /// Removes earlier rows for SampleJob's class name so only the new one matches. Returns the
        /// new id with a query that reads its log rows oldest first.
        /// </summary>
        private (long JobId, Func<List<(int Status, string Content)>> Logs) RegisterSampleJob()
        {
            var name = Unique("示例任务");
            Sql("DELETE FROM tb_sys_job WHERE class_full_name=@n", new { n = typeof(SampleJob).FullName });
            var jobId = Scalar<long>("INSERT INTO tb_sys_job(name,class_full_name) VALUES(@name,@n); SELECT SCOPE_IDENTITY()", new { name, n = typeof(SampleJob).FullName });
            return (jobId, () => Query<(int, string)>("SELECT execute_status, content FROM tb_logs_job WHERE sys_job_id=@jobId ORDER BY id", new { jobId }));
        }

        [Fact]
        public async Task BaseJob_runs_in_its_own_scope_and_logs_status_1_or_99()
        {
            var (_, logs) = RegisterSampleJob();
            var job = new SampleJob();
            string resolved = null;

            job.RunInLifeTimeScope(scope => resolved = scope.Resolve<IOrderManager>().GetFlowSerialNo());
            // The failure is logged rather than thrown; otherwise the test would stop here.
            job.RunInLifeTimeScope(_ => throw new InvalidOperationException("坏了"));
            await job.RunInLifeTimeScopeAsync(async scope => await Task.Yield());
            await job.RunInLifeTimeScopeAsync(_ => throw new InvalidOperationException("异步坏了"));

            Assert.NotNull(resolved);
            var rows = logs();
            // Each run writes one row, in the order run: 1 after success, 99 after an exception.
            Assert.Equal(new[] { 1, 99, 1, 99 }, rows.Select(r => r.Status));
            Assert.EndsWith(" - 已成功执行", rows[0].Content);
            Assert.StartsWith("示例任务", rows[0].Content);
            Assert.EndsWith(" - 执行出错:坏了", rows[1].Content);
            Assert.EndsWith(" - 执行出错:异步坏了", rows[3].Content);
        }

        [Fact]
        public void GetFlowSerialNo_counts_up_within_the_second()
        {
            var manager = Resolve<IOrderManager>();
            var first = manager.GetFlowSerialNo();
            var second = manager.GetFlowSerialNo();

            Assert.Matches(new Regex(@"^F\d{12}\d{5}$"), first);
            // When both numbers share their first 13 characters, the last five count up by one,
            // e.g. 00007 to 00008. Otherwise the second one starts over at 00001.
            Assert.Equal(first[..13] == second[..13] ? $"{int.Parse(first[13..]) + 1:D5}" : "00001", second[13..]);
        }

        [Fact]
        public void Lookups_name_known_keys_and_fall_back_for_unknown_ones()
        {
            Assert.Equal("微信付款码", PayMethod.Get(PayMethod.WeChatCode));
            // Unknown keys fall back to -- from Get, to an empty string from GetName, and to 暂无
            // for trade biz types.
            Assert.Equal("--", PayMethod.Get(999));
            Assert.Equal("AliPayCode", PayMethod.GetName(21));
            Assert.Equal("", PayMethod.GetName(999));
            Assert.Equal("退款", TradeBizType.Get(TradeBizType.Refund));
            Assert.Equal("暂无", TradeBizType.Get(999));
            Assert.Equal("小程序端", TradeSource.Get(TradeSource.MiniProgram));
            Assert.Equal("--", TradeSource.Get(999));
            Assert.Equal("", MarketManager.CreateNo(14));
        }
    }
}
