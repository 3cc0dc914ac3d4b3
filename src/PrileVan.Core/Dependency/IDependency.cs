namespace PrileVan.Core.Dependency
{
    /// <summary>
    /// 标记接口：实现它的类按其接口注册到容器（每个生命周期域一个实例）
    /// </summary>
    public interface IDependency
    {
    }
}
