using PrileVan.Common.Base.Models.Dtos.PurRetDeadline;
using PrileVan.Common.Base.Models.Entitys.PurRetDeadline;
using System;

namespace PrileVan.Common.Base.Services.Interface
{
    /// <summary>
    /// 团队通用的业务规则管理器
    /// </summary>
    public interface IBizRuleManager : PrileVan.Core.Dependency.IDependency
    {
        /// <summary>
        /// 获取某个SKU在限期退货分类截止日期后的自动处理日期
        /// </summary>
        /// <param name="skuFirstTime">分类基础时间如果当前分类是Sku维度截止时间</param>
        /// <param name="todayDate">当前营业日期</param>
        /// <param name="skuInfo">SKU信息,如果传入了此参数,则肯定是用来判断是否命中分类的建议处理异常标识</param>
        ///  <returns>为null时,表示未配置分类截止时间,不应该自动处理</returns>
        DateOnly? GetDeadlinePurRetAutoHandleDate(ReturnDeadLineSkuConfigTimeDto config, PurRetDeadlineCatg deadLineCatgItem, DateTime? skuFirstTime = null, DateOnly? todayDate = null, PurRetDeadlineSkuInfoDto skuInfo = null);
    }
}
