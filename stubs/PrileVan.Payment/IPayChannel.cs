// Stand-in for the ChinaUMS pay gateway client: the pay channel PayManager calls.
using PrileVan.Payment.Models;
using PrileVan.Payment.Models.ChinaUMSPay;

namespace PrileVan.Payment
{
    public interface IPayChannel
    {
        void InitApp(string appId, string appKey);

        Task<SubmitPayOutputDto> SubmitPayAsync(SubmitPayInputDto input);

        string BuildAlipayPayH5Url(BuildH5PayUrlInputDto input);

        Task<SubmitWxPublicAccountPayOutputDto> SubmitWxPublicAccountPayAsync(SubmitWxPublicAccountPayInputDto input);

        Task<WxMiniProgramPayUnifiedOrderAsyncOutputDto> WxMiniProgramPayUnifiedOrderAsync(WxMiniProgramPayUnifiedOrderAsyncInputDto input);
    }
}
