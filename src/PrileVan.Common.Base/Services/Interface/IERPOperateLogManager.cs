using PrileVan.Common.Base.Models;
using PrileVan.Common.Base.Models.Entitys.OperateLog;
using PrileVan.Core.Dependency;
using PrileVan.Core.Exceptions;
using System.Collections.Generic;

namespace PrileVan.Common.Base.Services.Interface
{
    /// <summary>
    /// 团队通用 ERP 操作日志记录服务
    /// </summary>
    public interface IERPOperateLogManager : PrileVan.Core.Dependency.IDependency
    {
        /// <summary>
        /// 批量新增操作日志记录
        /// </summary>
        void InsertOperateLogs(List<ERPOperateLog> operateLogList);

        /// <summary>
        /// 新增操作日志记录
        /// </summary>
        /// <param name="moduleType">日志模块类型</param>
        /// <param name="storeId">门店ID</param>
        /// <param name="sourceBizType">业务溯源业务类型枚举</param>
        /// <param name="sourceBizNos">业务溯源业务单据编码列表</param>
        /// <param name="curEmpId">当前员工ID</param>
        /// <param name="curEmpName">当前员工姓名</param>
        /// <param name="ip">IP</param>
        void InsertOperateLogs(EnumOperateLogModuleType moduleType, long storeId, EnumOperateLogSourceBizType sourceBizType, string[] sourceBizNos, long curEmpId, string curEmpName, string ip);

        /// <summary>
        /// 更新日志记录的最终状态
        /// </summary>
        int OperateLogComplete(long id, string responseContent);
        /// <summary>
        /// 更新日志记录的最终状态
        /// </summary>
        int OperateLogComplete(EnumOperateLogSourceBizType sourceBizType,string sourceBizNo, string responseContent);

    }
}
