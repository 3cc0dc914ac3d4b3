/*
 * Defines integer codes for back-office business message types and for the kind of data a message
 * carries. Each member's DescriptionAttribute text repeats the member name, so reading
 * descriptions through System.ComponentModel gives the same label as the name. Values start at one
 * and run without gaps, so zero is not a named member.
 */
using System.ComponentModel;

namespace PrileVan.Common.Base.Models
{
    /// <summary>
    /// 后台业务消息类型
    /// </summary>
    public enum EnumSysBizMsgType
    {
        [Description("门店取消已报订的订数")]
        门店取消已报订的订数 = 1,
        [Description("存在滞销商品")]
        存在滞销商品 = 2,
        [Description("存在僵尸商品")]
        存在僵尸商品 = 3,
        [Description("存在待排期的限期退货商品")]
        存在待排期的限期退货商品 = 4,
        [Description("存在商品加入爆品")]
        存在商品加入爆品 = 5,
        [Description("存在待处理的调拨出库单")]
        存在待处理的调拨出库单 = 6,
        [Description("存在待处理的新建主题指令")]
        存在待处理的新建主题指令 = 7,
        [Description("存在待处理的主题流转指令")]
        存在待处理的主题流转指令 = 8,
        [Description("存在待处理的促销指令")]
        存在待处理的促销指令 = 9,
        [Description("存在待检查的临期商品")]
        存在待检查的临期商品 = 10,
        [Description("公告需回复")]
        公告需回复 = 11,
        [Description("存在退货指令超过退物流时间未处理完成")]
        存在退货指令超过退物流时间未处理完成= 12,
        [Description("申配调拨被驳回")]
        申配调拨被驳回 = 13,
        [Description("现金采购审核通过之后通知创建人")]
        现金采购审核通过之后通知创建人 = 14,
        [Description("非当前门店员工创建调拨出库单审核不通过通知创建人")]
        非当前门店员工创建调拨出库单审核不通过通知创建人 = 15,

    }

    /// <summary>
    /// 系统业务消息的业务数据内容类型
    /// </summary>
    public enum EnumSysBizMsgDataType
    {
        [Description("链接")]
        链接 = 1,
        [Description("表格行")]
        表格行 = 2,
    }
}
