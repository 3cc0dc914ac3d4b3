/*
 * Checks that IERPOperateLogManager writes one incomplete operate log per business number. It also
 * checks that a log is completed exactly once, whether found by biz type and number or by id. Rows
 * are read back through IOtherRepository without tracking.
 */
using PrileVan.Common.Base.Models;
using PrileVan.Common.Base.Models.Entitys.OperateLog;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.EntityFrameworkCore.Repositories;
using Xunit;

namespace PrileVan.Common.Base.Tests
{
    public class OperateLogTests : TestBase
    {
        [Fact]
        public void InsertOperateLogs_writes_a_row_per_biz_no_and_OperateLogComplete_completes_once()
        {
            var manager = Resolve<IERPOperateLogManager>();
            var logs = Resolve<IOtherRepository<ERPOperateLog, long>>();
            // Fresh unique numbers keep rows from earlier runs out of the queries.
            string no1 = Unique("OP"), no2 = Unique("OP");

            manager.InsertOperateLogs(EnumOperateLogModuleType.POS, 7, EnumOperateLogSourceBizType.储值卡操作, new[] { no1, no2 }, 9, "张三", "127.0.0.1");

            var rows = logs.AsNoTracking().Where(x => x.source_biz_no == no1 || x.source_biz_no == no2).ToList();
            Assert.Equal(2, rows.Count);
            Assert.All(rows, r => Assert.False(r.is_complete));
            // source_biz_name holds the name of the biz type enum member.
            Assert.Equal("储值卡操作", rows[0].source_biz_name);

            // The call returns how many rows it completed: 1 the first time, and 0 once the log is
            // already complete.
            Assert.Equal(1, manager.OperateLogComplete(EnumOperateLogSourceBizType.储值卡操作, no1, "ok"));
            Assert.Equal(0, manager.OperateLogComplete(EnumOperateLogSourceBizType.储值卡操作, no1, "ok"));
            var second = rows.Single(r => r.source_biz_no == no2).id;
            Assert.Equal(1, manager.OperateLogComplete(second, "done"));
            Assert.Equal(0, manager.OperateLogComplete(second, "done"));
            Assert.Equal("done", logs.AsNoTracking().Single(x => x.id == second).response_content);

            var no3 = Unique("OP");
            // The list overload stores entities built by the caller.
            manager.InsertOperateLogs(new List<ERPOperateLog> { new() { source_biz_no = no3, module_type = EnumOperateLogModuleType.Job, store_id = 7 } });
            Assert.True(logs.Exist(x => x.source_biz_no == no3));
        }
    }
}
