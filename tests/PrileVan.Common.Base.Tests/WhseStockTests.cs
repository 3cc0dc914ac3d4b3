/*
 * Integration tests for the warehouse stock manager and its connection-level helper, run against a
 * database through the TestBase query helpers. Each check test seeds stock rows with Stock and
 * builds change items. It then calls a check that compares a before-total plus the items' net
 * change with current stock, and writes one change-log row per business number, read back with
 * ChangeLogs. The helper test runs its checks on one shared connection and transaction, so a
 * rollback also removes the log it wrote. The last test seeds warehouse, transfer and lock rows
 * for another store and checks counts and lock breakdowns.
 */
using PrileVan.Common.Base.Helpers;
using PrileVan.Common.Base.Models;
using PrileVan.Common.Base.Models.Dtos.WhseStock;
using PrileVan.Common.Base.Models.Entitys.WhseStock;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Exceptions;
using PrileVan.Stubs;
using Xunit;

namespace PrileVan.Common.Base.Tests
{
    public class WhseStockTests : TestBase
    {
        /// <summary>
        /// Store id shared by most tests; the last test uses 102 instead, so its warehouse deletes
        /// do not touch these rows.
        /// </summary>
        private const long Store = 101;

        /// <summary>
        /// Random ids in a wide range keep product and SKU ids apart from rows left by earlier
        /// runs, since no test deletes stock rows.
        /// </summary>
        private static long NewId() => Random.Shared.NextInt64(1_000_000, 1_000_000_000);

        /// <summary>
        /// Inserts one row into the store-specific stock table and returns its new identity. The
        /// default location (whse 1, area 2, shelf 3, specset "红") is the one PlusFiveMinusTwo's
        /// product-matched item names.
        /// </summary>
        private long Stock(long productId, int count, long skuId = 0, long whse = 1, long area = 2, long shelf = 3, string specset = "红", long store = Store)
            => Scalar<long>($"INSERT INTO {AppConst.StoreWhseSKUStockTb(store)}(store_id,sku_id,product_id,specset,whse_id,area_id,shelf_id,count) VALUES(@store,@skuId,@productId,@specset,@whse,@area,@shelf,@count); SELECT SCOPE_IDENTITY()",
                new { store, skuId, productId, specset, whse, area, shelf, count });

        /// <summary>
        /// Reads the logs for one business number in insert order; every test expects exactly one
        /// row per number, or none after a rollback.
        /// </summary>
        private List<(bool Changed, string Content, string Remark)> ChangeLogs(string bizNo)
            => Query<(bool, string, string)>("SELECT is_changed, change_content, remark FROM tb_whse_stock_change_log WHERE source_biz_no=@bizNo ORDER BY id", new { bizNo });

        /// <summary>
        /// Builds one element of change_content as the log stores it; the doubled braces are
        /// literal braces in the interpolated string.
        /// </summary>
        private static string Item(long stockId, int change, int after) => $"{{\"stock_id\":{stockId},\"change_num\":{change},\"after_num\":{after}}}";

        // product P: 10 -> 15 (matched by product), stock row Q: 10 -> 8 (matched by id)
        private (long Product, long StockP, long StockQ, List<WhseStockChangeItemDto> Items) PlusFiveMinusTwo()
        {
            // Rows are seeded with their post-change counts: P 15 and Q 8 give a current total of
            // 23. The items' net change is 5 - 2 = +3, so a correct before-total is 20.
            var product = NewId();
            var stockP = Stock(product, 15);
            var stockQ = Stock(NewId(), 8);
            var items = new List<WhseStockChangeItemDto>
            {
                new() { product_id = product, specset = "红", whse_id = 1, area_id = 2, shelf_id = 3, change_num = 5 },
                new() { id = stockQ, change_num = -2 },
            };
            return (product, stockP, stockQ, items);
        }

        [Fact]
        public void CheckBizChangeWhseStockResult_compares_the_total_and_writes_the_change_log()
        {
            var manager = Resolve<IWhseStockManager>();
            var (product, stockP, stockQ, items) = PlusFiveMinusTwo();
            var bizNo = Unique("RK");

            // 20 + 3 = 23 matches current stock, so the check succeeds and logs both items with
            // their after counts.
            Assert.True(manager.CheckBizChangeWhseStockResult(Store, 20, EnumWhseStockChangeSourceBizType.业务入库审核, bizNo, items, "入库").Success);

            var log = Assert.Single(ChangeLogs(bizNo));
            Assert.True(log.Changed);
            Assert.Equal($"[{Item(stockP, 5, 15)},{Item(stockQ, -2, 8)}]", log.Content);
            Assert.Equal(15, manager.GetCurrentWhseProductTotalNum(Store, new[] { product }));
            // An empty product list yields 0 rather than an exception.
            Assert.Equal(0, manager.GetCurrentWhseProductTotalNum(Store, Array.Empty<long>()));
        }

        [Fact]
        public void CheckBizChangeWhseStockResult_overloads_and_a_total_that_does_not_add_up()
        {
            var manager = Resolve<IWhseStockManager>();
            var (_, stockP, stockQ, items) = PlusFiveMinusTwo();
            string wrong = Unique("CK"), unknown = Unique("CK"), single = Unique("CK"), first = Unique("CK"), second = Unique("CK");

            // 21 + 3 = 24 does not match 23, so the check fails, yet a log row is still written
            // with is_changed false.
            var result = manager.CheckBizChangeWhseStockResult(Store, 21, EnumWhseStockChangeSourceBizType.调架, wrong, items, null, false);
            Assert.False(result.Success);
            Assert.Equal("系统库存未修改", result.Message);
            Assert.False(Assert.Single(ChangeLogs(wrong)).Changed);

            // -1: the total before the change is not known
            Assert.True(manager.CheckBizChangeWhseStockResult(Store, -1, EnumWhseStockChangeSourceBizType.调架, unknown, items).Success);
            Assert.True(Assert.Single(ChangeLogs(unknown)).Changed);

            // Single-item overload: Q now holds 8 after a -2 change, so its before-total is 10.
            Assert.True(manager.CheckBizChangeWhseStockResult(Store, 10, EnumWhseStockChangeSourceBizType.调架, single, items[1]).Success);
            Assert.Single(ChangeLogs(single));

            var tuples = new List<Tuple<string, List<WhseStockChangeItemDto>>> { new(first, items.Take(1).ToList()), new(second, items.Skip(1).ToList()) };
            // The tuple overload takes one before-total over all lists (20 covers both), but each
            // business number gets its own log holding only its own items.
            Assert.True(manager.CheckBizChangeWhseStockResult(Store, 20, EnumWhseStockChangeSourceBizType.调架, tuples).Success);
            Assert.Equal($"[{Item(stockP, 5, 15)}]", Assert.Single(ChangeLogs(first)).Content);
            Assert.Equal($"[{Item(stockQ, -2, 8)}]", Assert.Single(ChangeLogs(second)).Content);

            // An empty tuple list with a total of 0 succeeds.
            Assert.True(manager.CheckBizChangeWhseStockResult(Store, 0, EnumWhseStockChangeSourceBizType.调架, new List<Tuple<string, List<WhseStockChangeItemDto>>>()).Success);
        }

        [Fact]
        public void WriteWhseStockChangeLogs_with_and_without_its_transaction()
        {
            var manager = Resolve<IWhseStockManager>();
            string inTran = Unique("WL"), noTran = Unique("WL");
            WhseStockChangeLog Log(string no) => new() { store_id = Store, source_biz_no = no, source_biz_type = EnumWhseStockChangeSourceBizType.调架, create_time = DateTime.Now, is_changed = true };

            // The default call and the call passing false both leave a committed log row.
            manager.WriteWhseStockChangeLogs(new List<WhseStockChangeLog> { Log(inTran) });
            manager.WriteWhseStockChangeLogs(new List<WhseStockChangeLog> { Log(noTran) }, false);

            Assert.Single(ChangeLogs(inTran));
            Assert.Single(ChangeLogs(noTran));
        }

        [Fact]
        public void WhseStockChangeLogHelper_checks_on_the_callers_connection_and_rolls_back_with_it()
        {
            var (product, stockP, stockQ, items) = PlusFiveMinusTwo();
            string kept = Unique("HP"), second = Unique("HP"), unknown = Unique("HP"), rolledBack = Unique("HP");
            using var connection = CallerHost.OpenMainConnection(Configuration);

            using (var transaction = connection.BeginTransaction())
            {
                var tuples = new List<Tuple<string, List<WhseStockChangeItemDto>>> { new(kept, items.Take(1).ToList()), new(second, items.Skip(1).ToList()) };
                var result = WhseStockChangeLogHelper.CheckBizChangeWhseStockResult(connection, Store, 20, EnumWhseStockChangeSourceBizType.POS销售, tuples, "it's 'quoted'", transaction);
                Assert.True(result.Success);
                Assert.Equal(15, WhseStockChangeLogHelper.GetCurrentWhseProductTotalNum(connection, Store, new[] { product }, transaction));
                Assert.True(WhseStockChangeLogHelper.CheckBizChangeWhseStockResult(connection, Store, -1, EnumWhseStockChangeSourceBizType.POS销售, unknown, items, null, transaction).Success);
                transaction.Commit();
            }
            using (var transaction = connection.BeginTransaction())
            {
                Assert.False(WhseStockChangeLogHelper.CheckBizChangeWhseStockResult(connection, Store, 0, EnumWhseStockChangeSourceBizType.POS销售, rolledBack, items[0], null, transaction).Success);
                transaction.Rollback();
            }

            var log = Assert.Single(ChangeLogs(kept));
            Assert.True(log.Changed);
            Assert.Equal("it's 'quoted'", log.Remark);
            Assert.Equal($"[{Item(stockP, 5, 15)}]", log.Content);
            Assert.Equal($"[{Item(stockQ, -2, 8)}]", Assert.Single(ChangeLogs(second)).Content);
            Assert.True(Assert.Single(ChangeLogs(unknown)).Changed);
            Assert.Empty(ChangeLogs(rolledBack));
        }

        [Fact]
        public void QueryStoreStockCountBySkuIds_adds_transfer_stock_and_lock_details()
        {
            const long store = 102;
            long sku = NewId(), whse = NewId(), area = NewId(), shelf = NewId();
            // Clears store 102's warehouse, area and shelf rows so only the freshly generated ids
            // exist for it.
            Sql("DELETE FROM tb_whse WHERE store_id=@store; DELETE FROM tb_whse_area WHERE store_id=@store; DELETE FROM tb_whse_area_shelf WHERE store_id=@store;" +
                "INSERT INTO tb_whse VALUES(@whse,@store,1); INSERT INTO tb_whse_area VALUES(@area,@store,1); INSERT INTO tb_whse_area_shelf VALUES(@shelf,@store,1)",
                new { store, whse, area, shelf });
            // Product 0 and a null specset; these 7 units are the expected non-transfer stock
            // count.
            Stock(0, 7, sku, whse, area, shelf, null, store);
            // The transfer rows hold +4 and -3, yet the expected transfer count is 4, so the -3
            // row does not add into it.
            Sql(@"INSERT INTO tb_whse_trans_sku_stock(store_id,sku_id,whse_id,area_id,shelf_id,count) VALUES(@store,@sku,@whse,@area,@shelf,4),(@store,@sku,@whse,@area,@shelf,-3);
INSERT INTO v_whse_stockallot_details VALUES(900,@store,@whse,@area,@shelf,@sku,2,0,0,0),(901,@store,@whse,@area,@shelf,@sku,6,0,1,0),(902,@store,@whse,@area,@shelf,@sku,5,1,2,1);
INSERT INTO v_whse_biz_out_in_details VALUES(910,@store,@whse,@area,@shelf,@sku,3,0,0);
INSERT INTO v_pur_ret_order_details VALUES(920,@store,@whse,@area,@shelf,@sku,1,0);
INSERT INTO tb_store_order_follow(store_id,sku_id,order_status,wholesale_id,allocation_rec_total_count,pur_order_follow_rec_total_count,store_delivery_count,created_date)
VALUES(@store,@sku,1,NULL,1,2,NULL,NOW())", new { store, sku, whse, area, shelf });
            var manager = Resolve<IWhseStockManager>();
            var input = new QueryStockCountInputDto { store_id = store, sku_ids = new List<long> { sku } };

            var counts = manager.QueryStoreStockCountBySkuIds(input);
            Assert.Equal(7, counts.Single(x => !x.is_out_trans).stock_count);
            Assert.Equal(4, counts.Single(x => x.is_out_trans).stock_count);
            // lock_details stays null until is_query_biz_lock_count is set.
            Assert.Null(counts[0].lock_details);

            input.is_query_biz_lock_count = true;
            var locks = manager.QueryStoreStockCountBySkuIds(input).Single(x => !x.is_out_trans).lock_details.ToDictionary(x => x.biz_type, x => x.lock_count);
            // 调拨出库 = 7 is rows 900 (2) plus 902 (5), so row 901's 6 is not counted. 门店订数 = 3
            // matches the order-follow row's 1 + 2.
            Assert.Equal(new Dictionary<EnumWhseStockCountLockBizType, int>
            {
                [EnumWhseStockCountLockBizType.调拨出库] = 7,
                [EnumWhseStockCountLockBizType.业务出库] = 3,
                [EnumWhseStockCountLockBizType.退货供应商] = 1,
                [EnumWhseStockCountLockBizType.门店订数] = 3,
            }, locks);

            // Excluding biz 900 of type 调拨出库 drops its 2, leaving 5. The other three lock types
            // remain, so four entries stay.
            input.exclude_biz_id = 900;
            input.exclude_biz_type = EnumWhseStockCountLockBizType.调拨出库;
            var excluded = manager.QueryStoreStockCountBySkuIds(input).Single(x => !x.is_out_trans).lock_details;
            Assert.Equal(5, excluded.Single(x => x.biz_type == EnumWhseStockCountLockBizType.调拨出库).lock_count);
            Assert.Equal(4, excluded.Count);

            // Empty sku_ids and an unset store_id each throw PrileVanException with these
            // messages.
            Assert.Equal("sku_ids不能为空", Assert.Throws<PrileVanException>(() => manager.QueryStoreStockCountBySkuIds(new QueryStockCountInputDto { store_id = store, sku_ids = new List<long>() })).Message);
            Assert.Equal("未传入正确的store_id", Assert.Throws<PrileVanException>(() => manager.QueryStoreStockCountBySkuIds(new QueryStockCountInputDto { sku_ids = new List<long> { sku } })).Message);
        }
    }
}
