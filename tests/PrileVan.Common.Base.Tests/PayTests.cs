/*
 * Drives IPayManager end to end through the ChinaUMS pay channel. Each test seeds a fresh store
 * with a pay app and terminals, asks the manager to pay, query or refund, then checks the
 * StorePayLog and StorePayRefundLog rows it writes. ChinaUMSPayChannel.BuyerPays and
 * RefundPeriodEnds set what the channel reports for an order, so their order relative to the
 * manager calls decides whether a log ends paying or paid. Amounts are passed as decimals and
 * stored multiplied by 100, so 12.34 becomes 1234.
 */
using Newtonsoft.Json;
using PrileVan.Common.Base.Models;
using PrileVan.Common.Base.Models.Dtos.Pay;
using PrileVan.Common.Base.Models.Entitys.Pay;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Domain;
using PrileVan.Core.Exceptions;
using PrileVan.EntityFrameworkCore.Repositories;
using PrileVan.Payment.PayChannel;
using Xunit;

namespace PrileVan.Common.Base.Tests
{
    public class PayTests : TestBase
    {
        /// <summary>
        /// The tests expect the wallet name written on the log to follow from which of these two
        /// codes is scanned.
        /// </summary>
        private const string WeChatCode = "134567890123456789";
        private const string AlipayCode = "284567890123456789";

        /// <summary>A store with its ChinaUMS app, a POS terminal (POS 0001), the fixed-code terminal (POS 0010) and the H5/JSAPI terminal.</summary>
        private long PayStore()
        {
            // Random store ids between 100000 and 900000 keep each test's terminals and logs
            // apart.
            var store = Random.Shared.NextInt64(100_000, 900_000);
            Sql("INSERT INTO tb_sto_store(id,name) VALUES(@store,'门店')", new { store });
            // source_no SRC becomes the prefix of the channel order numbers. For example, an H5 or
            // JSAPI pay is SRC plus the order no, and a remote refund is SRC plus the refund no.
            var app = Scalar<long>("INSERT INTO tb_sto_pay_base(store_id,provider,app_id,app_key,source_no) VALUES(@store,'银联商务',@appId,'app-key','SRC'); SELECT SCOPE_IDENTITY()",
                new { store, appId = "APP" + store });
            // Terminal and merchant codes are a prefix plus the store id, which is what the
            // assertions compare, for example POS123456.
            long Terminal(string code, int channel, int index) => Scalar<long>(
                "INSERT INTO tb_sto_pay_terminal(store_id,pay_app_id,merchant_code,terminal_code,channel,order_index) VALUES(@store,@app,@merchant,@code,@channel,@index); SELECT SCOPE_IDENTITY()",
                new { store, app, merchant = "M" + store, code = code + store, channel, index });
            var pos = Terminal("POS", 1, 1);
            var fixedCode = Terminal("FIX", 1, 2);
            // The channel 2 terminal is the one named by tid in BuildAlipayPayH5Url's link.
            Terminal("H5", 2, 3);
            var posId = Scalar<long>("INSERT INTO tb_sto_pos(store_id,no) VALUES(@store,'0001'); SELECT SCOPE_IDENTITY()", new { store });
            // Links the POS terminal to the inserted pos 0001. The fixed-code terminal is linked
            // to id store + 1000000, which has no tb_sto_pos row. Orders carrying pos 0010 are
            // still expected to pay on the fixed-code terminal.
            Sql("INSERT INTO tb_sto_pay_teriminal_pos_rel(pay_teriminal_id,pos_id) VALUES(@pos,@posId),(@fixedCode,@fixedPos)", new { pos, posId, fixedCode, fixedPos = store + 1000000 });
            return store;
        }

        /// <summary>
        /// Builds 18 characters: six date digits, four upper-case hex characters, the four-digit
        /// pos and four random digits, e.g. six digits then A1B2, 0001, 4821. The scan tests expect
        /// the pos part to pick the terminal.
        /// </summary>
        private static string OrderNo(string pos = "0001")
            => DateTime.Now.ToString("yyMMdd") + Guid.NewGuid().ToString("N")[..4].ToUpper() + pos + Random.Shared.Next(1000, 9999);

        /// <summary>
        /// Takes the newest log for an order by id, since one order can be logged more than once.
        /// </summary>
        private StorePayLog PayLog(string orderNo) => Resolve<IRepository<StorePayLog, long>>().AsNoTracking()
            .Where(x => x.source_biz_no == orderNo).OrderByDescending(x => x.id).First();

        private async Task<string> PaidScan(IPayManager manager, long store, string payCode = WeChatCode, decimal amount = 10m, string pos = "0001")
        {
            var orderNo = OrderNo(pos);
            // Marks the order paid before the scan, so the manager records it as paid at once.
            ChinaUMSPayChannel.BuyerPays(orderNo);
            Assert.True((await manager.ScanCodePayOrderAsync(store, new PayOrderAsyncInputDto { order_no = orderNo, pay_code = payCode, pay_amount = amount, scene = "POS" })).Success);
            return orderNo;
        }

        [Fact]
        public async Task ScanCodePayOrderAsync_takes_the_pos_terminal_and_records_the_pay()
        {
            var manager = Resolve<IPayManager>();
            var store = PayStore();

            var paidNo = OrderNo("0010");
            ChinaUMSPayChannel.BuyerPays(paidNo);
            var paid = await manager.ScanCodePayOrderAsync(store, new PayOrderAsyncInputDto { order_no = paidNo, pay_code = WeChatCode, pay_amount = 12.34m, remark = "r" });
            var paidLog = PayLog(paidNo);
            // A successful scan returns the id of the pay log it wrote as Data.
            Assert.Equal(paidLog.id, ((CallResult<long>)paid).Data);
            Assert.Equal((EnumPayStatus.支付成功, "FIX" + store, 1234, "微信钱包"), (paidLog.status, paidLog.terminal_code, paidLog.pay_amount, paidLog.third_party_name));
            // The transaction id comes from the channel's answer.
            Assert.StartsWith("UMS", paidLog.transaction_id);

            var payingNo = OrderNo();
            // Without BuyerPays the call still succeeds. The log stays in the paying state, on the
            // POS terminal linked to pos 0001.
            Assert.True((await manager.ScanCodePayOrderAsync(store, new PayOrderAsyncInputDto { order_no = payingNo, pay_code = AlipayCode, pay_amount = 5m })).Success);
            var payingLog = PayLog(payingNo);
            Assert.Equal((EnumPayStatus.支付中, "POS" + store, "支付宝钱包"), (payingLog.status, payingLog.terminal_code, payingLog.third_party_name));
        }

        [Fact]
        public async Task ScanCodePayOrderAsync_refuses_a_bad_pay_code_a_store_without_setting_and_a_paid_order()
        {
            var manager = Resolve<IPayManager>();
            var store = PayStore();

            var badNo = OrderNo();
            // An invalid pay code comes back as a failed result, not an exception. A failed log
            // with the reason and an empty wallet name is still written.
            var bad = await manager.ScanCodePayOrderAsync(store, new PayOrderAsyncInputDto { order_no = badNo, pay_code = "999", pay_amount = 1m });
            Assert.Equal("付款码无效:999", bad.Message);
            Assert.Equal((EnumPayStatus.支付失败, "付款码无效:999", ""), (PayLog(badNo).status, PayLog(badNo).reason, PayLog(badNo).third_party_name));

            // Store -1 has no pay app, so the call throws before any pay.
            Assert.StartsWith("支付配置不存在", (await Assert.ThrowsAsync<PrileVanException>(() => manager.ScanCodePayOrderAsync(-1, new PayOrderAsyncInputDto { order_no = OrderNo() }))).Message);

            var paidNo = await PaidScan(manager, store);
            // A second scan of an order that is already paid throws instead of charging again.
            Assert.StartsWith("订单已支付", (await Assert.ThrowsAsync<PrileVanException>(() => manager.ScanCodePayOrderAsync(store, new PayOrderAsyncInputDto { order_no = paidNo, pay_code = WeChatCode, pay_amount = 10m }))).Message);
        }

        [Fact]
        public async Task QueryPayAsync_moves_the_log_to_paid_once_the_buyer_pays()
        {
            var manager = Resolve<IPayManager>();
            var store = PayStore();
            var orderNo = OrderNo();
            await manager.ScanCodePayOrderAsync(store, new PayOrderAsyncInputDto { order_no = orderNo, pay_code = WeChatCode, pay_amount = 3m });

            // Before BuyerPays the query reports pending and the log stays in the paying state.
            var waiting = await manager.QueryPayAsync(store, orderNo);
            Assert.True(waiting.Data.isPayPending);
            Assert.Equal(EnumPayStatus.支付中, PayLog(orderNo).status);

            ChinaUMSPayChannel.BuyerPays(orderNo);
            var paid = await manager.QueryPayAsync(store, orderNo);
            Assert.True(paid.Data.isPaySuccess);
            // Once paid, the log takes the channel's order id as its transaction id.
            Assert.Equal((EnumPayStatus.支付成功, paid.Data.orderId), (PayLog(orderNo).status, PayLog(orderNo).transaction_id));

            // paid, and its refund period already ended when queried
            var finishedNo = OrderNo();
            await manager.ScanCodePayOrderAsync(store, new PayOrderAsyncInputDto { order_no = finishedNo, pay_code = WeChatCode, pay_amount = 3m });
            ChinaUMSPayChannel.BuyerPays(finishedNo);
            // A refund period that has already ended still reads as paid.
            ChinaUMSPayChannel.RefundPeriodEnds(finishedNo);
            Assert.True((await manager.QueryPayAsync(store, finishedNo)).Data.isPaySuccess);
            Assert.Equal(EnumPayStatus.支付成功, PayLog(finishedNo).status);
            // An order no with no pay log throws.
            await Assert.ThrowsAsync<PrileVanException>(() => manager.QueryPayAsync(store, OrderNo()));
        }

        [Fact]
        public async Task RefundPayAsync_refunds_within_the_paid_amount()
        {
            var manager = Resolve<IPayManager>();
            var store = PayStore();
            var orderNo = await PaidScan(manager, store);

            // Refunds 4 of the 10 paid. The refund log keeps 400 and a serial number made of the
            // order no, a colon and its own id.
            var refund = await manager.RefundPayAsync(store, new RefundOrderAsyncInputDto { order_no = orderNo, refund_amount = 4m, refund_remark = "退一本" });

            Assert.True(refund.Success);
            var log = Resolve<IRepository<StorePayRefundLog, long>>().AsNoTracking().Single(x => x.transaction_id == refund.Data);
            Assert.Equal((EnumPayRefundStatus.退款成功, 400, $"{orderNo}:{log.id}"), (log.refund_status, log.refund_amount, log.serial_number));
            // After 10 - 4 only 6 remains refundable, so 6.01 throws.
            Assert.StartsWith("超出订单支付金额", (await Assert.ThrowsAsync<PrileVanException>(() =>
                manager.RefundPayAsync(store, new RefundOrderAsyncInputDto { order_no = orderNo, refund_amount = 6.01m }))).Message);
        }

        [Fact]
        public void BuildAlipayPayH5Url_builds_the_link_on_the_h5_terminal()
        {
            var manager = Resolve<IPayManager>();
            var store = PayStore();
            var orderNo = OrderNo();

            var url = manager.BuildAlipayPayH5Url(store, new BuildAlipayPayH5InputDto { order_no = orderNo, pay_amount = 8.8m, return_url = "https://r" }).Data;
            // A second link for the same order gets a new channel order number with the suffix _1
            // instead of reusing the first.
            var again = manager.BuildAlipayPayH5Url(store, new BuildAlipayPayH5InputDto { order_no = orderNo, pay_amount = 8.8m }).Data;

            Assert.Contains($"tid=H5{store}", url);
            Assert.Contains($"merOrderId=SRC{orderNo}&", url);
            Assert.Contains($"merOrderId=SRC{orderNo}_1&", again);
            var log = PayLog(orderNo);
            // The single log follows the latest link: pay_biz_no is SRC plus the order no plus _1,
            // the status is waiting to pay, and 8.8 is stored as 880.
            Assert.Equal((EnumPayStatus.待支付, $"SRC{orderNo}_1", 880), (log.status, log.pay_biz_no, log.pay_amount));
            // extern_param holds a JSON object, and its instMid is H5DEFAULT for H5 links.
            Assert.Equal("H5DEFAULT", JsonConvert.DeserializeObject<Dictionary<string, string>>(log.extern_param)["instMid"]);
        }

        [Fact]
        public async Task WxJSAPIPayAsync_and_WxMiniProgramUnifiedOrderAsync_give_the_pay_parameters()
        {
            var manager = Resolve<IPayManager>();
            var store = PayStore();

            // appId echoes the input app_id, and package carries the prepay id.
            var js = (await manager.WxJSAPIPayAsync(store, new WxJSAPIPayInputDto { order_no = OrderNo(), pay_amount = 2m, app_id = "wx-mp", open_id = "o-js" })).Data;
            Assert.Equal("wx-mp", js.appId);
            Assert.StartsWith("prepay_id=", js.package);
            Assert.NotEmpty(js.paySign);

            var miniNo = OrderNo();
            var mini = (await manager.WxMiniProgramUnifiedOrderAsync(store, new WxMiniProgramUnifiedOrderAsyncInputDto { order_no = miniNo, pay_amount = 2m, app_id = "wx-mini", open_id = "o-mini" })).Data;
            Assert.Equal(("wx-mini", "SUCCESS", "SUCCESS"), (mini.appId, mini.return_code, mini.result_code));
            // Mini-program pays are logged with instMid MINIDEFAULT.
            Assert.Equal("MINIDEFAULT", JsonConvert.DeserializeObject<Dictionary<string, string>>(PayLog(miniNo).extern_param)["instMid"]);

            // A missing open_id makes both calls throw with this message.
            Assert.Equal("subOpenId不能为空", (await Assert.ThrowsAsync<PrileVanException>(() => manager.WxJSAPIPayAsync(store, new WxJSAPIPayInputDto { order_no = OrderNo(), pay_amount = 2m }))).Message);
            Assert.Equal("subOpenId不能为空", (await Assert.ThrowsAsync<PrileVanException>(() => manager.WxMiniProgramUnifiedOrderAsync(store, new WxMiniProgramUnifiedOrderAsyncInputDto { order_no = OrderNo(), pay_amount = 2m }))).Message);
        }

        [Fact]
        public async Task QueryRemotePayAsync_by_order_no_and_by_pay_order_no()
        {
            var manager = Resolve<IPayManager>();
            var store = PayStore();
            var orderNo = OrderNo();
            // extend_attributes are stored in extern_param next to instMid and come back below as
            // externParam.
            await manager.WxJSAPIPayAsync(store, new WxJSAPIPayInputDto { order_no = orderNo, pay_amount = 12.34m, app_id = "wx-mp", open_id = "o-buyer", extend_attributes = new() { ["coupon"] = "C1" } });

            // Queried by order no before the buyer pays, the status is WAIT_BUYER_PAY and the log
            // is in the paying state.
            var waiting = await manager.QueryRemotePayAsync(orderNo);
            Assert.Equal(("WAIT_BUYER_PAY", false), (waiting.Data.status, waiting.Data.isPaySuccess));
            Assert.Equal(EnumPayStatus.支付中, PayLog(orderNo).status);

            // Remote pays are marked paid under the channel order number, SRC plus the order no,
            // not under the order no itself.
            ChinaUMSPayChannel.BuyerPays("SRC" + orderNo);
            var paid = (await manager.QueryRemotePayAsync(pay_order_no: "SRC" + orderNo)).Data;
            Assert.True(paid.isPaySuccess);
            // totalAmount is 1234, the stored form of 12.34. orderNo maps the channel number back
            // to the caller's order no.
            Assert.Equal((1234m, orderNo, "C1", "YUEDANDEFAULT"), (paid.totalAmount, paid.orderNo, paid.externParam["coupon"], paid.externParam["instMid"]));
            // The buyer's open_id is written to the log as thirdparty_buyer_id.
            Assert.Equal((EnumPayStatus.支付成功, "o-buyer"), (PayLog(orderNo).status, PayLog(orderNo).thirdparty_buyer_id));

            // With neither an order no nor a pay order no, the query fails.
            Assert.False((await manager.QueryRemotePayAsync()).Success);
        }

        [Fact]
        public async Task RefundRemotePayAsync_refunds_with_the_instMid_of_the_pay()
        {
            var manager = Resolve<IPayManager>();
            var store = PayStore();
            var orderNo = OrderNo();
            manager.BuildAlipayPayH5Url(store, new BuildAlipayPayH5InputDto { order_no = orderNo, pay_amount = 6m });
            ChinaUMSPayChannel.BuyerPays("SRC" + orderNo);
            // This query records the payment on the H5 log before the refund below.
            await manager.QueryRemotePayAsync(orderNo);

            var refund = await manager.RefundRemotePayAsync(store, new RefundOrderAsyncInputDto { order_no = orderNo, refund_no = "RF1", refund_amount = 6m });
            // The channel refund number is source_no SRC plus refund_no.
            Assert.Equal("SRCRF1", refund.Data);
            // The full 6 is already refunded, so even 0.01 more throws.
            Assert.StartsWith("超出订单支付金额", (await Assert.ThrowsAsync<PrileVanException>(() =>
                manager.RefundRemotePayAsync(store, new RefundOrderAsyncInputDto { order_no = orderNo, refund_no = "RF2", refund_amount = 0.01m }))).Message);

            var bareNo = OrderNo();
            // Writes a log straight to the table with an empty extern_param.
            Sql("INSERT INTO tb_sto_pay_log(store_id,pay_amount,source_biz_no,pay_biz_no,extern_param,create_time,status) VALUES(@store,100,@bareNo,@bareNo,'',NOW(),3)", new { store, bareNo });
            // An empty extern_param is reported in the result message rather than thrown.
            Assert.Equal("支付记录中extern_param为空", (await manager.RefundRemotePayAsync(store, new RefundOrderAsyncInputDto { order_no = bareNo, refund_amount = 1m })).Message);
        }

        [Fact]
        public async Task Upload_shopping_receipts_for_paid_wechat_and_alipay_orders()
        {
            var manager = Resolve<IPayManager>();
            var store = PayStore();
            // The WeChat receipt uses a scan order paid on the POS terminal. The Alipay receipt
            // uses an H5 order paid through the remote query.
            var weChatNo = await PaidScan(manager, store);
            var alipayNo = OrderNo();
            manager.BuildAlipayPayH5Url(store, new BuildAlipayPayH5InputDto { order_no = alipayNo, pay_amount = 9.9m });
            ChinaUMSPayChannel.BuyerPays("SRC" + alipayNo);
            await manager.QueryRemotePayAsync(alipayNo);

            Assert.True((await manager.UploadWeChatCodeShoppingReceiptsAsync(weChatNo)).Success);
            var items = new List<UploadAlipayCodeAsyncItemDto> { new() { Barcode = "978", ItemName = "书", SkuId = "S1", ItemId = "I1", QuantityDec = 1, SkuTotalPrice = 9.9m, UnitPrice = 9.9m } };
            Assert.True((await manager.UploadAlipayCodeShoppingReceiptsAsync(new UploadAlipayCodeAsyncInputDto { OrderNo = alipayNo, MerchantName = "门店", Items = items })).Success);

            // An empty order no returns a failed result with this message, for both uploads.
            Assert.Equal("订单号不能为空", (await manager.UploadWeChatCodeShoppingReceiptsAsync("")).Message);
            Assert.Equal("订单号不能为空", (await manager.UploadAlipayCodeShoppingReceiptsAsync(new UploadAlipayCodeAsyncInputDto())).Message);
        }

        [Fact]
        public async Task QueryRealTimeSummaryReport_sums_every_page_per_trans_type()
        {
            var manager = Resolve<IPayManager>();
            var store = PayStore();
            // The window starts a minute before the first pay and ends a minute after the report
            // call, so it covers every pay this test makes.
            var start = DateTime.Now.AddMinutes(-1);
            string last = null;
            // Makes 21 pays of 1 on pos 0001. The test name expects every page of the channel's
            // answer to be summed.
            for (var i = 0; i < 21; i++) last = await PaidScan(manager, store, amount: 1m);
            // This pay lands on the fixed-code terminal and is expected to stay out of the pos
            // 0001 report.
            await PaidScan(manager, store, pos: "0010");
            // Refunds half of the last pay.
            await manager.RefundPayAsync(store, new RefundOrderAsyncInputDto { order_no = last, refund_amount = 0.5m });

            var report = (await manager.QueryRealTimeSummaryReport(store, "0001", start, DateTime.Now.AddMinutes(1))).Data;

            Assert.Equal(("M" + store, "POS" + store), (report.mchntNo, report.termNo));
            Assert.Equal((21, 21m), report.items.Where(x => x.transType == "消费").Select(x => (x.transQty, x.transAmt)).Single());
            // The refund counts as a quantity of -1 with an amount of -0.5.
            Assert.Equal((-1, -0.5m), report.items.Where(x => x.transType == "退货").Select(x => (x.transQty, x.transAmt)).Single());
        }
    }
}
