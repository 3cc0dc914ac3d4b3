/*
 * Holds the container that CommonBaseContainer.Build sets; null until then.
 */
using Autofac;

namespace PrileVan.Core.Dependency
{
    /// <summary>
    /// 全局容器：调用方构建容器后设置，Job 与跨线程调用从中开启生命周期域
    /// </summary>
    public static class IocManager
    {
        public static IContainer Container { get; set; }
    }
}
