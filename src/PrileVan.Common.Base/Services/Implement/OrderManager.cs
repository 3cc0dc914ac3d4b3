/*
 * Builds sales funds-flow serial numbers from "F", the current time to the second, and a Redis
 * counter shared by all callers within that second.
 */
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Dependency;
using System;
using PrileVan.Common.Base.Helpers;
using PrileVan.Common.Base.Models.Entitys.Member;
using PrileVan.Core.Domain;
using PrileVan.Core.Exceptions;
using PrileVan.EntityFrameworkCore.Repositories;

namespace PrileVan.Common.Base.Services.Implement
{
    /// <summary>
    /// 订单业务类
    /// </summary>
    public class OrderManager : IOrderManager, IDependency
    {
        /// <summary>
        /// 销售资金流水单号
        /// </summary>
        /// <returns></returns>
        public string GetFlowSerialNo()
        {
            var now = DateTime.Now;
            var nstr = now.ToString("yyMMddHHmmss");
            var cache_key = "sto_order_flow_serial_no:" + nstr;
            // The counter starts at 1 for each new second. Every call resets the key's expiry to
            // one minute. PadLeft gives at least five digits, for example a count of 3 becomes
            // "00003". It never truncates, so counts above 99999 make a longer number.
            long reqNo = RedisHelper.IncrBy(cache_key, 1);
            RedisHelper.Expire(cache_key, TimeSpan.FromMinutes(1));
            return "F" + nstr + reqNo.ToString().PadLeft(5, '0');
        }
    }

}
