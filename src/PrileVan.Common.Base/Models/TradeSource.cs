/*
 * Defines integer codes for the channel a trade came from, plus a code-to-label map. Get looks a
 * code up in that map and returns "--" when it is absent.
 */
using System;
using System.Collections.Generic;

namespace PrileVan.Common.Base.Models
{
    public class TradeSource
    {

        public const int POS = 1;
        public const int CoffeePOS = 2;
        public const int MiniProgram = 5;
        /// <summary>
        /// App, WeChatH5 and OtherReceive have no entry in List, so Get returns "--" for 10, 15 and
        /// 300.
        /// </summary>
        public const int App = 10;
        public const int WeChatH5 = 15;
        public const int SunMi = 20;
        public const int Admin = 25;
        public const int Mall = 200;
        public const int OtherReceive = 300;
        public static Dictionary<int, string> List = new Dictionary<int, string>()
        {
                 {POS,"收银POS端" },
                { CoffeePOS, "咖啡收银POS端"},
                { MiniProgram,"小程序端"},
                { SunMi, "商米机端"},
                { Admin, "后台系统端"},
                { Mall, "小程序商城" },
        };

        /// <summary>
        /// Scans List linearly for a key equal to key and returns its label.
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

            return "--";
        }
    }
}
