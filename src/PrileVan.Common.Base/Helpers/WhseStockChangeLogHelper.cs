/*
 * Writes warehouse stock change logs and checks that a stock change actually reached the per-store
 * SKU stock table. A caller can take a product total with GetCurrentWhseProductTotalNum before
 * changing stock, then pass that total and the change items to CheckBizChangeWhseStockResult. The
 * two single-number overloads wrap their input into the tuple-list overload. That overload reads
 * the affected stock rows again and compares the before total plus the summed change with the
 * current sum. It then writes one log row per business number through WriteWhseStockChangeLogs and
 * SqlHelper.ExecInsertList, and returns a failure when the totals differ. Every query uses the
 * same connection and optional transaction.
 */
using PrileVan.Common.Base.Models;
using PrileVan.Common.Base.Models.Entitys.WhseStock;
using PrileVan.Common.Base.Models.Dtos.WhseStock;
using PrileVan.Core.Domain;
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace PrileVan.Common.Base.Helpers
{
    /// <summary>
    /// 库存变更日志相关帮助类
    /// </summary>
    public static class WhseStockChangeLogHelper
    {
        /// <summary>
        /// 获取当前「商品」库存数量总和
        /// </summary>
        public static long GetCurrentWhseProductTotalNum(DbConnection connection, long store_id, IEnumerable<long> change_product_ids, DbTransaction transaction = null)
        {
            // Returns 0 for no IDs, so no SQL with an empty IN () list is ever built.
            if (!change_product_ids.Any())
            {
                return 0;
            }
            // The sum covers every stock row of the given products in this store's SKU table,
            // across all warehouses, areas, shelves and specsets; it is read as a double and
            // truncated to long.
            return (long)connection.ExecuteScalar<double>($"SELECT SUM(count) FROM {AppConst.StoreWhseSKUStockTb(store_id)}\r\nWHERE product_id IN ({string.Join(",", change_product_ids.Distinct())})", transaction: transaction);
        }

        /// <summary>
        /// 校验当前库存变更日志的变化结果是否正确
        /// </summary>
        public static CallResult CheckBizChangeWhseStockResult(DbConnection connection, long store_id, long change_before_total, EnumWhseStockChangeSourceBizType source_biz_type, string source_biz_no, IEnumerable<WhseStockChangeItemDto> change_item_list, string remark = null, DbTransaction transaction = null, DateTime? logCreateTime = null)
        {
            // Enumerates change_item_list once with ToList and sends it as a single tuple under
            // source_biz_no.
            return CheckBizChangeWhseStockResult(connection, store_id, change_before_total, source_biz_type, new List<Tuple<string, List<WhseStockChangeItemDto>>>()
            {
                new Tuple<string, List<WhseStockChangeItemDto>>(source_biz_no,change_item_list.ToList())
            }, remark, transaction, logCreateTime);
        }

        /// <summary>
        /// 校验当前库存变更日志的变化结果是否正确
        /// </summary>
        public static CallResult CheckBizChangeWhseStockResult(DbConnection connection, long store_id, long change_before_total, EnumWhseStockChangeSourceBizType source_biz_type, string source_biz_no, WhseStockChangeItemDto whse_stock_change_item, string remark = null, DbTransaction transaction = null, DateTime? logCreateTime = null)
        {
            return CheckBizChangeWhseStockResult(connection, store_id, change_before_total, source_biz_type, new List<Tuple<string, List<WhseStockChangeItemDto>>>()
            {
                new Tuple<string, List<WhseStockChangeItemDto>>(source_biz_no,new List<WhseStockChangeItemDto>(){whse_stock_change_item})
            }, remark, transaction, logCreateTime);
        }

        /// <summary>
        /// 校验当前库存变更日志的变化结果是否正确
        /// </summary>
        public static CallResult CheckBizChangeWhseStockResult(DbConnection connection, long store_id, long change_before_total, EnumWhseStockChangeSourceBizType source_biz_type, List<Tuple<string, List<WhseStockChangeItemDto>>> change_tuple_item_list, string remark = null, DbTransaction transaction = null, DateTime? logCreateTime = null)
        {
            // An empty tuple list returns Ok without querying stock or writing any log.
            if (change_tuple_item_list.Count == 0)
            {
                return CallResult.Ok();
            }

            List<long> productIdList = new List<long>();//待变更库存的商品ID集合
            List<long> stockIdList = new List<long>();//待变更库存的库存ID集合
            long change_total = 0;//变化数量总和

            // An item is added to the product list if product_id > 0 and to the stock list if id >
            // 0, so one item can be in both; change_total sums change_num over every item
            // regardless. For example, changes of +5 and -2 give 3.
            change_tuple_item_list.ForEach(tuple =>
            {
                tuple.Item2.ForEach(item =>
                {
                    if (item.product_id > 0)
                    {
                        productIdList.Add(item.product_id);
                    }
                    if (item.id > 0)
                    {
                        stockIdList.Add(item.id);
                    }
                });
                change_total += (long)tuple.Item2.Sum(t => t.change_num);
            });

            List<WhseStockDto> whseStockDtoList = new List<WhseStockDto>();

            // Loads every row of the listed products in the store, not only the rows the items
            // touch.
            if (productIdList.Any())
            {
                whseStockDtoList.AddRange(connection.Query<WhseStockDto>($@"
SELECT id,whse_id,area_id,shelf_id,specset,product_id,count FROM {AppConst.StoreWhseSKUStockTb(store_id)} 
WHERE product_id IN ({string.Join(",", productIdList.Distinct())})", transaction: transaction).AsList());
            }

            if (stockIdList.Any())
            {
                // Adds the rows named by stock ID to the same list that the total and the item
                // lookups below use.
                whseStockDtoList.AddRange(connection.Query<WhseStockDto>($@"
SELECT id,whse_id,area_id,shelf_id,specset,product_id,count FROM {AppConst.StoreWhseSKUStockTb(store_id)} 
WHERE id IN ({string.Join(",", stockIdList.Distinct())})", transaction: transaction).AsList());
            }

            // Example: before total 100, change_total -3 and a current sum of 97 give true, but a
            // current sum still at 100 gives false. To compare like with like, the before total
            // must cover the same rows as the two queries above.
            var is_changed = change_before_total == -1 || change_before_total + change_total == (long)whseStockDtoList.Sum(t => t.count);// 本次库存变更日志的 最终数量 是否和当前 库存表汇总 一致（变化前总数不确定传-1，不比较）

            // One log row per tuple, and all of them share the same is_changed flag.
            List<WhseStockChangeLog> insertWhseStockChangeLogList = new List<WhseStockChangeLog>();

            change_tuple_item_list.ForEach(tuple =>
            {
                List<WhseStockChangeContentItemDto> changeContentItemList = new List<WhseStockChangeContentItemDto>();

                tuple.Item2.ForEach(changeItem =>
                {
                    WhseStockDto whseStockDto = null;
                    if (changeItem.product_id > 0)
                    {
                        // Matches on product, specset, warehouse, area and shelf, treating a null
                        // specset as empty; the first matching row wins.
                        whseStockDto = whseStockDtoList.FirstOrDefault(t => t.product_id == changeItem.product_id && (t.specset ?? "") == (changeItem.specset ?? "") && t.whse_id == changeItem.whse_id && t.area_id == changeItem.area_id && t.shelf_id == changeItem.shelf_id);
                    }
                    else if (changeItem.id > 0)
                    {
                        // The stock ID is used only when the item has no positive product_id.
                        whseStockDto = whseStockDtoList.FirstOrDefault(t => t.id == changeItem.id);
                    }

                    // An item whose row is not found is left out of change_content, though its
                    // change_num still counted toward change_total.
                    if (whseStockDto == null)
                    {
                        return;
                    }

                    // after_num is the row's count as read now, after the change; the counts are
                    // narrowed to int.
                    changeContentItemList.Add(new WhseStockChangeContentItemDto()
                    {
                        after_num = (int)whseStockDto.count,
                        change_num = (int)changeItem.change_num,
                        stock_id = whseStockDto.id
                    });
                });

                // create_time defaults to the local DateTime.Now; source_biz_name stores the enum
                // member's name as text.
                insertWhseStockChangeLogList.Add(new WhseStockChangeLog
                {
                    create_time = logCreateTime ?? DateTime.Now,
                    is_changed = is_changed,
                    source_biz_no = tuple.Item1,
                    source_biz_type = source_biz_type,
                    source_biz_name = source_biz_type.ToString(),
                    store_id = store_id,
                    change_content = JsonConvert.SerializeObject(changeContentItemList),
                    remark = remark
                });
            });

            // Logs are written before the result is checked, so a mismatch still inserts rows with
            // is_changed false inside the caller's transaction.
            WriteWhseStockChangeLogs(connection, transaction, insertWhseStockChangeLogList);

            if (!is_changed)
            {
                return CallResult.Fail("系统库存未修改");
            }

            return CallResult.Ok();
        }

        /// <summary>
        /// 写入库存变更日志记录
        /// </summary>
        public static void WriteWhseStockChangeLogs(DbConnection connection, DbTransaction transaction, List<WhseStockChangeLog> logs)
        {
            // An empty list skips the insert, which would otherwise do nothing anyway.
            if (logs.Any())
            {
                SqlHelper.ExecInsertList(logs, connection, transaction);
            }
        }
    }
}
