/*
 * Defines integer codes for payment methods, grouped as third-party, stored-value, offline,
 * POS-side, mall and expense methods, plus the PayMethods map from code to Chinese display label.
 * Get turns a code into its label through that map, while GetName uses reflection to return the
 * constant's own identifier. Each constant has a distinct value, so either lookup finds at most
 * one match. Several constants, such as Mixed, MixPoint, ZHCPoint, Signing and
 * CorporateAccountTransfer, have no map entry, so Get reports them as unknown even though GetName
 * still resolves them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace PrileVan.Common.Base.Models
{
    /// <summary>
    /// 支付方式
    /// </summary>
    public class PayMethod
    {
        #region 第三方支付

        #region 微信支付
        /// <summary>
        /// 微信被扫
        /// </summary>
        public const int WeChatCode = 11;
        /// <summary>
        /// 微信JSP支付
        /// </summary>
        public const int WeChatJsApi = 12;
        /// <summary>
        /// 小程序支付
        /// </summary>
        public const int WeChatMini = 13;
        /// <summary>
        /// 微云扫码支付场景
        /// </summary>
        public const int WeChatNative = 14;
        /// <summary>
        /// 微信app
        /// </summary>
        public const int WeChatApp = 15;
        /// <summary>
        /// 微信H5支付
        /// </summary>
        public const int WeChatH5 = 16;
        #endregion

        #region 支付宝支付
        /// <summary>
        /// Code 21; PayMethods labels it as an Alipay scan payment.
        /// </summary>
        public const int AliPayCode = 21;
        /// <summary>
        /// Code 22 is declared in the Alipay region, but PayMethods labels it as a UnionPay
        /// QuickPass scan.
        /// </summary>
        public const int ChinaUnionPay = 22;
        #endregion

        /// <summary>
        /// 电子钱包
        /// </summary>
        public const int EWallet = 31;

        /// <summary>
        /// 悦收银支付
        /// </summary>
        public const int Pay1 = 32;

        /// <summary>
        /// 商盈通支付
        /// </summary>
        public const int Pay2 = 33;

        #endregion

        /// <summary>
        /// 储值卡支付
        /// </summary>
        public const int SVCard = 41;

        #region 线下支付

        /// <summary>
        /// 现金支付
        /// </summary>
        public const int Cash = 51;

        /// <summary>
        /// 刷卡支付
        /// </summary>
        public const int BankCard = 61;
        #endregion

        #region POS端使用
        /// <summary>
        /// 储值卡与直接付款组合支付
        /// </summary>
        public const int Mixed = 100;

        /// <summary>
        /// 积分+剩余金额
        /// </summary>
        public const int MixPoint = 101;

        /// <summary>
        /// 积分抵扣销售额
        /// </summary>
        public const int MixSubstituteSale = 102;
        /// <summary>
        /// 配送卡
        /// </summary>
        public const int DeliveryCard = 103;

        /// <summary>
        /// Code 104, labelled as a Meituan payment in PayMethods.
        /// </summary>
        public const int MeiTuan = 104;

        /// <summary>
        /// 代金券
        /// </summary>
        public const int ResourcesVouchers = 105;

        /// <summary>
        /// 珠海银联积分支付
        /// </summary>
        public const int ZHCPoint = 106;
        /// <summary>
        /// 会员签约扣款支付方式
        /// </summary>
        public const int Signing = 107;

        /// <summary>
        /// 对公账户转账汇款
        /// </summary>
        public const int CorporateAccountTransfer = 108;


        /// <summary>
        /// 优惠券
        /// </summary>
        public const int Coupon = 109;


        /// <summary>
        /// Code 110, shown as corporate account in PayMethods; it is separate from
        /// CorporateAccountTransfer (108), which has no label.
        /// </summary>
        public const int BusinessAccount = 110;
        /// <summary>
        /// 商城微信支付
        /// </summary>
        public const int MallPay = 200;
        #endregion

        /// <summary>
        /// 支付方式
        /// </summary>
        public static Dictionary<int, string> PayMethods = new Dictionary<int, string>()
                                   {
                                        {Pay1,"悦收银" },
                                        { Pay2,"商盈通" },
                                        { WeChatCode,"微信付款码"},
                                        { WeChatJsApi,"微信JSAPI"},
                                        { WeChatMini,"微信小程序"},
                                        { WeChatNative,"微信原生"},
                                        { WeChatApp,"微信APP"},
                                        { WeChatH5,"微信H5"},
                                        { AliPayCode,"支付宝扫码"},
                                        { EWallet,"电子钱包"},
                                        { SVCard,"储值卡"},
                                        { Cash,"现金"},
                                        { BankCard,"刷卡"},
                                        { ChinaUnionPay ,"云闪付扫码"},
                                        { DeliveryCard ,"商场提货卡"},
                                        { MeiTuan,"美团支付"},
                                        { ResourcesVouchers ,"代金券"},
                                        { Coupon,"优惠券"},
                                        { Free ,"免单"},
                                        { Zero ,"零价销售"},
                                        { BusinessAccount ,"对公账户"},
                                        { MallPay ,"微信线上商城"}
                                   };

        /// <summary>
        /// Returns the display label for a payment code, or "--" when the code has no entry, for
        /// example Get(100) for Mixed.
        /// </summary>
        public static string Get(int key)
        {
            // Reads the shared static dictionary at call time, so entries added to PayMethods
            // later are also found.
            foreach (var x in PayMethods)
            {
                if (key.Equals(x.Key))
                {
                    return x.Value;
                }
            }
            // A code missing from PayMethods gets this placeholder instead of an exception.
            return "--";
        }

        /// <summary>
        /// Returns the identifier of the constant whose value equals key, for example GetName(21)
        /// gives "AliPayCode", or "" when no field matches.
        /// </summary>
        public static string GetName(int key)
        {
            // GetFields with no arguments returns the public fields, which here are all the const
            // codes plus the static PayMethods dictionary.
            foreach (FieldInfo x in typeof(PayMethod).GetFields())
            {
                int val = 0;
                // GetValue(null) works because every public field is static or const. The
                // PayMethods dictionary's ToString text is not a number, so TryParse skips that
                // field.
                if (int.TryParse(x.GetValue(null).ToString(), out val))
                {
                    if (key == val)
                    {
                        return x.Name;
                    }
                }

            }
            // Empty string rather than "--" signals an unknown code here, unlike Get.
            return "";
        }

        #region 费用支付方式
        /// <summary>
        /// 零元销售
        /// </summary>
        public const int Zero = 1;

        /// <summary>
        /// 费用（免单）
        /// </summary>
        public const int Free = 2;
        #endregion
    }
}
