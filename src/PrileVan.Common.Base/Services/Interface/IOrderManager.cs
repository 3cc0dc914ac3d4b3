using PrileVan.Core.Dependency;

namespace PrileVan.Common.Base.Services.Interface
{
    /// <summary>
    /// 订单领域的管理器
    /// </summary>
    public interface IOrderManager : IDependency
    {
        /// <summary>
        /// 获取一个线下营销订单编号
        /// </summary>
        string GetFlowSerialNo();
    }
}
