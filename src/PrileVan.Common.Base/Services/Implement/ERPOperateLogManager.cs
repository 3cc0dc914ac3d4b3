/*
 * Records ERP operations in the erp_operate_log table. An insert creates rows flagged incomplete
 * for a batch of business numbers, and a later completion call marks matching rows done and stores
 * the response. Completion only touches rows that are still incomplete, so it pairs with an
 * earlier insert and returns the number of rows changed.
 */
using PrileVan.Common.Base.Models;
using PrileVan.Common.Base.Models.Entitys.OperateLog;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Dependency;
using PrileVan.Core.Extensions;
using PrileVan.EntityFrameworkCore.Repositories;
using Newtonsoft.Json;

namespace PrileVan.Common.Base.Services.Implement;

public class ERPOperateLogManager : IERPOperateLogManager, IDependency
{
    private readonly IOtherRepository<ERPOperateLog, long> _operateLogRepository;

    public ERPOperateLogManager(IOtherRepository<ERPOperateLog, long> operateLogRepository)
    {
        _operateLogRepository = operateLogRepository;
    }

    public void InsertOperateLogs(List<ERPOperateLog> operateLogList)
    {
        _operateLogRepository.InsertBulk(operateLogList);
    }

    /// <summary>
    /// Creates one row per entry of sourceBizNos, all with the same timestamp. Each row's
    /// request_content holds the whole array as JSON, not just its own number. Example: two numbers
    /// yield two rows, each with the same two-element JSON array.
    /// </summary>
    public void InsertOperateLogs(EnumOperateLogModuleType moduleType, long storeId,
        EnumOperateLogSourceBizType sourceBizType, string[] sourceBizNos, long curEmpId, string curEmpName, string ip)
    {
        var now = DateTime.Now;
        var operateLogList = sourceBizNos.Select(no => new ERPOperateLog
        {
            module_type = moduleType,
            source_biz_type = sourceBizType,
            create_time = now,
            emp_id = curEmpId,
            emp_name = curEmpName,
            is_complete = false,
            request_content = JsonConvert.SerializeObject(sourceBizNos),
            source_biz_no = no,
            source_ip = ip,
            store_id = storeId,
            source_biz_name = sourceBizType.ToString()
        }).ToList();
        _operateLogRepository.InsertBulk(operateLogList);
    }

    public int OperateLogComplete(EnumOperateLogSourceBizType sourceBizType, string sourceBizNo,
        string responseContent)
    {
        var now = DateTime.Now;
        // Because of is_complete=0, a repeated call matches nothing and returns 0. The enum is
        // sent as its integer value.
        const string sql = @"UPDATE erp_operate_log 
            SET is_complete=1,response_content = @response_content, complete_time = @now, update_time = @now 
            WHERE source_biz_no = @source_biz_no AND source_biz_type=@source_biz_type AND is_complete=0";
        return _operateLogRepository.ExecuteSqlRaw(sql,
            new
            {
                source_biz_no = sourceBizNo,
                source_biz_type = sourceBizType.ToInt(),
                response_content = responseContent,
                now
            });
    }

    /// <summary>
    /// Completes a single row by id under the same only-if-incomplete rule.
    /// </summary>
    public int OperateLogComplete(long id, string responseContent)
    {
        var now = DateTime.Now;
        const string sql = @"UPDATE erp_operate_log 
            SET is_complete=1,response_content = @response_content, complete_time = @now, update_time = @now 
            WHERE id=@id AND is_complete=0";
        return _operateLogRepository.ExecuteSqlRaw(sql, new { id, response_content = responseContent, now });
    }
}
