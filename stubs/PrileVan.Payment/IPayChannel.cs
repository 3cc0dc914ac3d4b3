// Stand-in for the ChinaUMS pay gateway client: the pay channel PayManager calls.
namespace PrileVan.Payment
{
    public interface IPayChannel
    {
        void InitApp(string appId, string appKey);
    }
}
