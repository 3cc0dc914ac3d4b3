/*
 * Defines integer codes for trade business kinds, such as recharges, purchases, refunds and mall
 * operations, plus a code-to-label map. Get looks a code up in that map and returns "暂无" for codes
 * that have no label.
 */
using System;
using System.Collections.Generic;


namespace PrileVan.Common.Base.Models
{
    /// <summary>
    /// 交易业务类型
    /// </summary>
    public class TradeBizType
    {
        public const int SVCardR = 1;
        /// <summary>
        /// 小程序充值
        /// </summary>
        public const int WeChatMiniR = 5;

        /// <summary>
        /// Code 6 has no entry in List, so Get(6) returns "暂无".
        /// </summary>
        public const int PointR = 6;

        /// <summary>
        /// 购买课程
        /// </summary>
        public const int BuyC = 10;

        /// <summary>
        /// 一期
        /// </summary>
        public const int BuyCOnLine = 15;

        public const int BuyCourse = 16;
        /// <summary>
        /// 退款。取消
        /// </summary>
        public const int Refund = 21;

        /// <summary>
        /// 销售商城商品
        /// </summary>
        public const int BuyMall = 200;

        public const int RechargeMall = 201;

        public const int RefundMall = 202;


        /// <summary>
        /// The labels are Chinese display strings. BuyC (10) is labelled here as offline goods
        /// consumption.
        /// </summary>
        public static Dictionary<int, string> List = new Dictionary<int, string>()
        {
            { SVCardR,"储值充值"},
            {WeChatMiniR,"微信小程序充值" },
            { BuyC,"线下购买商品消费"},
            { BuyCOnLine,"购买商品消费" },
            {BuyCourse,"购买课程"},
            {Refund,"退款" },
            { BuyMall,"小程序商城" },               {RechargeMall,"商城充值"},
            {RefundMall,"商城退款"}
        };


        /// <summary>
        /// Linear scan over List; the first key equal to key supplies the label.
        /// </summary>
        public static string Get(int key)
        {
            foreach (var x in List)
            {
                if (key.Equals(x.Key))
                {
                    return x.Value;
                }
            }

            // Fallback for unlisted codes such as PointR.
            return "暂无";
        }

    }




}
