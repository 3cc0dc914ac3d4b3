namespace PrileVan.Common.Base.Services.Interface;

using PrileVan.Common.Base.Models;
using PrileVan.Common.Base.Models.Dtos.WhseStock;
using PrileVan.Common.Base.Models.Entitys.WhseStock;
using PrileVan.Core.Dependency;
using PrileVan.Core.Domain;

/// <summary>
/// 静态库存管理
/// sourceBizId = null => 本单号业务
/// targetBizId = null => 本单号业务
/// targetBizId = 2    => 跨店铺业务
/// </summary>
public interface IWhseStockManager : IDependency
{
    /// <summary>
    /// 获取商品当前的静态库存数量
    /// </summary>
    /// <param name="store_id"></param>
    /// <param name="product_ids"></param>
    /// <returns></returns>
    long GetCurrentWhseProductTotalNum(long store_id, IEnumerable<long> product_ids);

    /// <summary>
    /// 检查业务变更库存结果
    /// （特殊的情况，在检查结果时，还写拒绝变更库存的日志）
    /// </summary>
    /// <param name="store_id"></param>
    /// <param name="change_before_total">变更前的总数量</param>
    /// <param name="source_biz_type"></param>
    /// <param name="source_biz_no"></param>
    /// <param name="whse_stock_change_item_list"></param>
    /// <param name="remark"></param>
    /// <param name="is_trans"></param>
    /// <param name="logCreateTime"></param>
    /// <returns></returns>
    CallResult CheckBizChangeWhseStockResult(long store_id, long change_before_total,
        EnumWhseStockChangeSourceBizType source_biz_type, string source_biz_no,
        IEnumerable<WhseStockChangeItemDto> whse_stock_change_item_list,
        string remark = null, bool is_trans = true, DateTime? logCreateTime = default);

    /// <summary>
    /// 检查业务变更库存结果
    /// （特殊的情况，在检查结果时，还写拒绝变更库存的日志）
    /// </summary>
    /// <param name="store_id"></param>
    /// <param name="change_before_total">变更前的总数量</param>
    /// <param name="source_biz_type"></param>
    /// <param name="source_biz_no"></param>
    /// <param name="whse_stock_change_item_list"></param>
    /// <param name="remark"></param>
    /// <param name="is_trans"></param>
    /// <param name="logCreateTime"></param>
    /// <returns></returns>
    CallResult CheckBizChangeWhseStockResult(long store_id, long change_before_total,
        EnumWhseStockChangeSourceBizType source_biz_type, string source_biz_no,
        WhseStockChangeItemDto whse_stock_change_item, string remark = null,
        bool is_trans = true,
        DateTime? logCreateTime = default);

    /// <summary>
    /// 检查业务变更库存结果
    /// （特殊的情况，在检查结果时，还写拒绝变更库存的日志）
    /// </summary>
    /// <param name="store_id"></param>
    /// <param name="change_before_total">变更前的总数量</param>
    /// <param name="source_biz_type"></param>
    /// <param name="change_tuple_item_list">（单号，业务更变的详情）</param>
    /// <param name="remark"></param>
    /// <param name="is_trans"></param>
    /// <returns></returns>
    CallResult CheckBizChangeWhseStockResult(long store_id, long change_before_total, EnumWhseStockChangeSourceBizType source_biz_type,
        List<Tuple<string, List<WhseStockChangeItemDto>>> change_tuple_item_list,
        string remark = null,
        bool is_trans = true,
        DateTime? logCreateTime = default);

    /// <summary>
    /// 写商品静态库存变更日志列表
    /// </summary>
    /// <param name="logList"></param>
    /// <param name="is_tran"></param>
    void WriteWhseStockChangeLogs(List<WhseStockChangeLog> logList, bool is_tran = true);

    /// <summary>
    /// 查询店铺sku库存
    /// </summary>
    /// <param name="input_dto"></param>
    List<WhseStockCount> QueryStoreStockCountBySkuIds(QueryStockCountInputDto input_dto);
}
