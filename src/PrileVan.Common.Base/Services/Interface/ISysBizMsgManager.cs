/*
 * Declares a dependency-registered contract that sends a system business message of a given type
 * for a business id.
 */
namespace PrileVan.Common.Base.Services.Interface;

using PrileVan.Core.Dependency;

public interface ISysBizMsgManager : IDependency
{
    void SendSysBizMsg(Models.EnumSysBizMsgType type, long bizId, string content = null);
}
