namespace PrileVan.Common.Base.Services.Interface;

using PrileVan.Common.Base.Models.Dtos.WechatMP;
using PrileVan.Core.Dependency;
using PrileVan.Core.Domain;

/// <summary>
/// 微信公众号方法定义接口
/// </summary>
public interface IWXMPManager : IDependency
{
    /// <summary>
    /// 获取业务状态变更模板消息数据
    /// 公众号情况3：卖家通知消息：商流变化（订单被下单，被支付，被履约，申请退款，被拒退款，被实退款，被取消）
    /// 支持跳转第三方小程序
    /// 基于“为了不侵犯用户隐私已舍弃first及remark相关字段”，因此不需要first remark，仅需要first-keyword1-keyword2-keyword3-url
    /// </summary>
    /// <param name="msgCate">字典code，类型叫：SysVerb，code如下：支付，已支付，已退款，已关闭，已接单，配送中，已完成，已拣货，已送达，退款申请，退款驳回</param>
    /// <param name="openId"></param>
    /// <param name="title"></param>
    /// <param name="content">变更内容</param>
    /// <param name="url"></param>
    /// <param name="mpAppId"></param>
    /// <param name="mpPath"></param>
    /// <returns></returns>
    SendTemplateMsgAsyncInputDto GetBizChangeTemplateMsgData(string msgCate, string openId, string title, string content, string url, string mpAppId, string mpPath);

    /// <summary>
    /// 公众号情况3：卖家通知消息：商流变化（订单被下单，被支付，被履约，申请退款，被拒退款，被实退款，被取消）
    /// 推送业务变更模板消息
    /// </summary>
    /// <param name="msgCate">字典code，类型叫：SysVerb，code如下：支付，已支付，已退款，已关闭，已接单，配送中，已完成，已拣货，已送达，退款申请，退款驳回</param>
    /// <param name="openId"></param>
    /// <param name="title"></param>
    /// <param name="content">变更内容</param>
    /// <param name="url"></param>
    /// <param name="mpAppId"></param>
    /// <param name="mpPath"></param>
    /// <param name="isDeduplication"></param>
    /// <param name="deduplicationOfSecond"></param>
    /// <returns></returns>
    bool PushBizChangeTemplateMsg(string msgCate, string openId, string title, string content, string url = null, string mpAppId = null, string mpPath = null, bool isDeduplication = true, int deduplicationOfSecond = 10 * 60);

    /// <summary>
    /// 公众号情况4：推送支付后的订阅消息
    /// 发送微信订阅消息
    /// </summary>
    /// <param name="inputDto"></param>
    /// <returns></returns>
    Task<CallResult> SendWxSubscribeMsgAsync(string accessToken, SendSubscribeMsgAsyncInputDto inputDto);

    /// <summary>
    /// 公众号情况4：推送支付后的订阅消息
    /// 发送微信模板消息异步
    /// </summary>
    /// <param name="inputDto"></param>
    /// <returns></returns>
    Task<CallResult> SendWxTemplateMsgAsync(string accessToken, SendTemplateMsgAsyncInputDto inputDto);
}
