// Stand-in for the ChinaUMS pay gateway (银联商务) and its client: orders, refunds and transactions are kept in
// memory (static: PayManager news a channel per call) and every answer is computed from them. An order stays unpaid
// until its buyer pays, and only a test's or the example's own call to BuyerPays makes the buyer pay: before the
// submit, the order is paid at once; after it, on the next query. A test's call to RefundPeriodEnds finishes a paid
// trade (TRADE_FINISHED). It refuses what the gateway refuses: a pay code
// that is no wallet's, an unknown order, a refund past what was paid, a WeChat pay without open id.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using PrileVan.Payment.Models;
using PrileVan.Payment.Models.ChinaUMSPay;

namespace PrileVan.Payment.PayChannel
{
    public class ChinaUMSPayChannel : IPayChannel
    {
        private const string WeChat = "微信钱包";
        private const string Alipay = "支付宝钱包";
        private const string UnionPay = "银联二维码";

        private class Order
        {
            public string Mid, Tid, OrderId, Wallet, InstMid, SubOpenId, BuyerId, TransactionId, ThirdPartyOrderId;
            public int Amount, Refunded;
            public bool Paid;
            public readonly Dictionary<string, string> Refunds = new();
        }

        private record Transaction(string Mid, string Tid, DateTime Time, string TransType, decimal Amount);

        private static readonly ConcurrentDictionary<string, Order> Orders = new();
        private static readonly ConcurrentDictionary<string, bool> BuyersWhoPaid = new();
        private static readonly ConcurrentDictionary<string, bool> RefundPeriodsEnded = new();
        private static readonly List<Transaction> Transactions = new();

        private string _appId;
        private string _appKey;

        /// <summary>The buyer of the order pays it (a test's or the example's own call).</summary>
        public static void BuyerPays(string merchantOrderId) => BuyersWhoPaid[merchantOrderId] = true;

        /// <summary>The refund period of the order's trade ends: once paid, it is finished (a test's own call).</summary>
        public static void RefundPeriodEnds(string merchantOrderId) => RefundPeriodsEnded[merchantOrderId] = true;

        public void InitApp(string appId, string appKey)
        {
            _appId = appId;
            _appKey = appKey;
        }

        private static string NextId(string prefix) => prefix + DateTime.Now.ToString("yyyyMMdd") + Guid.NewGuid().ToString("N")[..16];

        private static string Hash(string value) => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(value))).ToLowerInvariant();

        private static string WalletOf(string payCode)
        {
            if (string.IsNullOrEmpty(payCode) || !payCode.All(char.IsAsciiDigit)) return null;
            var prefix = int.Parse(payCode[..2]);
            if (payCode.Length == 18 && prefix is >= 10 and <= 15) return WeChat;
            if (payCode.Length is >= 16 and <= 24 && prefix is >= 25 and <= 30) return Alipay;
            if (payCode.Length == 19 && prefix == 62) return UnionPay;
            return null;
        }

        private static string BuyerOf(string wallet, string seed)
            => wallet == Alipay ? "2088" + string.Concat(Hash(seed).Take(12).Select(c => (char)('0' + c % 10))) : "o" + Hash(seed)[..27];

        private static Order Find(string mid, string orderId) => Orders.GetValueOrDefault(mid + "|" + orderId);

        private static Order Create(string mid, string tid, string orderId, int amount, string wallet, string buyerId, string instMid = null, string subOpenId = null)
        {
            var order = new Order
            {
                Mid = mid, Tid = tid, OrderId = orderId, Amount = amount, Wallet = wallet, BuyerId = buyerId,
                InstMid = instMid, SubOpenId = subOpenId, TransactionId = NextId("UMS"),
            };
            Orders[mid + "|" + orderId] = order;
            return order;
        }

        // the buyer's payment reaches the gateway
        private static void Settle(Order order)
        {
            if (order.Paid || !BuyersWhoPaid.ContainsKey(order.OrderId)) return;
            order.Paid = true;
            order.ThirdPartyOrderId = NextId(order.Wallet == Alipay ? "2088T" : "4200");
            lock (Transactions) Transactions.Add(new Transaction(order.Mid, order.Tid, DateTime.Now, "消费", order.Amount / 100m));
        }

        private static string Refund(Order order, string refundId, int amount)
        {
            if (!order.Paid) return "原交易未支付";
            if (order.Refunds.ContainsKey(refundId)) return null;
            if (amount <= 0 || order.Refunded + amount > order.Amount) return "退款金额超出原交易可退金额";
            order.Refunds[refundId] = NextId("UMSR");
            order.Refunded += amount;
            lock (Transactions) Transactions.Add(new Transaction(order.Mid, order.Tid, DateTime.Now, "退货", -amount / 100m));
            return null;
        }

        private T Fill<T>(T output, Order order) where T : SubmitPayOutputDto
        {
            output.orderId = order.TransactionId;
            output.thirdPartyName = order.Wallet;
            output.thirdPartyBuyerId = order.BuyerId;
            if (order.Paid)
            {
                output.thirdPartyOrderId = order.ThirdPartyOrderId;
                output.thirdPartyPayInformation = $"{(order.Wallet == Alipay ? "余额" : "零钱")}:{order.Amount / 100m:0.00}";
                output.thirdPartyBuyerUserName = order.Wallet == Alipay ? order.BuyerId[..8] + "***" : "";
            }
            return output;
        }

        public Task<SubmitPayOutputDto> SubmitPayAsync(SubmitPayInputDto input)
        {
            var wallet = WalletOf(input.payCode);
            if (wallet == null) return Task.FromResult(new SubmitPayOutputDto { errCode = "ER", errInfo = "付款码无效:" + input.payCode });
            if (input.transactionAmount <= 0) return Task.FromResult(new SubmitPayOutputDto { errCode = "ER", errInfo = "交易金额无效" });
            if (Find(input.merchantCode, input.merchantOrderId)?.Paid == true)
            {
                return Task.FromResult(new SubmitPayOutputDto { errCode = "ER", errInfo = "商户订单号重复" });
            }

            var order = Create(input.merchantCode, input.terminalCode, input.merchantOrderId, input.transactionAmount, wallet, BuyerOf(wallet, input.payCode));
            Settle(order);
            return Task.FromResult(Fill(new SubmitPayOutputDto { errCode = order.Paid ? "00" : "PG", errInfo = order.Paid ? "" : "等待用户付款" }, order));
        }

        public Task<QueryPayOutputDto> QueryPayAsync(QueryPayInputDto input)
        {
            var order = Find(input.merchantCode, input.merchantOrderId);
            if (order == null) return Task.FromResult(new QueryPayOutputDto { errCode = "ER", queryFlag = "N", errInfo = "原交易不存在" });
            Settle(order);
            return Task.FromResult(Fill(new QueryPayOutputDto
            {
                errCode = "00",
                queryFlag = "Y",
                merchantOrderId = order.OrderId,
                orderStatus = !order.Paid ? "WAIT_BUYER_PAY" : RefundPeriodsEnded.ContainsKey(order.OrderId) ? "TRADE_FINISHED" : "TRADE_SUCCESS",
                queryResCode = order.Paid ? "0" : "3",
            }, order));
        }

        public Task<RefundPayOutputDto> RefundPayAsync(RefundPayInputDto input)
        {
            var order = Find(input.merchantCode, input.merchantOrderId);
            var refused = order == null ? "原交易不存在" : Refund(order, input.refundRequestId, input.transactionAmount);
            return Task.FromResult(refused == null
                ? new RefundPayOutputDto { errCode = "00", orderId = order.Refunds[input.refundRequestId] }
                : new RefundPayOutputDto { errCode = "ER", errInfo = refused });
        }

        private string Sign(params string[] fields)
            => Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(_appKey ?? ""), Encoding.UTF8.GetBytes(string.Join("\n", fields) + "\n")));

        private T WxPayRequest<T>(string subAppId, Order order) where T : WxPayRequestDto, new()
        {
            var request = new T
            {
                appId = subAppId,
                timeStamp = DateTimeOffset.Now.ToUnixTimeSeconds().ToString(),
                nonceStr = Guid.NewGuid().ToString("N"),
                package = "prepay_id=wx" + order.TransactionId,
                signType = "HMAC-SHA256",
            };
            request.paySign = Sign(request.appId, request.timeStamp, request.nonceStr, request.package);
            return request;
        }

        public string BuildAlipayPayH5Url(BuildH5PayUrlInputDto input)
        {
            var order = Create(input.mid, input.tid, input.merOrderId, input.totalAmount, Alipay, BuyerOf(Alipay, input.merOrderId), input.instMid);
            var query = HttpUtility.ParseQueryString("");
            query["msgId"] = input.msgId;
            query["mid"] = input.mid;
            query["tid"] = input.tid;
            query["instMid"] = input.instMid;
            query["merOrderId"] = input.merOrderId;
            query["totalAmount"] = input.totalAmount.ToString();
            query["orderDesc"] = input.orderDesc;
            query["notifyUrl"] = input.notifyUrl;
            query["returnUrl"] = input.returnUrl;
            query["appId"] = _appId;
            query["sign"] = Sign(_appId, order.Mid, order.Tid, order.OrderId, order.Amount.ToString());
            return "https://chinaums.standin/netpay/alipay/h5-pay?" + query;
        }

        public Task<SubmitWxPublicAccountPayOutputDto> SubmitWxPublicAccountPayAsync(SubmitWxPublicAccountPayInputDto input)
        {
            if (string.IsNullOrEmpty(input.subOpenId)) return Task.FromResult(new SubmitWxPublicAccountPayOutputDto { errCode = "INVALID_PARAM", errMsg = "subOpenId不能为空" });
            var order = Create(input.mid, input.tid, input.merOrderId, input.totalAmount, WeChat, BuyerOf(WeChat, input.merOrderId), input.instMid, input.subOpenId);
            return Task.FromResult(new SubmitWxPublicAccountPayOutputDto { errCode = "SUCCESS", jsPayRequest = WxPayRequest<WxPayRequestDto>(input.subAppId, order) });
        }

        public Task<WxMiniProgramPayUnifiedOrderAsyncOutputDto> WxMiniProgramPayUnifiedOrderAsync(WxMiniProgramPayUnifiedOrderAsyncInputDto input)
        {
            if (string.IsNullOrEmpty(input.subOpenId)) return Task.FromResult(new WxMiniProgramPayUnifiedOrderAsyncOutputDto { errCode = "INVALID_PARAM", errMsg = "subOpenId不能为空" });
            var order = Create(input.mid, input.tid, input.merOrderId, input.totalAmount, WeChat, BuyerOf(WeChat, input.merOrderId), input.instMid, input.subOpenId);
            var request = WxPayRequest<WxMiniPayRequestDto>(input.subAppId, order);
            request.return_code = request.result_code = "SUCCESS";
            return Task.FromResult(new WxMiniProgramPayUnifiedOrderAsyncOutputDto { errCode = "SUCCESS", miniPayRequest = request });
        }

        private static string RemoteRefusal(Order order, string instMid)
            => order == null ? "订单不存在" : order.InstMid != instMid ? "业务类型instMid不匹配" : null;

        public Task<QueryRemotePayStatusOutputDto> QueryRemotePayStatusAsync(QueryRemotePayStatusInputDto input)
        {
            var order = Find(input.mid, input.merOrderId);
            var refused = RemoteRefusal(order, input.instMid);
            if (refused != null) return Task.FromResult(new QueryRemotePayStatusOutputDto { errCode = "NO_ORDER", errMsg = refused });
            Settle(order);
            return Task.FromResult(new QueryRemotePayStatusOutputDto
            {
                errCode = "SUCCESS",
                status = order.Paid ? "TRADE_SUCCESS" : "WAIT_BUYER_PAY",
                totalAmount = order.Amount,
                targetOrderId = order.ThirdPartyOrderId,
                billFundsDesc = order.Paid ? $"{order.Wallet}:{order.Amount / 100m:0.00}" : null,
                buyerId = order.Paid ? order.BuyerId : null,
                subBuyerId = order.Paid ? order.SubOpenId : null,
                buyerUsername = order.Paid && order.Wallet == Alipay ? order.BuyerId[..8] + "***" : null,
            });
        }

        public Task<RefundRemotePayOutputDto> RefundRemotePayAsync(RefundRemotePayInputDto input)
        {
            var order = Find(input.mid, input.merOrderId);
            var refused = RemoteRefusal(order, input.instMid) ?? Refund(order, input.refundOrderId, input.refundAmount);
            return Task.FromResult(refused == null
                ? new RefundRemotePayOutputDto { errCode = "SUCCESS", status = "TRADE_SUCCESS", refundOrderId = input.refundOrderId }
                : new RefundRemotePayOutputDto { errCode = "REFUND_REFUSED", status = "TRADE_FAILED", errMsg = refused });
        }

        public Task<QueryRealTimeReportOutputDto> QueryRealTimeReportAsync(QueryRealTimeReportInputDto input)
        {
            var begin = DateTime.Parse(input.transBeginTime, CultureInfo.InvariantCulture);
            var end = DateTime.Parse(input.transEndTime, CultureInfo.InvariantCulture);
            int pageIdx = int.Parse(input.pageIdx), pageSize = int.Parse(input.pageSize);
            List<Transaction> matched;
            lock (Transactions)
            {
                matched = Transactions.Where(t => t.Mid == input.mchntNo && (string.IsNullOrEmpty(input.termNo) || t.Tid == input.termNo) && t.Time >= begin && t.Time <= end).ToList();
            }
            return Task.FromResult(new QueryRealTimeReportOutputDto
            {
                respCode = "00",
                finalPage = (pageIdx + 1) * pageSize >= matched.Count ? "y" : "n",
                queryResult = matched.Skip(pageIdx * pageSize).Take(pageSize)
                    .Select(t => new QueryRealTimeReportPageItemDto { transType = t.TransType, realTransAmt = t.Amount }).ToList(),
            });
        }

        public Task<UploadShoppingReceiptsOutputDto> UploadWxPayShoppingReceiptsAsync(UploadWxPayShoppingReceiptsInputDto input)
        {
            var found = Orders.Values.Any(o => o.Paid && o.Wallet == WeChat && o.Mid == input.transaction_mchid
                                               && o.ThirdPartyOrderId == input.transaction_id && (o.SubOpenId ?? o.BuyerId) == input.openid);
            return Task.FromResult(found
                ? new UploadShoppingReceiptsOutputDto { respCode = "200", respDesc = "OK" }
                : new UploadShoppingReceiptsOutputDto { respCode = "404", respDesc = "微信支付交易不存在:" + input.transaction_id });
        }

        public Task<UploadShoppingReceiptsOutputDto> UploadAlpayShoppingReceiptsAsync(UploadAlipayShoppingReceiptsInputDto input)
        {
            var unknown = input.OrderList.FirstOrDefault(r => !Orders.Values.Any(o => o.Paid && o.Wallet == Alipay
                && o.ThirdPartyOrderId == r.TradeNo && o.BuyerId == r.AlipayUid && o.Amount == (int)(r.PayAmount * 100)));
            return Task.FromResult(unknown == null
                ? new UploadShoppingReceiptsOutputDto { respCode = "10000", respDesc = "Success" }
                : new UploadShoppingReceiptsOutputDto { respCode = "40004", respDesc = "支付宝交易不存在:" + unknown.TradeNo });
        }
    }
}
