/*
 * Records and drives store payments through ChinaUMSPayChannel. Each entry point loads a store's
 * app credentials, merchant code and terminal code from tb_sto_pay_base and tb_sto_pay_terminal,
 * builds a channel request, logs it, and keeps a StorePayLog or StorePayRefundLog row in step with
 * the reply. The payment entry points insert a log row at 待支付 before calling the channel.
 * QueryPayAsync and QueryRemotePayAsync later move only rows still at 待支付 or 支付中. Terminal codes
 * come either from the POS number embedded in an order number or from a terminal channel, and both
 * lookups are cached in per-instance lists with sliding expiry. Remote payments store an instMid
 * value in the log's extern_param JSON, and the remote query and remote refund read it back.
 */
using PrileVan.Common.Base.Models;
using PrileVan.Common.Base.Models.Dtos.Pay;
using PrileVan.Common.Base.Models.Entitys.Pay;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Dependency;
using PrileVan.Core.Domain;
using PrileVan.Core.Exceptions;
using PrileVan.EntityFrameworkCore.Repositories;
using PrileVan.Payment;
using PrileVan.Payment.Models;
using PrileVan.Payment.Models.ChinaUMSPay;
using PrileVan.Payment.PayChannel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Text;
using System.Text.RegularExpressions;

namespace PrileVan.Common.Base.Services.Implement
{
    /// <summary>
    /// Besides the repositories, this class holds two terminal-code caches, so cached entries live
    /// only as long as this PayManager instance.
    /// </summary>
    public class PayManager : IPayManager, IDependency
    {
        /// <summary>
        /// Runs raw SQL (SqlQuery, ExecuteSqlScalar, ExecuteSqlRaw) against the pay tables. The
        /// typed repositories below handle entity inserts, updates and LINQ lookups.
        /// </summary>
        private readonly IRepository _repository;
        private readonly IRepository<StorePayLog, long> _storePayLogRepository;
        private readonly IRepository<StorePayRefundLog, long> _storePayRefundLogRepository;
        private readonly ILogger<PayManager> _logger;

        /// <summary>
        /// Key of the instMid entry in the StorePayLog.extern_param JSON. BuildAlipayPayH5Url,
        /// WxJSAPIPayAsync and WxMiniProgramUnifiedOrderAsync write it, and QueryRemotePayAsync and
        /// RefundRemotePayAsync read it back.
        /// </summary>
        private const string EXTEND_ATTRIBUTES_instMid = "instMid";

        /// <summary>
        /// Provider value that GetPaySetting, GetPayTerminalCodeByChannel and RefundRemotePayAsync
        /// filter tb_sto_pay_base on. Configuration rows with any other provider are not used by
        /// those queries.
        /// </summary>
        private const string PAY_PROVIDER_UNIONPAY = "银联商务";

        /// <summary>
        /// Serialises the Remove and Add calls on both cache lists. A refresh does its Remove and
        /// Add inside one lock, so the old and new entries for a key are swapped together.
        /// </summary>
        private readonly object _lockObj = new object();

        /// <summary>
        /// Only rows in these two statuses are overwritten by query results. Rows at 支付成功 or 支付失败
        /// keep their status when QueryPayAsync or QueryRemotePayAsync runs again.
        /// </summary>
        private readonly EnumPayStatus[] _pendingPayStatus = new EnumPayStatus[] { EnumPayStatus.待支付, EnumPayStatus.支付中 };

        /// <summary>
        /// POS-number cache: Item1 is the POS number, Item2 the store id, Item3 the terminal code
        /// and Item4 the expiry time. Each hit pushes the expiry to 30 minutes from now.
        /// </summary>
        private readonly List<Tuple<string, long, string, DateTime>> _terminalPosList = new List<Tuple<string, long, string, DateTime>>();

        /// <summary>
        /// Channel cache with the same layout, except that Item1 holds the terminal channel. Each
        /// hit or reload pushes the expiry to one day from now.
        /// </summary>
        private readonly List<Tuple<EnumPayTerminalChannel, long, string, DateTime>> _terminalChannelList = new List<Tuple<EnumPayTerminalChannel, long, string, DateTime>>();

        public PayManager(IRepository repository, IRepository<StorePayLog, long> storePayLogRepository, IRepository<StorePayRefundLog, long> storePayRefundLogRepository, ILogger<PayManager> logger)
        {
            _repository = repository;
            _storePayLogRepository = storePayLogRepository;
            _storePayRefundLogRepository = storePayRefundLogRepository;
            _logger = logger;
        }

        // 取配置第一行
        private PaySettingDto? GetPaySetting(long store_id, string? terminal_code = null)
        {
            // Holds the optional terminal filter. When no terminal code is given it stays empty,
            // and the query then matches every terminal row for the store and provider.
            StringBuilder bld = new StringBuilder();
            var param = new Dictionary<string, object>
            {
                {"store_id",store_id },
                {"provider",PAY_PROVIDER_UNIONPAY}
            };
            // Only the clause text goes into the SQL string. The terminal code itself is bound as
            // the @terminal_code parameter.
            if (!string.IsNullOrEmpty(terminal_code))
            {
                bld.AppendLine(" AND b.terminal_code=@terminal_code");
                param.Add("terminal_code", terminal_code);
            }
            // Joins each pay app to its terminals on both id and store, sorts by order_index and
            // keeps the first row. The result is null when nothing matches, and every caller in
            // this class throws in that case.
            return _repository.SqlQuery<PaySettingDto>($@"
SELECT a.app_id,a.app_key,b.merchant_code,b.terminal_code,a.source_no FROM tb_sto_pay_base a
JOIN tb_sto_pay_terminal b ON a.id=b.pay_app_id AND a.store_id=b.store_id
WHERE a.store_id=@store_id AND a.provider=@provider {bld}
ORDER BY order_index
;", param)
                .FirstOrDefault();
        }

        /// <summary>
        /// Resolves the terminal for an order number from the POS number embedded in it. A live
        /// _terminalPosList entry is used first; otherwise the code is loaded through
        /// GetTerminalCodeByPosNo. Returns null when the pattern does not match or the POS has no
        /// terminal, and GetPaySetting is then left unfiltered.
        /// </summary>
        private string? GetPayTerminalCodeByOrderNo(long storeId, string orderNo)
        {
            string? posNo;
            string? terminalCode = null;
            // The pattern is 6 digits, 4 uppercase letters or digits, the 4-digit POS number
            // (group 1), 4 more digits, an optional T and an optional colon followed by digits.
            // For 123456AB1200105678 the POS number is 0010, and 123456AB1200105678T:2 gives the
            // same.
            var match = Regex.Match(orderNo, @"^\d{6}[A-Z0-9]{4}(\d{4})\d{4}[T]?(:[0-9]+)?$");
            if (match.Success && match.Groups.Count > 1)
            {
                posNo = match.Groups[1].Value;
                if (string.IsNullOrEmpty(posNo)) return terminalCode;
                var now = DateTime.Now;
                bool is_reset_list = false;
                // Entries are keyed by POS number and store id together, so equal POS numbers in
                // different stores get separate entries.
                var terminalCodeListItem = _terminalPosList.FirstOrDefault(x => x.Item1 == posNo && x.Item2 == storeId);
                if (terminalCodeListItem == null)
                {
                    is_reset_list = true;
                }
                else if (terminalCodeListItem.Item4 < now)
                {
                    // 如果过期，则数据更新
                    is_reset_list = true;
                    // The expired entry is removed before the reload, so the fresh entry added
                    // below does not sit next to a stale one.
                    lock (_lockObj) { _terminalPosList.Remove(terminalCodeListItem); }
                }
                else
                {
                    // A hit returns the cached code and re-adds the entry with an expiry 30
                    // minutes from now. A POS used at least every 30 minutes therefore never
                    // reloads.
                    terminalCode = terminalCodeListItem.Item3;
                    lock (_lockObj)
                    {
                        _terminalPosList.Remove(terminalCodeListItem);
                        _terminalPosList.Add(new Tuple<string, long, string, DateTime>(posNo, storeId, terminalCode, now.AddMinutes(30)));
                    }
                }
                if (is_reset_list)
                {
                    terminalCode = GetTerminalCodeByPosNo(storeId, posNo);
                    // Null or empty results are not cached, so a POS with no terminal is queried
                    // again on every call.
                    if (!string.IsNullOrEmpty(terminalCode))
                    {
                        lock (_lockObj)
                        {
                            _terminalPosList.Add(new Tuple<string, long, string, DateTime>(posNo, storeId, terminalCode, now.AddMinutes(30)));
                        }
                    }
                }
            }
            return terminalCode;
        }

        // 通过支付渠道获取支付终端号
        private string GetPayTerminalCodeByChannel(long storeId, EnumPayTerminalChannel channel)
        {
            // Uses the same sliding cache scheme as GetPayTerminalCodeByOrderNo, keyed by channel
            // and store id. Each hit or reload extends the entry by one day instead of 30 minutes.
            string? terminalCode = null;
            var terminalCodeListItem = _terminalChannelList.FirstOrDefault(x => x.Item1 == channel && x.Item2 == storeId);
            var now = DateTime.Now;
            bool is_reset_list = false;
            if (terminalCodeListItem == null)
            {
                is_reset_list = true;
            }
            else if (terminalCodeListItem.Item4 < now)
            {
                // 如果过期，则数据更新
                is_reset_list = true;
                lock (_lockObj) { _terminalChannelList.Remove(terminalCodeListItem); }
            }
            else
            {
                terminalCode = terminalCodeListItem.Item3;
                lock (_lockObj)
                {
                    _terminalChannelList.Remove(terminalCodeListItem);
                    _terminalChannelList.Add(new Tuple<EnumPayTerminalChannel, long, string, DateTime>(channel, storeId, terminalCode, now.AddDays(1)));
                }
            }
            if (is_reset_list)
            {
                // Reads the terminal configured for this channel among the store's configurations
                // for the provider. The query has no ORDER BY, so it does not fix which row comes
                // first when several terminals share the channel.
                terminalCode = _repository.ExecuteSqlScalar<string>($@"SELECT terminal_code FROM tb_sto_pay_terminal a
JOIN tb_sto_pay_base b ON a.pay_app_id=b.id AND a.store_id=b.store_id
WHERE a.store_id=@store_id AND b.provider=@provider AND channel=@channel", new { store_id = storeId, channel = channel, provider = PAY_PROVIDER_UNIONPAY });
                // A missing terminal is not cached and the method returns null. Callers pass that
                // null to GetPaySetting, which then takes the store's first configuration row.
                if (!string.IsNullOrEmpty(terminalCode))
                {
                    lock (_lockObj)
                    {
                        _terminalChannelList.Add(new Tuple<EnumPayTerminalChannel, long, string, DateTime>(channel, storeId, terminalCode, now.AddDays(1)));
                    }
                }
            }
            return terminalCode;
        }

        /// <summary>
        /// Maps a POS number to a terminal code through tb_sto_pay_teriminal_pos_rel. Unlike
        /// GetPaySetting and the channel lookup, neither query here filters on provider.
        /// </summary>
        private string? GetTerminalCodeByPosNo(long storeId, string posNo)
        {
            if (posNo == "0010")    //固定码，对应配置：店铺ID+1000000
            {
                // For 0010 the POS is not matched by number. Instead the relation's pos_id must
                // equal the store id plus 1000000, so store 25 needs a relation row with pos_id
                // 1000025.
                return _repository.ExecuteSqlScalar<string>($@"
SELECT
terminal.terminal_code
FROM
tb_sto_store a 
JOIN tb_sto_pay_teriminal_pos_rel rel ON a.id+1000000 = rel.pos_id
JOIN tb_sto_pay_terminal terminal ON rel.pay_teriminal_id=terminal.id
WHERE a.id=@storeId", new { storeId = storeId });
            }
            else
            {
                // Other POS numbers are matched on tb_sto_pos.no within the store, and the
                // terminal must belong to the same store as the POS.
                return _repository.ExecuteSqlScalar<string>($@"
SELECT b.terminal_code FROM tb_sto_pay_teriminal_pos_rel a
JOIN tb_sto_pay_terminal b ON a.pay_teriminal_id=b.id
JOIN tb_sto_pos c ON a.pos_id=c.id AND b.store_id=c.store_id
WHERE c.store_id=@storeId AND c.no=@no", new { storeId = storeId, no = posNo });
            }
        }

        /// <summary>
        /// Classifies a customer payment code by its digit pattern, and the first matching pattern
        /// wins. Null, empty and unrecognised codes all give an empty string.
        /// </summary>
        public string GetThirdPartyNameByPayCode(string pay_code)
        {
            string third_party_name = "";
            if (string.IsNullOrEmpty(pay_code))
            {
                return third_party_name;
            }
            // Matches exactly 18 digits whose first two are 10 to 16, for example
            // 134567890123456789.
            if (Regex.IsMatch(pay_code, @"^1[0-6][0-9]{16}$"))
            {
                third_party_name = "微信钱包";
            }
            else if (Regex.IsMatch(pay_code, @"^[2-3][0-9]{15,23}$"))
            {
                // Reached for 16 to 24 digits starting with 2 or 3, for example the 16-digit code
                // 2812345678901234.
                third_party_name = "支付宝钱包";
            }
            else if (Regex.IsMatch(pay_code, @"^62[0-9]{17}$"))
            {
                // Reached for 19 digits starting with 62. The three patterns cannot overlap
                // because their leading digits differ.
                third_party_name = "银联二维码";
            }
            return third_party_name;
        }

        // 主扫支付
        public async Task<CallResult> ScanCodePayOrderAsync(long storeId, PayOrderAsyncInputDto inputDto)
        {
            // The terminal comes from the POS number inside the order number. When none is found,
            // GetPaySetting falls back to the store's first configuration row.
            var terminalCode = GetPayTerminalCodeByOrderNo(storeId, inputDto.order_no);
            var paySetting = GetPaySetting(storeId, terminalCode);
            if (paySetting == null) throw new PrileVanException($"支付配置不存在，storeId:{storeId},terminalCode:{terminalCode}");

            // A new channel object is created for each call and given the chosen configuration's
            // app credentials before any request is sent.
            IPayChannel payChannel = new ChinaUMSPayChannel();
            payChannel.InitApp(paySetting.app_id, paySetting.app_key);

            // 订单号是否已经是支付成功状态
            if (await _storePayLogRepository.ExistAsync(x => x.source_biz_no == inputDto.order_no && x.status == EnumPayStatus.支付成功))
            {
                // The paid check looks only at the order number and status, with no store filter.
                // Any 支付成功 row for this order number blocks a new payment.
                throw new PrileVanException("订单已支付，orderNo:" + inputDto.order_no);
            }

            // The log row is written at 待支付 before the channel call, so the attempt is recorded
            // even if SubmitPayAsync throws. Amounts become cents by multiplying by 100 and
            // casting to int, which truncates: 12.345 becomes 1234. Here pay_biz_no is the plain
            // order number, without the source_no prefix that GetPayBizNo adds.
            StorePayLog payLog = new StorePayLog()
            {
                create_time = DateTime.Now,
                extern_param = JsonConvert.SerializeObject(inputDto.extend_attributes),
                merchant_code = paySetting.merchant_code,
                terminal_code = paySetting.terminal_code,
                pay_amount = (int)(inputDto.pay_amount * 100),
                source_biz_no = inputDto.order_no,
                source_biz_remark = inputDto.remark,
                pay_biz_no = inputDto.order_no,
                store_id = storeId,
                status = EnumPayStatus.待支付,
                pay_code = inputDto.pay_code,
                third_party_name = GetThirdPartyNameByPayCode(inputDto.pay_code)
            };
            await _storePayLogRepository.InsertAsync(payLog, true);
            // transactionAmount takes the cent value already stored on the log, so the request and
            // the record carry the same amount.
            SubmitPayInputDto inputModel = new SubmitPayInputDto()
            {
                merchantCode = paySetting.merchant_code,
                terminalCode = paySetting.terminal_code,
                transactionAmount = payLog.pay_amount,
                merchantOrderId = payLog.source_biz_no,
                merchantRemark = payLog.source_biz_remark,
                payCode = inputDto.pay_code,
                srcReserved = "扫码支付",
                orderDesc = (inputDto.scene + "订单：" + payLog.source_biz_no),
                ip = inputDto.ip   //非必填
            };
            // When the caller asks to wait for the result, invocationMode is set to an empty
            // string. How that value is treated is up to SubmitPayAsync.
            if (inputDto.is_wait_pay_result)
            {
                inputModel.invocationMode = string.Empty;
            }
            _logger.LogInformation("提交扫码支付[" + payLog.source_biz_no + "]：" + JsonConvert.SerializeObject(inputModel));
            var output = await payChannel.SubmitPayAsync(inputModel);
            _logger.LogInformation("扫码支付响应[" + payLog.source_biz_no + "]：" + JsonConvert.SerializeObject(output));
            // An errCode of PG is not treated as a failure. The row moves to 支付中 and the method
            // still returns Ok with the log id, and the final state is then settled through
            // QueryPayAsync.
            if (output.IsResultSuccess || output.errCode == "PG")
            {
                // Only a full success copies the channel's order id and payer details onto the
                // row.
                if (output.IsResultSuccess)
                {
                    payLog.transaction_id = output.orderId;
                    payLog.third_party_name = output.thirdPartyName;
                    payLog.thirdparty_order_id = output.thirdPartyOrderId;
                    payLog.thirdparty_pay_info = output.thirdPartyPayInformation;
                    payLog.thirdparty_buyer_name = output.thirdPartyBuyerUserName;
                    payLog.thirdparty_buyer_id = output.thirdPartyBuyerId;
                    payLog.status = EnumPayStatus.支付成功;
                    payLog.update_time = DateTime.Now;
                    await _storePayLogRepository.UpdateAsync(payLog, true);
                }
                else
                {
                    payLog.status = EnumPayStatus.支付中;
                    payLog.update_time = DateTime.Now;
                    await _storePayLogRepository.UpdateAsync(payLog, true);
                }
                return CallResult.Ok(payLog.id);
            }
            // Any other reply marks the row 支付失败 with errInfo as the reason. A new attempt with
            // the same order number then passes the paid check, because this row is not 支付成功.
            payLog.status = EnumPayStatus.支付失败;
            payLog.reason = output.errInfo;
            payLog.update_time = DateTime.Now;
            await _storePayLogRepository.UpdateAsync(payLog, true);
            return CallResult.Fail(output.errInfo);
        }

        /// <summary>
        /// Asks the channel for the state of a scan-code order and brings the newest non-failed log
        /// row for that store and order number up to date.
        /// </summary>
        public async Task<CallResult<QueryPayAsyncOutputDto>> QueryPayAsync(long store_id, string order_no)
        {
            var payChannel = new ChinaUMSPayChannel();
            // No terminal is passed, so the credentials come from the store's first configuration
            // row. The request itself uses the merchant and terminal codes saved on the log.
            var paySetting = GetPaySetting(store_id);
            if (paySetting == null) throw new PrileVanException($"支付配置不存在，store_id:{store_id}");
            payChannel.InitApp(paySetting.app_id, paySetting.app_key);

            // Tracking is on so that UpdateAsync saves the entity changed below. Failed rows are
            // skipped, so if the only rows for the order are 支付失败, the method throws.
            var payLog = await _storePayLogRepository.AsTracking().Where(x => x.source_biz_no == order_no && x.store_id == store_id && x.status != EnumPayStatus.支付失败).OrderByDescending(x => x.id).FirstOrDefaultAsync();
            if (payLog == null)
            {
                throw new PrileVanException($"订单不存在或已支付失败，store_id:{store_id},order_no:{order_no}");
            }

            // originalOrderId is the channel order id. It is set only after a full success reply,
            // so rows left at 待支付 or 支付中 by the submit send it unset.
            QueryPayInputDto inputModel = new QueryPayInputDto()
            {
                merchantCode = payLog.merchant_code,
                merchantOrderId = payLog.source_biz_no,
                terminalCode = payLog.terminal_code,
                originalOrderId = payLog.transaction_id
            };
            _logger.LogInformation($"提交查询支付[{payLog.source_biz_no}-{payLog.store_id}]：" + JsonConvert.SerializeObject(inputModel));
            var output = await payChannel.QueryPayAsync(inputModel);
            _logger.LogInformation($"查询支付响应[{payLog.source_biz_no}-{payLog.store_id}]：" + JsonConvert.SerializeObject(output));
            // An ER errCode together with queryFlag Y is handled like a successful query. The
            // result is read from orderStatus instead of marking the payment failed.
            if (output.IsResultSuccess || (output.errCode == "ER" && output.queryFlag == "Y"))
            {
                // TRADE_SUCCESS and TRADE_FINISHED both count as paid. A row already at 支付成功 is
                // left unchanged, and the channel's answer is still returned.
                if ("TRADE_SUCCESS".Equals(output.orderStatus) || "TRADE_FINISHED".Equals(output.orderStatus))
                {
                    if (_pendingPayStatus.Contains(payLog.status))
                    {
                        payLog.transaction_id = output.orderId;
                        payLog.third_party_name = output.thirdPartyName;
                        payLog.thirdparty_order_id = output.thirdPartyOrderId;
                        payLog.thirdparty_pay_info = output.thirdPartyPayInformation;
                        payLog.thirdparty_buyer_id = output.thirdPartyBuyerId;
                        payLog.status = EnumPayStatus.支付成功;
                        payLog.update_time = DateTime.Now;
                        await _storePayLogRepository.UpdateAsync(payLog, true);
                    }
                    return CallResult.Ok(new QueryPayAsyncOutputDto()
                    {
                        merchantOrderId = output.merchantOrderId,
                        orderId = output.orderId,
                        orderStatus = output.orderStatus,
                        queryResCode = output.queryResCode,
                    });
                }
                // Any other order status means the trade is not settled, and pending rows move to
                // 支付中. The raw UPDATE binds status, update_time and id from payLog's properties
                // and writes only those columns.
                if (_pendingPayStatus.Contains(payLog.status))
                {
                    payLog.status = EnumPayStatus.支付中;
                    payLog.update_time = DateTime.Now;
                    _repository.ExecuteSqlRaw("UPDATE tb_sto_pay_log SET status=@status,update_time=@update_time WHERE id=@id", payLog);
                }
                return CallResult.Ok(new QueryPayAsyncOutputDto()
                {
                    merchantOrderId = output.merchantOrderId,
                    orderId = output.orderId,
                    orderStatus = output.orderStatus,
                    queryResCode = output.queryResCode,
                });
            }
            else//支付失败，未付款
            {
                // A failed query marks pending rows 支付失败 with errInfo as the reason. A row already
                // at 支付成功 keeps that status even when a later query fails, and the caller gets
                // Fail either way.
                if (_pendingPayStatus.Contains(payLog.status))
                {
                    payLog.reason = output.errInfo;
                    payLog.status = EnumPayStatus.支付失败;
                    payLog.update_time = DateTime.Now;
                    _repository.ExecuteSqlRaw("UPDATE tb_sto_pay_log SET status=@status,update_time=@update_time,reason=@reason WHERE id=@id", payLog);
                }
                return CallResult.Fail<QueryPayAsyncOutputDto>(output.errInfo);
            }
        }

        /// <summary>
        /// Refunds part or all of a paid scan-code order and keeps one StorePayRefundLog row per
        /// attempt.
        /// </summary>
        public async Task<CallResult<string>> RefundPayAsync(long store_id, RefundOrderAsyncInputDto inputDto)
        {
            var payChannel = new ChinaUMSPayChannel();
            var paySetting = GetPaySetting(store_id);
            if (paySetting == null) throw new PrileVanException($"支付配置不存在，store_id:{store_id}");
            payChannel.InitApp(paySetting.app_id, paySetting.app_key);

            // Only the newest 支付成功 row is refundable. It is read without tracking because this
            // method never changes it.
            var payLog = _storePayLogRepository.AsNoTracking()
                .Where(x => x.source_biz_no == inputDto.order_no && x.store_id == store_id && x.status == EnumPayStatus.支付成功)
                .OrderByDescending(x => x.id)
                .FirstOrDefault();

            if (payLog == null)
            {
                throw new PrileVanException($"订单不存在，store_id:{store_id},order_no:{inputDto.order_no}");
            }

            // refund_amount is in cents, with the same truncation as payments. serial_number
            // starts as the caller's refund_no.
            StorePayRefundLog payRefundLog = new StorePayRefundLog
            {
                store_id = store_id,
                create_time = DateTime.Now,
                pay_log_id = payLog.id,
                refund_amount = (int)(inputDto.refund_amount * 100),
                refund_remark = inputDto.refund_remark,
                refund_status = EnumPayRefundStatus.待退款,
                serial_number = inputDto.refund_no
            };
            // When no refund_no is given, the serial number is built here and rebuilt after the
            // insert. Before saving, it carries whatever id the new entity holds at that point.
            if (string.IsNullOrEmpty(payRefundLog.serial_number))
            {
                payRefundLog.serial_number = $"{payLog.source_biz_no}:{payRefundLog.id}";
            }

            // Sums only 退款成功 refunds, so pending and failed attempts do not use up the refundable
            // amount.
            var refund_amount = _repository.ExecuteSqlScalar<int>("SELECT SUM(refund_amount) FROM tb_sto_pay_refund_log WHERE pay_log_id=@pay_log_id AND store_id=@store_id AND refund_status=@refund_status",
                new { pay_log_id = payLog.id, store_id = store_id, refund_status = EnumPayRefundStatus.退款成功 });

            // 如果已退款和本次退款总和大于支付金额,抛出异常
            if (refund_amount + payRefundLog.refund_amount > payLog.pay_amount)
            {
                // Example: paid 1000 cents with 600 already refunded. A 500 refund totals 1100 and
                // is rejected, while a 400 refund totals exactly 1000 and goes ahead. Nothing has
                // been written when this throws.
                throw new PrileVanException($"超出订单支付金额，无法退款，order_no:{inputDto.order_no},refund_amount:{inputDto.refund_amount},pay_amount:{(decimal)payLog.pay_amount / 100}");
            }

            // The refund row is saved at 待退款 before the channel call, so an attempt that throws
            // still leaves a record.
            await _storePayRefundLogRepository.InsertAsync(payRefundLog, true);

            // 创建之后再次取值做判断
            if (string.IsNullOrEmpty(inputDto.refund_no))
            {
                // Example: order A100 with new refund row id 57 gives serial A100:57. This value
                // is sent as refundRequestId and written back by the UpdateAsync below.
                payRefundLog.serial_number = $"{payLog.source_biz_no}:{payRefundLog.id}";
            }

            // The refund identifies the original trade by the merchant and terminal codes saved on
            // the pay log, not by the configuration just loaded.
            RefundPayInputDto inputModel = new RefundPayInputDto
            {
                merchantCode = payLog.merchant_code,
                terminalCode = payLog.terminal_code,
                transactionAmount = payRefundLog.refund_amount,
                merchantOrderId = payLog.source_biz_no,
                merchantRemark = inputDto.refund_remark,
                refundRequestId = payRefundLog.serial_number,
                originalOrderId = payLog.transaction_id,
                refundDesc = payLog.source_biz_no + ":" + payLog.source_biz_remark
            };
            _logger.LogInformation("提交退款[" + payRefundLog.serial_number + "]：" + JsonConvert.SerializeObject(inputModel));
            var output = await payChannel.RefundPayAsync(inputModel);
            _logger.LogInformation("退款响应[" + payRefundLog.serial_number + "]：" + JsonConvert.SerializeObject(output));

            // On success the channel's refund order id is stored and returned; on failure errInfo
            // is stored. Either way the row leaves 待退款, and only 退款成功 rows count toward later
            // refund limits.
            if (output.IsResultSuccess)
            {
                payRefundLog.refund_status = EnumPayRefundStatus.退款成功;
                payRefundLog.transaction_id = output.orderId;
                payRefundLog.update_time = DateTime.Now;
                await _storePayRefundLogRepository.UpdateAsync(payRefundLog, true);
                return CallResult.Ok(output.orderId);
            }
            else
            {
                payRefundLog.refund_status = EnumPayRefundStatus.退款失败;
                payRefundLog.reason = output.errInfo;
                payRefundLog.update_time = DateTime.Now;
                await _storePayRefundLogRepository.UpdateAsync(payRefundLog, true);
                return CallResult.Fail<string>(output.errInfo);
            }
        }

        /// <summary>
        /// Pulls the channel's real-time transaction report for one POS terminal and time range and
        /// totals it per transaction type.
        /// </summary>
        public async Task<CallResult<QueryRealTimeSummaryReportOutputDto>> QueryRealTimeSummaryReport(long store_id, string pos_no, DateTime start_time, DateTime end_time)
        {
            var payChannel = new ChinaUMSPayChannel();
            var paySetting = GetPaySetting(store_id);
            if (paySetting == null) throw new PrileVanException($"支付配置不存在，store_id:{store_id},pos_no:{pos_no}");
            payChannel.InitApp(paySetting.app_id, paySetting.app_key);

            // The terminal comes straight from the POS lookup without the cache. A POS with no
            // terminal gives a null termNo.
            string termNo = GetTerminalCodeByPosNo(store_id, pos_no);

            // Pages are requested from index 0, 20 rows at a time, until the reply's finalPage is
            // y. An error on any page throws and discards the rows gathered so far.
            int pageIndex = 0;
            //分页是否结束
            string page_final = "y";
            var itemList = new List<QueryRealTimeReportPageItemDto>();
            do
            {
                var result = await payChannel.QueryRealTimeReportAsync(new QueryRealTimeReportInputDto()
                {
                    belongBranch = "104000",
                    mchntNo = paySetting.merchant_code,
                    pageIdx = pageIndex.ToString(),
                    pageSize = "20",
                    queryType = "merchant",
                    termNo = termNo,
                    transBeginTime = start_time.ToString("yyyy-MM-dd HH:mm:ss"),
                    transEndTime = end_time.ToString("yyyy-MM-dd HH:mm:ss"),
                });
                if (!result.IsResultSuccess)
                {
                    throw new PrileVanException($"响应出错，store_id:{store_id},pos_no:{pos_no},respDesc:{result.respDesc}");
                }
                page_final = result.finalPage;
                if (result.queryResult.Any())
                {
                    itemList.AddRange(result.queryResult);
                }
                pageIndex++;
            } while (page_final != "y");

            // Each item counts +1 when its real amount is positive and -1 otherwise, zero
            // included. Example for one type with amounts 100, 250 and -100: transQty is 1 and
            // transAmt is 250.
            var items = itemList.GroupBy(x => x.transType)
                .Select(x => new QueryRealTimeSummaryReportItemDto()
                {
                    transType = x.Key,
                    transQty = x.Sum(y => y.realTransAmt > 0 ? 1 : -1),
                    transAmt = x.Sum(y => y.realTransAmt),
                }).ToList();

            return CallResult.Ok(new QueryRealTimeSummaryReportOutputDto()
            {
                items = items,
                mchntNo = paySetting.merchant_code,
                termNo = termNo,
            });
        }

        /// <summary>
        /// Builds the merchant order id for remote payments from the configuration's source_no
        /// followed by the order number. A suffix _n is added when pay rows in the store already
        /// start with that prefix.
        /// </summary>
        private string GetPayBizNo(PaySettingDto paySetting, string orderNo, long storeId)
        {
            var pay_biz_no = paySetting.source_no + orderNo;
            // Counts every pay_biz_no starting with the prefix, suffixed ones included. Example:
            // source_no AB and order 123 give AB123 the first time, AB123_1 when AB123 exists, and
            // AB123_2 when AB123 and AB123_1 exist.
            var exists_count = _storePayLogRepository.ExecuteSqlScalar<int>("SELECT COUNT(1) FROM tb_sto_pay_log WHERE pay_biz_no LIKE @pay_biz_no AND store_id=@store_id", new
            {
                pay_biz_no = pay_biz_no + "%",
                store_id = storeId
            });
            if (exists_count > 0)
            {
                pay_biz_no = $"{pay_biz_no}_{exists_count}";
            }
            return pay_biz_no;
        }

        // 构建支付宝转账链接
        public CallResult<string> BuildAlipayPayH5Url(long storeId, BuildAlipayPayH5InputDto inputDto)
        {
            IPayChannel payChannel = new ChinaUMSPayChannel();
            // Remote payments use the terminal configured for the H5与JSAPI channel. If none is
            // found, GetPaySetting falls back to the store's first row.
            string terminalCode = GetPayTerminalCodeByChannel(storeId, EnumPayTerminalChannel.H5与JSAPI);

            var paySetting = GetPaySetting(storeId, terminalCode);
            if (paySetting == null) throw new PrileVanException($"支付配置不存在，storeId:{storeId},terminalCode:{terminalCode}");

            payChannel.InitApp(paySetting.app_id, paySetting.app_key);

            // This method runs synchronously. As in the other entry points, the paid check is on
            // order number alone.
            if (_storePayLogRepository.Exist(x => x.source_biz_no == inputDto.order_no && x.status == EnumPayStatus.支付成功))
            {
                throw new PrileVanException($"订单已支付，storeId:{storeId},order_no:{inputDto.order_no}");
            }
            // extend_attributes is created when null because instMid is stored in it below.
            if (inputDto.extend_attributes == null)
            {
                inputDto.extend_attributes = new Dictionary<string, string>();
            }
            var pay_biz_no = GetPayBizNo(paySetting, inputDto.order_no, storeId);
            BuildH5PayUrlInputDto buildH5PayUrlInputDto = new BuildH5PayUrlInputDto()
            {
                msgId = Guid.NewGuid().ToString(),
                merOrderId = pay_biz_no,
                orderDesc = inputDto.order_no + "," + inputDto.remark,
                totalAmount = (int)(inputDto.pay_amount * 100),
                notifyUrl = inputDto.notify_url,
                returnUrl = inputDto.return_url,
                mid = paySetting.merchant_code,
                tid = paySetting.terminal_code
            };
            // instMid is whatever value the request object holds. It is saved in extern_param so
            // QueryRemotePayAsync and RefundRemotePayAsync can send the same instMid later.
            inputDto.extend_attributes[EXTEND_ATTRIBUTES_instMid] = buildH5PayUrlInputDto.instMid;
            StorePayLog payLog = new StorePayLog()
            {
                create_time = DateTime.Now,
                extern_param = JsonConvert.SerializeObject(inputDto.extend_attributes),
                merchant_code = paySetting.merchant_code,
                terminal_code = paySetting.terminal_code,
                pay_amount = (int)(inputDto.pay_amount * 100),
                source_biz_no = inputDto.order_no,
                source_biz_remark = inputDto.remark,
                pay_biz_no = pay_biz_no,
                store_id = storeId,
                status = EnumPayStatus.待支付,
                third_party_name = "支付宝钱包"
            };
            // The log is inserted at 待支付 before the URL is built. Building the URL reports no
            // payment result, so the row's status only changes through QueryRemotePayAsync.
            _storePayLogRepository.Insert(payLog, true);
            _logger.LogInformation("构建支付宝H5支付链接[" + payLog.source_biz_no + "]：" + JsonConvert.SerializeObject(buildH5PayUrlInputDto));
            var urlData = payChannel.BuildAlipayPayH5Url(buildH5PayUrlInputDto);
            _logger.LogInformation("响应支付宝H5支付链接[" + payLog.source_biz_no + "]：" + urlData);
            return CallResult.Ok<string>(urlData);
        }

        // 微信公众号下单
        public async Task<CallResult<WxJSAPIPayOutputDto>> WxJSAPIPayAsync(long storeId, WxJSAPIPayInputDto inputDto)
        {
            IPayChannel payChannel = new ChinaUMSPayChannel();
            // Uses the same terminal choice and paid-order check as BuildAlipayPayH5Url.
            string? terminalCode = GetPayTerminalCodeByChannel(storeId, EnumPayTerminalChannel.H5与JSAPI);
            var paySetting = GetPaySetting(storeId, terminalCode);
            if (paySetting == null) throw new PrileVanException($"支付配置不存在，storeId:{storeId},terminalCode:{terminalCode}");

            payChannel.InitApp(paySetting.app_id, paySetting.app_key);

            if (await _storePayLogRepository.ExistAsync(x => x.source_biz_no == inputDto.order_no && x.status == EnumPayStatus.支付成功))
            {
                throw new PrileVanException($"订单已支付，storeId:{storeId},order_no:{inputDto.order_no}");
            }

            // GetPayBizNo gives a fresh merOrderId for each attempt, so the order can be retried
            // without reusing an earlier channel order id.
            var pay_biz_no = GetPayBizNo(paySetting, inputDto.order_no, storeId);
            SubmitWxPublicAccountPayInputDto inputModel = new SubmitWxPublicAccountPayInputDto()
            {
                totalAmount = (int)(inputDto.pay_amount * 100),
                notifyUrl = inputDto.notify_url,
                returnUrl = inputDto.return_url,
                mid = paySetting.merchant_code,
                tid = paySetting.terminal_code,
                merOrderId = pay_biz_no,
                msgId = Guid.NewGuid().ToString(),
                orderDesc = inputDto.order_no + "," + inputDto.remark,
                subAppId = inputDto.app_id,
                subOpenId = inputDto.open_id,
            };
            if(inputDto.extend_attributes == null)
            {
                inputDto.extend_attributes = new Dictionary<string, string>();
            }
            // Saves the request's instMid for the later remote query and refund, which fail or
            // send an empty value without it.
            inputDto.extend_attributes[EXTEND_ATTRIBUTES_instMid] = inputModel.instMid;
            StorePayLog payLog = new StorePayLog()
            {
                create_time = DateTime.Now,
                extern_param = JsonConvert.SerializeObject(inputDto.extend_attributes),
                merchant_code = paySetting.merchant_code,
                terminal_code = paySetting.terminal_code,
                pay_amount = (int)(inputDto.pay_amount * 100),
                source_biz_no = inputDto.order_no,
                pay_biz_no = pay_biz_no,
                source_biz_remark = inputDto.remark,
                store_id = storeId,
                status = EnumPayStatus.待支付,
                third_party_name = "微信钱包"
            };
            // The row is inserted before the channel call. If any check below throws, the row
            // stays at 待支付 until QueryRemotePayAsync settles it.
            await _storePayLogRepository.InsertAsync(payLog, true);
            _logger.LogInformation("提交微信公众号支付[" + payLog.source_biz_no + "]：" + JsonConvert.SerializeObject(inputModel));
            var output = await payChannel.SubmitWxPublicAccountPayAsync(inputModel);
            _logger.LogInformation("微信公众号支付响应[" + payLog.source_biz_no + "]：" + JsonConvert.SerializeObject(output));
            if (output == null)
            {
                throw new PrileVanException("响应为空,msgId:" + inputModel.msgId);
            }
            // Only errCode SUCCESS counts. Any other code throws with the channel's errMsg instead
            // of returning Fail.
            if (!"SUCCESS".Equals(output.errCode))
            {
                throw new PrileVanException(output.errMsg);
            }
            if (output.jsPayRequest == null)
            {
                throw new PrileVanException("响应jsPayRequest为空,msgId:" + inputModel.msgId);
            }

            // Returns the parameter set from jsPayRequest, copied field by field, for the client's
            // payment call.
            return CallResult.Ok(new WxJSAPIPayOutputDto()
            {
                appId = output.jsPayRequest.appId,
                timeStamp = output.jsPayRequest.timeStamp,
                nonceStr = output.jsPayRequest.nonceStr,
                package = output.jsPayRequest.package,
                signType = output.jsPayRequest.signType,
                paySign = output.jsPayRequest.paySign,
            });
        }

        // 微信小程序支付统一下单
        public async Task<CallResult<WxMiniProgramUnifiedOrderAsyncOutputDto>> WxMiniProgramUnifiedOrderAsync(long storeId, WxMiniProgramUnifiedOrderAsyncInputDto inputDto)
        {
            IPayChannel payChannel = new ChinaUMSPayChannel();
            // Same flow as WxJSAPIPayAsync: the H5与JSAPI terminal, the paid check on order number,
            // and a fresh prefixed merOrderId.
            string? terminalCode = GetPayTerminalCodeByChannel(storeId, EnumPayTerminalChannel.H5与JSAPI);

            var paySetting = GetPaySetting(storeId, terminalCode);
            if (paySetting == null) throw new PrileVanException($"支付配置不存在，storeId:{storeId},terminalCode:{terminalCode}");

            payChannel.InitApp(paySetting.app_id, paySetting.app_key);

            if (await _storePayLogRepository.ExistAsync(x => x.source_biz_no == inputDto.order_no && x.status == EnumPayStatus.支付成功))
            {
                throw new PrileVanException($"订单已支付，storeId:{storeId},order_no:{inputDto.order_no}");
            }

            var pay_biz_no = GetPayBizNo(paySetting, inputDto.order_no, storeId);
            // Unlike the JSAPI request, this one carries no returnUrl.
            WxMiniProgramPayUnifiedOrderAsyncInputDto inputModel = new WxMiniProgramPayUnifiedOrderAsyncInputDto()
            {
                totalAmount = (int)(inputDto.pay_amount * 100),
                notifyUrl = inputDto.notify_url,
                mid = paySetting.merchant_code,
                tid = paySetting.terminal_code,
                merOrderId = pay_biz_no,
                msgId = Guid.NewGuid().ToString(),
                orderDesc = inputDto.order_no + "," + inputDto.remark,
                subAppId = inputDto.app_id,
                subOpenId = inputDto.open_id,
            };
            if (inputDto.extend_attributes == null)
            {
                inputDto.extend_attributes = new Dictionary<string, string>();
            }
            inputDto.extend_attributes[EXTEND_ATTRIBUTES_instMid] = inputModel.instMid;
            StorePayLog payLog = new StorePayLog()
            {
                create_time = DateTime.Now,
                extern_param = JsonConvert.SerializeObject(inputDto.extend_attributes),
                merchant_code = paySetting.merchant_code,
                terminal_code = paySetting.terminal_code,
                pay_amount = (int)(inputDto.pay_amount * 100),
                source_biz_no = inputDto.order_no,
                pay_biz_no = pay_biz_no,
                source_biz_remark = inputDto.remark,
                store_id = storeId,
                status = EnumPayStatus.待支付,
                third_party_name = "微信钱包"
            };
            // The row is inserted at 待支付 before the channel call, and the checks below throw
            // without changing it.
            await _storePayLogRepository.InsertAsync(payLog, true);
            _logger.LogInformation("提交微信小程序支付[" + payLog.source_biz_no + "]：" + JsonConvert.SerializeObject(inputModel));
            var output = await payChannel.WxMiniProgramPayUnifiedOrderAsync(inputModel);
            _logger.LogInformation("微信小程序支付响应[" + payLog.source_biz_no + "]：" + JsonConvert.SerializeObject(output));
            if (output == null)
            {
                throw new PrileVanException("响应为空,msgId:" + inputModel.msgId);
            }
            // Only errCode SUCCESS counts. Any other code throws with errMsg, and a missing
            // miniPayRequest also throws.
            if (!"SUCCESS".Equals(output.errCode))
            {
                throw new PrileVanException(output.errMsg);
            }
            if (output.miniPayRequest == null)
            {
                throw new PrileVanException("响应miniPayRequest为空,msgId:" + inputModel.msgId);
            }
            // Copies the signed fields plus result_code and return_code from miniPayRequest for
            // the client.
            return CallResult.Ok(new WxMiniProgramUnifiedOrderAsyncOutputDto()
            {
                appId = output.miniPayRequest.appId,
                timeStamp = output.miniPayRequest.timeStamp,
                nonceStr = output.miniPayRequest.nonceStr,
                package = output.miniPayRequest.package,
                signType = output.miniPayRequest.signType,
                paySign = output.miniPayRequest.paySign,
                result_code = output.miniPayRequest.result_code,
                return_code = output.miniPayRequest.return_code,
            });
        }

        /// <summary>
        /// Checks a remote payment with the channel and settles the matching log row. The store is
        /// taken from the log row, not from the caller.
        /// </summary>
        public async Task<CallResult<QueryRemotePayOutputDto>> QueryRemotePayAsync(string orderNo = "", string payOrderNo = "")
        {
            if (string.IsNullOrEmpty(orderNo) && string.IsNullOrEmpty(payOrderNo))
            {
                return CallResult.Fail<QueryRemotePayOutputDto>("订单号和支付单号不能同时为空");
            }

            StorePayLog? payLog = null;
            // orderNo wins when both are given. It finds the newest non-failed row for that order
            // number in any store, while payOrderNo finds the newest row with that merchant order
            // id whatever its status.
            if (!string.IsNullOrEmpty(orderNo))
            {
                payLog = await _storePayLogRepository.AsTracking().Where(x => x.source_biz_no == orderNo && x.status != EnumPayStatus.支付失败).OrderByDescending(x => x.id).FirstOrDefaultAsync();
            }
            else if (!string.IsNullOrEmpty(payOrderNo))
            {
                payLog = await _storePayLogRepository.AsTracking().Where(x => x.pay_biz_no == payOrderNo).OrderByDescending(x => x.id).FirstOrDefaultAsync();
            }
            if (payLog == null)
            {
                throw new PrileVanException($"订单不存在，orderNo:{orderNo},payOrderNo:{payOrderNo}");
            }

            ChinaUMSPayChannel payChannel = new ChinaUMSPayChannel();
            // Credentials come from the configuration for the log's own store and terminal, which
            // matches the one chosen when the row was written, as long as it still exists.
            var paySetting = GetPaySetting(payLog.store_id, payLog.terminal_code);
            if (paySetting == null) throw new PrileVanException($"支付配置不存在，store_id:{payLog.store_id},terminal_code:{payLog.terminal_code}");
            payChannel.InitApp(paySetting.app_id, paySetting.app_key);
            string instMid = string.Empty;
            Dictionary<string, string> extendAttributes = new Dictionary<string, string>();
            // Rows without extern_param send an empty instMid. On the paid path, the parsed
            // attributes are also returned to the caller as externParam.
            if (!string.IsNullOrEmpty(payLog.extern_param))
            {
                extendAttributes = JsonConvert.DeserializeObject<Dictionary<string, string>>(payLog.extern_param);
                if (extendAttributes.ContainsKey(EXTEND_ATTRIBUTES_instMid))
                {
                    instMid = extendAttributes[EXTEND_ATTRIBUTES_instMid];
                }
            }
            // The trade is looked up by pay_biz_no, the prefixed id sent when the order was
            // created, not by the business order number.
            QueryRemotePayStatusInputDto inputModel = new QueryRemotePayStatusInputDto()
            {
                msgId = Guid.NewGuid().ToString(),
                mid = paySetting.merchant_code,
                tid = paySetting.terminal_code,
                srcReserve = "",
                merOrderId = payLog.pay_biz_no,
                instMid = instMid,//微信公众号取值
            };
            _logger.LogInformation("提交远场支付交易状态查询[" + payLog.source_biz_no + "]：" + JsonConvert.SerializeObject(inputModel));
            var output = await payChannel.QueryRemotePayStatusAsync(inputModel);
            _logger.LogInformation("提交远场支付交易状态查询响应[" + payLog.source_biz_no + "]：" + JsonConvert.SerializeObject(output));
            // errCode SUCCESS means the query itself worked. The trade state is in status, and
            // only TRADE_SUCCESS counts as paid.
            if ("SUCCESS".Equals(output.errCode))//交易成功
            {
                if ("TRADE_SUCCESS".Equals(output.status))
                {
                    if (_pendingPayStatus.Contains(payLog.status))
                    {
                        // Both transaction_id and thirdparty_order_id take targetOrderId here.
                        payLog.transaction_id = output.targetOrderId;
                        payLog.thirdparty_order_id = output.targetOrderId;
                        payLog.thirdparty_pay_info = output.billFundsDesc;
                        payLog.thirdparty_buyer_name = output.buyerUsername;
                        //如果子用户的value为空，说明此订单是普通服务商返回的正常值
                        //如果不为空，说明是通过聚合机构返回的订单
                        if (output.subBuyerId == null)
                        {
                            payLog.thirdparty_buyer_id = output.buyerId;
                        }
                        else
                        {
                            payLog.thirdparty_buyer_id = output.subBuyerId;
                        }
                        payLog.status = EnumPayStatus.支付成功;
                        payLog.update_time = DateTime.Now;
                        await _storePayLogRepository.UpdateAsync(payLog, true);
                    }
                    return CallResult.Ok<QueryRemotePayOutputDto>(new QueryRemotePayOutputDto
                    {
                        totalAmount = output.totalAmount,
                        errCode = output.errCode,
                        errMsg = output.errMsg,
                        status = output.status,
                        orderNo = payLog.source_biz_no,
                        externParam = extendAttributes,
                        transactionId = payLog.transaction_id,
                    });
                }
                // Other statuses move pending rows to 支付中 through the same column-limited raw
                // UPDATE as QueryPayAsync. This reply carries no orderNo, externParam or
                // transactionId.
                if (_pendingPayStatus.Contains(payLog.status))
                {
                    payLog.status = EnumPayStatus.支付中;
                    payLog.update_time = DateTime.Now;
                    _repository.ExecuteSqlRaw("UPDATE tb_sto_pay_log SET status=@status,update_time=@update_time WHERE id=@id", payLog);
                }
                return CallResult.Ok(new QueryRemotePayOutputDto
                {
                    totalAmount = output.totalAmount,
                    errCode = output.errCode,
                    errMsg = output.errMsg,
                    status = output.status,
                });
            }
            // Any errCode other than SUCCESS marks a pending row 支付失败 with errMsg as the reason.
            // Rows already at 支付成功 keep that status.
            if (_pendingPayStatus.Contains(payLog.status))
            {
                payLog.reason = output.errMsg;
                payLog.status = EnumPayStatus.支付失败;
                payLog.update_time = DateTime.Now;
                _repository.ExecuteSqlRaw("UPDATE tb_sto_pay_log SET status=@status,update_time=@update_time,reason=@reason WHERE id=@id", payLog);
            }
            return CallResult.Fail<QueryRemotePayOutputDto>(output.errMsg);
        }

        /// <summary>
        /// Refunds a paid remote order with the same lookup and limit checks as RefundPayAsync. The
        /// serial number is built with source_no, and the stored instMid is required.
        /// </summary>
        public async Task<CallResult<string>> RefundRemotePayAsync(long store_id, RefundOrderAsyncInputDto inputDto)
        {
            var payChannel = new ChinaUMSPayChannel();
            var paySetting = GetPaySetting(store_id);
            if (paySetting == null) throw new PrileVanException($"支付配置不存在，store_id:{store_id}");
            payChannel.InitApp(paySetting.app_id, paySetting.app_key);

            var payLog = _storePayLogRepository.AsNoTracking().Where(x => x.source_biz_no == inputDto.order_no && x.store_id == store_id && x.status == EnumPayStatus.支付成功).OrderByDescending(x => x.id).FirstOrDefault();

            if (payLog == null)
            {
                throw new PrileVanException($"订单不存在，store_id:{store_id},order_no:{inputDto.order_no}");
            }
            // The source_no of the store's provider configuration prefixes the refund order id,
            // just as GetPayBizNo prefixes pay order ids.
            var sourceNo = _repository.ExecuteSqlScalar<string>("SELECT source_no FROM tb_sto_pay_base WHERE store_id=@store_id AND provider=@provider ", new
            {
                store_id = payLog.store_id,
                provider = PAY_PROVIDER_UNIONPAY,
            });
            StorePayRefundLog payRefundLog = new StorePayRefundLog
            {
                store_id = store_id,
                create_time = DateTime.Now,
                pay_log_id = payLog.id,
                refund_amount = (int)(inputDto.refund_amount * 100),
                refund_remark = inputDto.refund_remark,
                refund_status = EnumPayRefundStatus.待退款,
                serial_number = inputDto.refund_no
            };
            // This serial number is provisional; it is replaced after the insert below.
            if (string.IsNullOrEmpty(payRefundLog.serial_number))
            {
                payRefundLog.serial_number = $"{payLog.source_biz_no}:{payRefundLog.id}";
            }

            var refund_amount = _repository.ExecuteSqlScalar<int>("SELECT SUM(refund_amount) FROM tb_sto_pay_refund_log WHERE pay_log_id=@pay_log_id AND store_id=@store_id AND refund_status=@refund_status",
                new { pay_log_id = payLog.id, store_id = store_id, refund_status = EnumPayRefundStatus.退款成功 });

            // 如果已退款和本次退款总和大于支付金额,抛出异常
            if (refund_amount + payRefundLog.refund_amount > payLog.pay_amount)
            {
                // Same limit as RefundPayAsync: earlier 退款成功 refunds plus this one may equal the
                // paid cents but not exceed them.
                throw new PrileVanException($"超出订单支付金额，无法退款，order_no:{inputDto.order_no},refund_amount:{inputDto.refund_amount},pay_amount:{(decimal)payLog.pay_amount / 100}");
            }

            await _storePayRefundLogRepository.InsertAsync(payRefundLog, true);

            // 创建之后再次取值做判断
            if (string.IsNullOrEmpty(inputDto.refund_no))
            {
                // Example: source_no AB, order A100 and refund row 57 give ABA100:57. With
                // refund_no R9 the serial is ABR9.
                payRefundLog.serial_number = $"{sourceNo}{payLog.source_biz_no}:{payRefundLog.id}";
            }
            else
            {
                payRefundLog.serial_number = $"{sourceNo}{inputDto.refund_no}";
            }
            // These checks run after the insert. When they return Fail, the refund row stays at
            // 待退款 and the channel is not called.
            if (string.IsNullOrEmpty(payLog.extern_param))
            {
                return CallResult.Fail<string>("支付记录中extern_param为空");
            }
            var dicExternParams=JsonConvert.DeserializeObject<Dictionary<string, string>>(payLog.extern_param);
            if (!dicExternParams.ContainsKey(EXTEND_ATTRIBUTES_instMid))
            {
                return CallResult.Fail<string>("支付记录中extern_param中没有instMid");
            }
            // The refund names the original trade by pay_biz_no and the stored instMid, the values
            // the order was created with.
            RefundRemotePayInputDto inputModel = new RefundRemotePayInputDto()
            {
                instMid = dicExternParams[EXTEND_ATTRIBUTES_instMid],
                msgId = Guid.NewGuid().ToString(),
                mid = payLog.merchant_code,
                tid = payLog.terminal_code,
                merOrderId = payLog.pay_biz_no,
                refundAmount = payRefundLog.refund_amount,
                refundDesc = payRefundLog.refund_remark,
                refundOrderId = payRefundLog.serial_number,
            };

            _logger.LogInformation("提交退款[" + payRefundLog.serial_number + "]：" + JsonConvert.SerializeObject(inputModel));
            var output = await payChannel.RefundRemotePayAsync(inputModel);
            _logger.LogInformation("退款响应[" + payRefundLog.serial_number + "]：" + JsonConvert.SerializeObject(output));
            // 退款成功 needs both errCode SUCCESS and status TRADE_SUCCESS. Anything else marks the
            // row 退款失败 with errMsg.
            if(output.errCode == "SUCCESS" && output.status==  "TRADE_SUCCESS")
            {
                payRefundLog.refund_status = EnumPayRefundStatus.退款成功;
                payRefundLog.transaction_id = output.refundOrderId;
                payRefundLog.update_time = DateTime.Now;
                await _storePayRefundLogRepository.UpdateAsync(payRefundLog, true);
                return CallResult.Ok(output.refundOrderId);
            }else
            {
                payRefundLog.refund_status = EnumPayRefundStatus.退款失败;
                payRefundLog.reason = output.errMsg;
                payRefundLog.update_time = DateTime.Now;
                await _storePayRefundLogRepository.UpdateAsync(payRefundLog, true);
                return CallResult.Fail<string>(output.errMsg);
            }
        }
    
        /// <summary>
        /// 上传微信电子小票给微信公众号
        /// </summary>
        /// <param name="orderNo">订单号</param>
        /// <returns></returns>
        public async Task<CallResult> UploadWeChatCodeShoppingReceiptsAsync(string orderNo)
        {
            if (string.IsNullOrEmpty(orderNo)) return CallResult.Fail("订单号不能为空");
            
            // Uses the newest 支付成功 row for the order number in any store. An empty order number
            // returns Fail, while a missing paid row throws.
            var payLog = await _storePayLogRepository.AsTracking().Where(x => x.source_biz_no == orderNo && x.status == EnumPayStatus.支付成功).OrderByDescending(x => x.id).FirstOrDefaultAsync();

            if (payLog == null)
            {
                throw new PrileVanException($"订单不存在，orderNo:{orderNo}");
            }
            var paySetting = GetPaySetting(payLog.store_id, payLog.terminal_code);
            if (paySetting == null) throw new PrileVanException($"支付配置不存在，store_id:{payLog.store_id},terminal_code:{payLog.terminal_code}");

            var payChannel = new ChinaUMSPayChannel();
            payChannel.InitApp(paySetting.app_id, paySetting.app_key);
            // openid and transaction_id come from thirdparty_buyer_id and thirdparty_order_id,
            // which this class fills when a payment succeeds. The jump path carries the business
            // order number.
            UploadWxPayShoppingReceiptsInputDto inputModel = new UploadWxPayShoppingReceiptsInputDto()
            {
                openid = payLog.thirdparty_buyer_id,    //支付者openid
                transaction_id = payLog.thirdparty_order_id,//微信单号
                transaction_mchid = payLog.merchant_code,
                jump_info = new UploadShoppingReceiptsJumpInfo()    //取公众号配置
                {
                    merchant_appid = "YOUR_WECHAT_APP_ID",
                    merchant_path = "pages/index/erp_order_detail/index?no=" + payLog.source_biz_no,
                }
            };

            _logger.LogInformation("上传微信电子小票请求[" + payLog.source_biz_no + "]：" + JsonConvert.SerializeObject(inputModel));
            var output = await payChannel.UploadWxPayShoppingReceiptsAsync(inputModel);
            _logger.LogInformation("上传微信电子小票响应[" + payLog.source_biz_no + "]：" + JsonConvert.SerializeObject(output));
            // Only respCode 200 counts as success. Otherwise respDesc is appended to the failure
            // message.
            if (output.respCode == "200")
            {
                return CallResult.Ok();
            }
            else
            {
                return CallResult.Fail("上传微信小程序电子小票出错:" + output.respDesc);
            }
        }

        public async Task<CallResult> UploadAlipayCodeShoppingReceiptsAsync(UploadAlipayCodeAsyncInputDto inputDto)
        {
            if (string.IsNullOrEmpty(inputDto.OrderNo)) return CallResult.Fail("订单号不能为空");

            // Same lookup as the receipt upload above: the newest 支付成功 row for the order number in
            // any store.
            var payLog = await _storePayLogRepository.AsTracking().Where(x => x.source_biz_no == inputDto.OrderNo && x.status == EnumPayStatus.支付成功).OrderByDescending(x => x.id).FirstOrDefaultAsync();

            if (payLog == null)
            {
                throw new PrileVanException($"订单不存在，OrderNo:{inputDto.OrderNo}");
            }
            var paySetting = GetPaySetting(payLog.store_id, payLog.terminal_code);
            if (paySetting == null) throw new PrileVanException($"支付配置不存在，store_id:{payLog.store_id},terminal_code:{payLog.terminal_code}");

            var payChannel = new ChinaUMSPayChannel();
            payChannel.InitApp(paySetting.app_id, paySetting.app_key);
            // Converts stored cents back to yuan, so 1234 becomes 12.34. This one value fills
            // AlipayAmount, Amount and PayAmount, and OtherPayAmount is 0.
            decimal amount = (decimal)payLog.pay_amount / 100;
            // Sends a single order entry, with each input item mapped one to one into
            // ItemOrderList.
            UploadAlipayShoppingReceiptsInputDto inputModel = new UploadAlipayShoppingReceiptsInputDto()
            {
                OrderList = new List<UploadAlipayShoppingReceiptsOrderInfo>()
                {
                    new UploadAlipayShoppingReceiptsOrderInfo()
                    {
                        // update_time serves as both the modified time and the pay time. Every
                        // path here that sets 支付成功 also sets it, and a null value gives null
                        // strings.
                        AlipayAmount= amount,
                        AlipayUid= payLog.thirdparty_buyer_id,
                        OrderCreateTime = payLog.create_time.ToString("yyyy-MM-dd HH:mm:ss"),
                        OrderModifiedTime=payLog.update_time?.ToString("yyyy-MM-dd HH:mm:ss"),
                        OrderPayTime=payLog.update_time?.ToString("yyyy-MM-dd HH:mm:ss"),
                        OrderType= "MALL",
                        TradeNo=payLog.thirdparty_order_id,
                        MerchantName=inputDto.MerchantName,
                        Amount= amount,
                        PayType="alipay",
                        OtherPayAmount= 0,
                        PayAmount= amount,
                        OutBizNo= payLog.source_biz_no,
                        ItemOrderList= inputDto.Items.Select(x=>  new UploadAlipayShoppingReceiptsItemOrder
                        {
                            Barcode=x.Barcode,
                            ItemName=x.ItemName,
                            SkuId=x.SkuId,
                            ItemId=x.ItemId,
                            QuantityDec= x.QuantityDec,
                            SkuTotalPrice= x.SkuTotalPrice,
                            UnitPrice=x.UnitPrice
                        }).ToList()
                    }
                }
            };
            _logger.LogInformation("上传支付宝电子小票请求[" + payLog.source_biz_no + "]：" + JsonConvert.SerializeObject(inputModel));
            var output = await payChannel.UploadAlpayShoppingReceiptsAsync(inputModel);
            _logger.LogInformation("上传支付宝电子小票响应[" + payLog.source_biz_no + "]：" + JsonConvert.SerializeObject(output));
            // Success needs both respCode 10000 and respDesc exactly Success.
            if (output.respCode == "10000" && output.respDesc == "Success")
            {
                return CallResult.Ok();
            }
            else
            {
                return CallResult.Fail("上传支付宝小程序电子小票出错:" + output.respDesc);
            }
        }
    }
}
