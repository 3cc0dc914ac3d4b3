/*
 * Validates warehouse SKU stock changes made by business documents, writes one change log per
 * document, and answers stock-count queries that combine physical stock, transfer stock and
 * business locks. The three CheckBizChangeWhseStockResult overloads all end in the list-of-tuples
 * version. That version gathers product and stock ids, reads the current rows from the store's SKU
 * stock table, compares totals and hands the built logs to WriteWhseStockChangeLogs.
 * QueryStoreStockCountBySkuIds reads stock rows and can attach lock details, which come from four
 * SQL fragment builders joined with union all.
 */
using PrileVan.Common.Base.Models.Entitys.WhseStock;
using PrileVan.Core.Dependency;
using PrileVan.Core.Domain;
using PrileVan.Core.Exceptions;
using PrileVan.Core.Extensions;
using PrileVan.EntityFrameworkCore.Repositories;
using PrileVan.Common.Base.Models;
using PrileVan.Common.Base.Models.Dtos.WhseStock;
using PrileVan.Common.Base.Models.Entitys;
using PrileVan.Common.Base.Services.Interface;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PrileVan.Common.Base.Services.Implement
{
    /// <summary>
    /// Keeps no state beyond the two injected repositories, so calls affect each other only through
    /// the database.
    /// </summary>
    public class WhseStockManager : IWhseStockManager, IDependency
    {
        private readonly IRepository _repository;
        /// <summary>
        /// Used only for the bulk log inserts in WriteWhseStockChangeLogs.
        /// </summary>
        private readonly IRepository<WhseStockChangeLog, long> _whseStockChangeLogRepository;

        public WhseStockManager(
            IRepository repository,
            IRepository<WhseStockChangeLog, long> whseStockChangeLogRepository
            )
        {
            this._repository = repository;
            this._whseStockChangeLogRepository = whseStockChangeLogRepository;
        }

        /// <summary>
        /// 检查业务信息库存变化信息并返回结果<br />
        /// 注：请勿进行事物包裹，以确保库存变化日志一定会入库
        /// </summary>
        /// <param name="store_id"></param>
        /// <param name="change_before_total">库存变化前总数，如果不确定请传-1</param>
        /// <param name="source_biz_type"></param>
        /// <param name="source_biz_no">业务单据号</param>
        /// <param name="changeItemList">传入的sku关联key必须是skuid，500产品按重新规定的传</param>
        /// <returns>如果返回有误信息，说明后续代码一定要继续。否则说明一定异常</returns>
        public CallResult CheckBizChangeWhseStockResult(
            long store_id, 
            long change_before_total, 
            EnumWhseStockChangeSourceBizType source_biz_type, 
            string source_biz_no,
             IEnumerable<WhseStockChangeItemDto> changeItemList,
            string remark, 
            bool is_trans, 
            DateTime? logCreateTime)=> CheckBizChangeWhseStockResult(
                store_id,
                change_before_total,
                source_biz_type, new List<Tuple<string, List<WhseStockChangeItemDto>>>() { new Tuple<string, List<WhseStockChangeItemDto>>(source_biz_no, changeItemList.ToList()) },
                remark, is_trans, logCreateTime);

        /// <summary>
        /// Wraps the single item in a one-item list inside a one-tuple list, so it gets the same
        /// checking and logging as a batch.
        /// </summary>
        public CallResult CheckBizChangeWhseStockResult(
            long store_id,
            long change_before_total,
            EnumWhseStockChangeSourceBizType source_biz_type,
            string source_biz_no,
            WhseStockChangeItemDto whse_stock_change_item,
            string remark, 
            bool is_trans, 
            DateTime? logCreateTime) => CheckBizChangeWhseStockResult(
                store_id,
                change_before_total,
                source_biz_type, 
                new List<Tuple<string, List<WhseStockChangeItemDto>>>() { new Tuple<string, List<WhseStockChangeItemDto>>(source_biz_no, new List<WhseStockChangeItemDto>() { whse_stock_change_item}) },
                remark,
                is_trans,
                logCreateTime);

        /// <summary>
        /// Each tuple pairs a business document number with its change items and yields exactly one
        /// log row. change_before_total of -1 turns off the total check, so the result is then
        /// always Ok.
        /// </summary>
        public CallResult CheckBizChangeWhseStockResult(
            long store_id,
            long change_before_total,
            EnumWhseStockChangeSourceBizType source_biz_type,
            List<Tuple<string, List<WhseStockChangeItemDto>>> change_tuple_item_list,
            string remark, 
            bool is_tran,
            DateTime? logCreateTime)
        {
            // An empty batch returns Ok at once, with no query and no log written.
            if (change_tuple_item_list.Count == 0) { return CallResult.Ok(); }
            List<long> productIdList = new List<long>();
            List<long> stockIdList = new List<long>();
            // 计算变化增量
            long change_total = 0;
            // An item with product_id > 0 goes to the product list and an item with id > 0 to the
            // stock-id list, so an item with both goes to both. change_total adds change_num over
            // every item of every tuple; for example, tuples with changes +3, -1 and +5 give 7.
            change_tuple_item_list.ForEach(tuple => {
                tuple.Item2.ForEach(item => {
                    if (item.product_id > 0) { productIdList.Add(item.product_id); }
                    if (item.id > 0) { stockIdList.Add(item.id); }
                });
                change_total += (long)tuple.Item2.Sum(t => t.change_num);
            });

            // 查找当前变化后总库存是不是等于预期
            List<WhseStockDto> whseStockDtoList = new List<WhseStockDto>();
            // Matching by product returns every row of those products across all specsets,
            // warehouses, areas and shelves, and all of them count toward the later total.
            if (productIdList.Any())
            {
                // 兼容老的500产品库存变化方式
                whseStockDtoList.AddRange(
                   this._repository.SqlQuery<WhseStockDto>(
                        $@"
SELECT id,whse_id,area_id,shelf_id,specset,product_id,count FROM {AppConst.StoreWhseSKUStockTb(store_id)} 
WHERE product_id IN ({string.Join(",", productIdList.Distinct())})"
                    ));
            }
            // Rows from this query are appended to the rows from the product query.
            if (stockIdList.Any())
            {
               whseStockDtoList.AddRange(
                   this._repository.SqlQuery<WhseStockDto>(
                        $@"
SELECT id,whse_id,area_id,shelf_id,specset,product_id,count FROM {AppConst.StoreWhseSKUStockTb(store_id)} 
WHERE id IN ({string.Join(",", stockIdList.Distinct())})"
                    ));
            }
            // The count read back is the stock after the change. For example, with
            // change_before_total 100 and change_total -5, rows summing to 95 give true and rows
            // summing to 100 give false.
            bool is_changed = change_before_total == -1 || change_before_total + change_total == (long)whseStockDtoList.Sum(t => t.count);

            // 写入库存变化日志，为了提升执行速度，此处使用集合
            List<WhseStockChangeLog> insertWhseStockChangeLogList = new List<WhseStockChangeLog>();
            // The content list holds only items that matched a stock row. A tuple whose items all
            // fail to match still gets a log, with an empty JSON array as its content.
            change_tuple_item_list.ForEach(tuple => {
                List<WhseStockChangeContentItemDto> changeContentItemList = new List<WhseStockChangeContentItemDto>();
                tuple.Item2.ForEach(changeItem => {
                    WhseStockDto? stock = null;
                    if (changeItem.product_id > 0)
                    {
                        // Product-based items must match product, specset, warehouse, area and
                        // shelf exactly, with a null specset treated the same as an empty one; the
                        // first matching row is used.
                        stock = whseStockDtoList.FirstOrDefault(t =>
                           t.product_id == changeItem.product_id &&
                            (t.specset ?? "") == (changeItem.specset ?? "") &&
                            t.whse_id == changeItem.whse_id &&
                            t.area_id == changeItem.area_id &&
                            t.shelf_id == changeItem.shelf_id
                        );
                    }
                    else if (changeItem.id>0)
                    {
                        // Lookup by stock id is used only when product_id is not positive.
                        stock = whseStockDtoList.FirstOrDefault(t => t.id == changeItem.id);
                    }
                    // This return leaves only the per-item lambda, so an unmatched item is simply
                    // left out of the log content.
                    if (stock == null) { return; }
                    // after_num is the row's current count, meaning the value after the change,
                    // and both numbers are narrowed to int here.
                    changeContentItemList.Add(new WhseStockChangeContentItemDto()
                    {
                        after_num = (int)stock.count,
                        change_num = (int)changeItem.change_num,
                        stock_id = stock.id
                    });
                });

                // 写入日志
                insertWhseStockChangeLogList.Add(new WhseStockChangeLog()
                {
                    create_time = logCreateTime ?? DateTime.Now,
                    is_changed = is_changed,
                    source_biz_no = tuple.Item1,
                    source_biz_type = source_biz_type,
                    source_biz_name = source_biz_type.ToString(),
                    store_id = store_id,
                    change_content = JsonConvert.SerializeObject(changeContentItemList),
                    remark = remark,
                });
            });
            // Logs are written before the result is decided, so a mismatch is still recorded, with
            // is_changed false, before Fail is returned.
            WriteWhseStockChangeLogs(insertWhseStockChangeLogList, is_tran);

            // 返回结果
            if (!is_changed) { return CallResult.Fail("系统库存未修改"); }
            // Reached when the total matched or the check was turned off.
            return CallResult.Ok();
        }

        /// <summary>
        /// Sums count over every stock row of the given products in the store's table. The scalar
        /// is read as double and truncated to long.
        /// </summary>
        public long GetCurrentWhseProductTotalNum(long store_id, IEnumerable<long> change_product_ids)
        {
            // An empty id list returns 0 without running a query.
            if (!change_product_ids.Any()) { return 0; }
            return (long)this._repository.ExecuteSqlScalar<double>(
                   $@"SELECT SUM(count) FROM {AppConst.StoreWhseSKUStockTb(store_id)}
WHERE product_id IN ({string.Join(",", change_product_ids.Distinct())})");
        }

        /// <summary>
        /// An empty list does nothing. When is_tran is true, the bulk insert runs inside a
        /// repository transaction; otherwise it runs on its own.
        /// </summary>
        public void WriteWhseStockChangeLogs(List<WhseStockChangeLog> logs,bool is_tran)
        {
            if (logs.Any())
            {
                if (is_tran)
                {
                    this._repository.RunInTransaction(() => {
                        this._whseStockChangeLogRepository.InsertBulk(logs, true);
                    });
                }
                else { this._whseStockChangeLogRepository.InsertBulk(logs, true); }
            }
        }

        /// <summary>
        /// 根据skuids查询门店每个sku聚合的库存数总数<br />
        /// 注：此操作会混合实际库存数和调货占用数，非物理数量
        /// </summary>
        /// <param name="input_dto"></param>
        /// <returns></returns>
        /// <exception cref="PrileVanException"></exception>
        public List<WhseStockCount> QueryStoreStockCountBySkuIds(QueryStockCountInputDto input_dto)
        {
            // sku_ids is checked before store_id, so a request with both wrong reports the sku_ids
            // error.
            if (!input_dto.sku_ids.Any()) { throw new PrileVanException("sku_ids不能为空"); }
            if (input_dto.store_id <= 0) { throw new PrileVanException("未传入正确的store_id"); }
            // The first branch returns physical rows from the store's table with is_out_trans 0.
            // The second branch groups the transfer table by store, SKU and location, counts
            // negative values as 0 (counts 4 and -2 give 4) and marks its rows is_out_trans 1. A
            // null whse_id, area_id or shelf_id leaves that level unfiltered.
            var res = this._repository.SqlQuery<WhseStockCount>(
                    $@"
select store_id,sku_id,whse_id,area_id,shelf_id,count as stock_count,0 as is_out_trans
from {AppConst.StoreWhseSKUStockTb(input_dto.store_id)} with(nolock)
where ({string.Join(" or ", input_dto.sku_ids.Select(x => $" sku_id = {x}"))})
and store_id = @store_id
and (@whse_id is null or whse_id = @whse_id)
and (@area_id is null or area_id = @area_id)
and (@shelf_id is null or shelf_id = @shelf_id )

union all 
select store_id,sku_id,whse_id,area_id,shelf_id,sum(CASE WHEN count >= 0 THEN count ELSE 0 END) as stock_count,1 as is_out_trans
from tb_whse_trans_sku_stock with(nolock)
where ({string.Join(" or ", input_dto.sku_ids.Select(x => $" sku_id = {x}"))})
and store_id = @store_id
and (@whse_id is null or whse_id = @whse_id)
and (@area_id is null or area_id = @area_id)
and (@shelf_id is null or shelf_id = @shelf_id )
group by store_id,sku_id,whse_id,area_id,shelf_id
", new { store_id = input_dto.store_id, whse_id = input_dto.whse_id, area_id = input_dto.area_id, shelf_id = input_dto.shelf_id });
            // Lock details are queried only when the caller asks for them; otherwise every row
            // keeps its default lock_details.
            if (input_dto.is_query_biz_lock_count)
            {
                // All four fragments select warehouse, area, shelf, SKU, biz_type and lock_count
                // in the same order, which lets union all line their columns up by position.
                // exclude_biz_type becomes an int, or stays null when it is not set.
                var lock_details = this._repository.SqlQuery<WhseStockLockCountDetails>(
                    $@"
                {GetStockAllotLockCountSql(input_dto)}
                union all
                {GetBizOutLockCountSql(input_dto)}
                union all
                {GetPurRetOrderLockCountSql(input_dto)}
                union all
                {GetStoOrderFollowLockCountSql(input_dto)}
",
                    new
                    {
                        store_id = input_dto.store_id,
                        whse_id = input_dto.whse_id,
                        area_id = input_dto.area_id,
                        shelf_id = input_dto.shelf_id,
                        exclude_biz_id = input_dto.exclude_biz_id,
                        exclude_biz_type = input_dto.exclude_biz_type?.ToInt(),
                    });
                // Locks are attached only to physical rows, matched on SKU, warehouse, area and
                // shelf, so transfer rows never receive lock details.
                foreach (var item in res.Where(w => w.is_out_trans == false))
                {
                    item.lock_details = lock_details
                        .Where(w => w.sku_id == item.sku_id && w.whse_id == item.whse_id && w.area_id == item.area_id && w.shelf_id == item.shelf_id)
                        .ToList();
                }
            }
            return res;
        }

        // --以下为sql脚本

        private string GetStockAllotLockCountSql(QueryStockCountInputDto input_dto)
        {
            // Counts allot-out quantities still in an open state (stock_status 0 or 1, invalid 0
            // or 2, status below 2) for the store as sender. The exclude clause removes rows only
            // when exclude_biz_type equals this fragment's type and stockallot_id equals
            // exclude_biz_id; a null id or any other type leaves every row in.
            if (!input_dto.sku_ids.Any()) { throw new PrileVanException("sku_ids不可为空"); }
            return $@"
select 
out_whse_id as whse_id,area_id,shelf_id,
sku_id,{EnumWhseStockCountLockBizType.调拨出库.ToInt()} as biz_type,sum(count) as lock_count
from v_whse_stockallot_details
where
(stock_status = 0 or stock_status = 1) and (invalid = 0 or invalid =2) and status<2
and out_store_id = @store_id
and ({string.Join(" or ", input_dto.sku_ids.Select(x => $" sku_id = {x}"))})
and (@exclude_biz_id is null or @exclude_biz_type <> {EnumWhseStockCountLockBizType.调拨出库.ToInt()} or (stockallot_id <> @exclude_biz_id and @exclude_biz_type = {EnumWhseStockCountLockBizType.调拨出库.ToInt()})) 
and (@whse_id is null or out_whse_id = @whse_id)
and (@area_id is null or area_id = @area_id)
and (@shelf_id is null or shelf_id = @shelf_id )
group by sku_id,out_whse_id,area_id,shelf_id
";
        }
        /// <summary>
        /// Counts business-out quantities whose status is 0 and invalid is 0 or 2, grouped by the
        /// outgoing warehouse and its area and shelf. The exclude clause works on biz_out_in_id in
        /// the same way as in the allot fragment.
        /// </summary>
        private string GetBizOutLockCountSql(QueryStockCountInputDto input_dto)
        {
            if (!input_dto.sku_ids.Any()) { throw new PrileVanException("sku_ids不可为空"); }
            return $@"
select 
out_whse_id as whse_id,area_id,shelf_id,
sku_id,{EnumWhseStockCountLockBizType.业务出库.ToInt()} as biz_type,sum(count) as lock_count
from v_whse_biz_out_in_details
where
status = 0 and(invalid = 0 or invalid = 2)
and out_store_id = @store_id
and ({string.Join(" or ", input_dto.sku_ids.Select(x => $" sku_id = {x}"))})
and (@exclude_biz_id is null or @exclude_biz_type <> {EnumWhseStockCountLockBizType.业务出库.ToInt()} or (biz_out_in_id <> @exclude_biz_id and @exclude_biz_type = {EnumWhseStockCountLockBizType.业务出库.ToInt()})) 
and (@whse_id is null or out_whse_id = @whse_id)
and (@area_id is null or area_id = @area_id)
and (@shelf_id is null or shelf_id = @shelf_id )
group by sku_id,out_whse_id,area_id,shelf_id
";
        }
        /// <summary>
        /// Counts supplier-return quantities with status 0, filtered by the store's own warehouse
        /// columns rather than an outgoing one, and excludes by ret_order_id under the same rule.
        /// </summary>
        private string GetPurRetOrderLockCountSql(QueryStockCountInputDto input_dto)
        {
            if (!input_dto.sku_ids.Any()) { throw new PrileVanException("sku_ids不可为空"); }
            return $@"
select 
whse_id,area_id,shelf_id,
sku_id,{EnumWhseStockCountLockBizType.退货供应商.ToInt()} as biz_type,sum(count) as lock_count
from v_pur_ret_order_details
where
status = 0
and store_id = @store_id
and ({string.Join(" or ", input_dto.sku_ids.Select(x => $" sku_id = {x}"))})
and (@exclude_biz_id is null or @exclude_biz_type <> {EnumWhseStockCountLockBizType.退货供应商.ToInt()} or (ret_order_id <> @exclude_biz_id and @exclude_biz_type = {EnumWhseStockCountLockBizType.退货供应商.ToInt()})) 
and (@whse_id is null or whse_id = @whse_id)
and (@area_id is null or area_id = @area_id)
and (@shelf_id is null or shelf_id = @shelf_id )
group by sku_id,whse_id,area_id,shelf_id
";
        }
        /// <summary>
        /// The order-follow table carries no location, so this fragment reports its locks against
        /// the store's default warehouse, area and shelf. It groups by SKU only and adds three
        /// received or delivered totals, with nulls treated as 0.
        /// </summary>
        private string GetStoOrderFollowLockCountSql(QueryStockCountInputDto input_dto)
        {
            // Each default id is the largest id flagged is_default_use for the store, or 0 when
            // none is flagged. The three lookups are extra queries run every time this fragment is
            // built.
            long default_whse_id = this._repository.ExecuteSqlScalar<long>("(select ISNULL(max(id),0) from tb_whse WHERE  store_id = @store_id and is_default_use = 1)", new { store_id=input_dto.store_id });
            long default_area_id = this._repository.ExecuteSqlScalar<long>("(select ISNULL(max(id),0) from tb_whse_area WHERE  store_id = @store_id and is_default_use = 1)", new { store_id = input_dto.store_id });
            long default_shelf_id = this._repository.ExecuteSqlScalar<long>("(select ISNULL(max(id),0) from tb_whse_area_shelf WHERE store_id = @store_id and is_default_use = 1)", new { store_id = input_dto.store_id });
            // The location filters compare the caller's ids with the default ids, so asking for
            // any other warehouse, area or shelf returns no order-follow locks.
            return $@"
select 
{default_whse_id} as whse_id,
{default_area_id} as area_id,
{default_shelf_id} as shelf_id,
sku_id,{EnumWhseStockCountLockBizType.门店订数.ToInt()} as biz_type,
SUM(ISNULL(a.allocation_rec_total_count, 0)) + SUM(ISNULL(a.pur_order_follow_rec_total_count, 0)) + SUM(ISNULL(a.store_delivery_count, 0)) as lock_count
from tb_store_order_follow as a 
where
order_status =1  and  ISNULL(wholesale_id, 0) = 0  and a.sku_id > 0 and a.created_date > '2024-8-1 00:00:00' 
and store_id = @store_id
and ({string.Join(" or ", input_dto.sku_ids.Select(x => $" sku_id = {x}"))})
and (@exclude_biz_id is null or @exclude_biz_type <> {EnumWhseStockCountLockBizType.门店订数.ToInt()} or (a.id <> @exclude_biz_id and @exclude_biz_type = {EnumWhseStockCountLockBizType.门店订数.ToInt()})) 
and (@whse_id is null or @whse_id = {default_whse_id})
and (@area_id is null or @area_id = {default_area_id})
and (@shelf_id is null or @shelf_id = {default_shelf_id})
group by sku_id
";
        }
    }
}
