/*
 * Applies signed changes to a member's electronic wallet balance. Each change reads the current
 * balance from the p_member_account stored procedure, then validates the request and builds a
 * funds-flow row and a trade-record row. It inserts both rows and adds the signed amount to
 * tb_mbr_card_user.balance. The V2 path uses the injected repositories under a per-user Redis
 * lock, while the V1 path runs on a connection and transaction the caller supplies. Transfers are
 * built from V1 debits and credits, and stored-value-card changes are published as CAP messages.
 */
using Autofac;
using PrileVan.Common.Base.Models;
using PrileVan.Common.Base.Models.Dtos.Member;
using PrileVan.Common.Base.Models.Entitys.Member;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Dependency;
using PrileVan.Core.Domain;
using PrileVan.Core.Exceptions;
using PrileVan.Core.Extensions;
using PrileVan.EntityFrameworkCore.Repositories;
using PrileVan.Payment;
using DotNetCore.CAP;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Data;
using PrileVan.Common.Base.Helpers;
using Dapper;

namespace PrileVan.Common.Base.Services.Implement
{
    /// <summary>
    /// 会员业务类
    /// </summary>
    public class MemberManager : IMemberManager, IDependency
    {
        /// <summary>
        /// The general repository. V2 uses it for both the stored-procedure balance read and the
        /// raw balance update.
        /// </summary>
        private readonly IRepository _repository;
        private readonly IRepository<UserTradeRecord, long> _userTradeRecordRepository;
        private readonly IRepository<UserFundsFlow, long> _userFundsFlowRepository;
        private readonly ILogger<MemberManager> _logger;
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="userTradeRecordRepository"></param>
        /// <param name="userFundsFlowRepository"></param>
        /// <param name="logger"></param>
        public MemberManager(
            IRepository repository,
            IRepository<UserTradeRecord, long> userTradeRecordRepository,
            IRepository<UserFundsFlow, long> userFundsFlowRepository,
            ILogger<MemberManager> logger)
        {
            _repository = repository;
            _userTradeRecordRepository = userTradeRecordRepository;
            _userFundsFlowRepository = userFundsFlowRepository;
            _logger = logger;
        }
        /// <summary>
        /// Only validates and builds the two entities; nothing is saved here. Every rule violation
        /// throws, so when it returns, the result is always Ok. The serial number gets the prefix
        /// "U" for a debit and "E" for a credit. trade_no falls back to biz_no when it is empty.
        /// </summary>
        private CallResult<Tuple<UserFundsFlow, UserTradeRecord>> CheckAndSetEWalletPayEntity(decimal userBalance,
            EwalletBalanceChangeInputDto inputDto)
        {
            if (inputDto == null)
            {
                throw new PrileVanException("CheckAndSetEWalletPayEntity未传入正确参数");
            }

            // trade_type -1 is a debit that lowers the balance, and 1 is a credit that raises it.
            // No other value is accepted.
            if (inputDto.trade_type != 1 && inputDto.trade_type != -1)
            {
                throw new PrileVanException("CheckAndSetEWalletPayEntity未传入正确参数交易类型不正确");
            }

            // The amount must be non-zero; its direction comes from trade_type.
            if (inputDto.pay_amount == decimal.Zero)
            {
                throw new PrileVanException("CheckAndSetEWalletPayEntity未传入正确参数支付金额不可为0");
            }

            if (inputDto.trade_type == -1)
            {
                // Only debits are checked against the balance. For example, a balance of 50 with a
                // pay_amount of 80 gives 50 - 80 < 0 and throws UserBalanceInsufficient. A zero
                // balance rejects any debit.
                if (userBalance == decimal.Zero || userBalance - inputDto.pay_amount < decimal.Zero)
                {
                    throw new PrileVanException(EnumStateCode.UserBalanceInsufficient);
                }
            }
            //创建资金流水表
            var flow = new UserFundsFlow()
            {
                user_id = inputDto.user_id,
                store_id = inputDto.store_id,
                pay_method = PayMethod.EWallet,
                serial_no = CreateNo19(inputDto.trade_type == -1 ? "U" : "E"),
                order_no = inputDto.biz_no,
                trade_no = string.IsNullOrEmpty(inputDto.trade_no) ? inputDto.biz_no : inputDto.trade_no,
                trade_type = inputDto.trade_type,
                amount = inputDto.pay_amount,
                balance = userBalance - (inputDto.trade_type == -1 ? inputDto.pay_amount : -inputDto.pay_amount),
                biz_type = inputDto.biz_type,
                biz_id = inputDto.biz_id,
                is_enable = true,
                is_freeze = false,
                created_date = DateTime.Now,
                trade_source = inputDto.trade_source
            };
            // flow.balance holds the balance after the change. A debit of 30 on 100 gives 100 - 30
            // = 70, and a credit of 30 gives 100 - (-30) = 130. This check rejects any result
            // below zero, such as a credit with a negative amount that exceeds the balance.
            if (flow.balance < decimal.Zero)
            {
                throw new PrileVanException("电子钱包变更后余额不可小于0");
            }
            // The trade record's content text starts with a label for the trade source. A source
            // not listed in the switch leaves the label empty.
            var content = string.Empty;
            switch (inputDto.trade_source)
            {
                case TradeSource.POS:
                    content = "线下POS订单";
                    break;
                case TradeSource.CoffeePOS:
                    content = "咖啡POS订单";
                    break;
                case TradeSource.MiniProgram:
                    content = "小程序订单";
                    break;
                case TradeSource.App:
                    content = "App订单";
                    break;
                case TradeSource.WeChatH5:
                    content = "H5订单";
                    break;
                case TradeSource.SunMi:
                    content = "商米机订单";
                    break;
                case TradeSource.Admin:
                    content = "管理后台";
                    break;
                case TradeSource.Mall:
                    content = "商城后台";
                    break;

            }
            // biz_type 100 and 101 are the transfer-out and transfer-in codes used by
            // EWalletTransferBalanceV1, and they get no suffix. For example, a POS debit with
            // remarks "x" ends up as "线下POS订单支付|x".
            if (inputDto.biz_type != 100 && inputDto.biz_type != 101)
            {
                content += (inputDto.trade_type == -1) ? "支付" : "退款";
            }
            //创建交易记录表
            var tradeFlow = new UserTradeRecord()
            {
                user_id = inputDto.user_id,
                order_no = inputDto.biz_no,
                pay_method = flow.pay_method,
                serial_no = flow.serial_no,
                trade_type = inputDto.trade_type,
                biz_type = inputDto.biz_type,
                created_date = DateTime.Now,
                amount = inputDto.pay_amount,
                content = content + "|" + inputDto.remarks,
                cert_img_path = inputDto.cert_img_path
            };

            // Item1 is the funds-flow row and Item2 is the trade record. The caller must insert
            // Item1 first so its id can be copied into Item2.flow_id.
            return CallResult.Ok(new Tuple<UserFundsFlow, UserTradeRecord>(flow, tradeFlow));
        }
        /// <summary>
        /// 获取会员余额
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        private decimal GetBalanceV2(long userId)
        {
            // Returns 0 when the procedure yields no rows; otherwise it parses the "amount" column
            // of the first row. A commandTimeout of 0 means the query waits without a time limit.
            decimal balance = 0;
            using (var table = _repository.SqlQuery(@"execute [dbo].[p_member_account] @userId",
                          new
                          {
                              userId = userId
                          },
                          commandTimeout: 0))
            {
                if (table.Rows.Count > 0)
                {
                    balance = decimal.Parse(table.Rows[0]["amount"].ToString());
                }
                return balance;
            }
        }
        /// <summary>
        /// 旧版本，尽量不用
        /// </summary>
        /// <param name="inputDto"></param>
        /// <returns></returns>
        public CallResult EWalletChangeBalanceV2(EwalletBalanceChangeInputDto inputDto)
        {
            //同一会员的余额变更逐个执行，避免并发扣款都通过余额检查
            using var balanceLock = RedisHelper.Lock("ewallet_change_balance:" + inputDto.user_id, 10) ?? throw new PrileVanException("电子钱包余额变更繁忙，请稍后重试");
            // The balance is read only after the lock is held, and the lock stays held until the
            // method returns. This keeps the read, the check and the update for one user in
            // sequence. If no lock is obtained, the method throws the "busy" exception before any
            // read.
            var balance = this.GetBalanceV2(inputDto.user_id);
            var result = CheckAndSetEWalletPayEntity(balance, inputDto);
            if (!result.Success)
            {
                throw new PrileVanException(result.Message, result.Code);
            }

            var flow = result.Data.Item1;
            var flowTrade = result.Data.Item2;
            //新增会员交易流水记录
            _userFundsFlowRepository.Insert(flow, true);
            // The id is read only after the funds-flow insert, so the trade record points at the
            // row just written.
            flowTrade.flow_id = flow.id;

            //写入系统交易流水记录
            _userTradeRecordRepository.Insert(flowTrade, true);
            //修改会员电子钱包余额
            var changeBalance = inputDto.trade_type == -1 ? -flow.amount : flow.amount;
            // The update applies a signed delta with balance += rather than writing flow.balance.
            // For example, a debit of 30 sends -30. The affected-row count is discarded.
            _ = _repository.ExecuteSqlRaw($@"update tb_mbr_card_user set balance += @amount where user_id=@user_id ",
                        new { amount = changeBalance, user_id = inputDto.user_id });
            //将变动通知到储值卡账户
            if (inputDto.is_notify_vc_balance_change && inputDto.trade_type == -1)
            {
                //更新会员储值卡账户变更
                UpdateMbrACAccount(2, inputDto.user_id, changeBalance,
                    inputDto.biz_no, inputDto.remarks);
            }

            // The returned data is the inserted funds-flow entity, which includes the post-change
            // balance.
            return CallResult.Ok(flow);
        }
        /// <summary>
        /// Same stored procedure as GetBalanceV2, but it runs on the caller's connection and inside
        /// its transaction, so it sees that transaction's uncommitted changes. The reader is loaded
        /// into a DataTable, and the result is 0 when there are no rows.
        /// </summary>
        private decimal GetBalanceV1(IDbConnection connection, IDbTransaction transaction, long userId)
        {
            decimal balance = 0;
            using (DataTable table = new DataTable())
            using (var dataReader = connection.ExecuteReader(@"execute [dbo].[p_member_account] @userId",
                          new
                          {
                              userId = userId
                          },
                          transaction: transaction))
            {
                table.Load(dataReader);
                if (table.Rows.Count > 0)
                {
                    balance = decimal.Parse(table.Rows[0]["amount"].ToString());
                }
            }
            return balance;
        }
        /// <summary>
        /// 会员电子钱包变更余额新版
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="inputDto"></param>
        /// <returns></returns>
        public CallResult EWalletChangeBalanceV1(IDbConnection connection, IDbTransaction transaction, EwalletBalanceChangeInputDto inputDto)
        {
            // Unlike V2, this takes no Redis lock and never commits. Both inserts and the balance
            // update run inside the caller's transaction, and the caller decides whether to commit
            // or roll back.
            var balance = this.GetBalanceV1(connection, transaction, inputDto.user_id);
            var result = CheckAndSetEWalletPayEntity(balance, inputDto);
            if (!result.Success)
            {
                throw new PrileVanException(result.Message, result.Code);
            }

            var flow = result.Data.Item1;
            var flowTrade = result.Data.Item2;
            //新增会员交易流水记录
            flow.id = flow.ExecInsert<UserFundsFlow>(connection, transaction);
            flowTrade.flow_id = flow.id;

            //写入系统交易流水记录
            flowTrade.ExecInsert<UserTradeRecord>(connection, transaction);
            //修改会员电子钱包余额
            var changeBalance = inputDto.trade_type == -1 ? -flow.amount : flow.amount;
            // Same signed delta as V2: the amount is negative for a debit and positive for a
            // credit.
            connection.Execute(@"update tb_mbr_card_user set balance += @amount where user_id=@user_id ",
                        new { amount = changeBalance, user_id = inputDto.user_id },
                        transaction: transaction);
            //储值卡账户变更
            if (inputDto.is_notify_vc_balance_change && inputDto.trade_type == -1) //只有消费的时候需要通知储值卡账户
            {
                //更新会员储值卡账户变更
                UpdateMbrACAccount(2, inputDto.user_id, changeBalance,
                    inputDto.biz_no, inputDto.remarks);
            }
            // Returns the funds-flow entity. Failures never reach here, because they are thrown.
            return CallResult.Ok(flow);
        }
        /// <summary>
        /// 会员电子钱包转让处理新版
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="inputDto"></param>
        /// <returns></returns>
        public CallResult EWalletTransferBalanceV1(IDbConnection connection, IDbTransaction transaction, EWalletTransferBalanceV1InputDto inputDto)
        {
            // Case 1 debits the whole balance, and case 2 moves pay_amount to to_user_id. Any
            // other transfer_type ends in the "unsupported" failure. So do a case-1 balance of
            // zero or less and a case-2 pay_amount of zero or less, because those paths break out
            // of the switch.
            switch (inputDto.transfer_type)
            {
                //全部转出
                case 1:
                    var balanceOut = this.GetBalanceV1(connection, transaction, inputDto.user_id);
                    // A positive balance becomes a single biz_type 100 debit of the full amount.
                    // No credit is made to any other account.
                    if (balanceOut > 0)
                    {
                        return this.EWalletChangeBalanceV1(connection, transaction, new EwalletBalanceChangeInputDto()
                        {
                            biz_id = 0,
                            user_id = inputDto.user_id,
                            store_id = inputDto.store_id,
                            trade_type = -1,
                            trade_source = inputDto.trade_source,
                            pay_amount = balanceOut,
                            biz_type = 100,
                            biz_no = "",
                            trade_no = "",
                            remarks = inputDto.remarks,
                            cert_img_path = inputDto.cert_img_path
                        });
                    }
                    break;
                //转出到另外账户
                case 2:
                    var balanceOut2 = this.GetBalanceV1(connection, transaction, inputDto.user_id);
                    // This balance check runs before the target-account check. For example, a
                    // balance of 200 with a pay_amount of 250 returns "余额不足", even when to_user_id
                    // is missing.
                    if (inputDto.pay_amount > balanceOut2)
                    {
                        return CallResult.Fail("转账：余额不足");
                    }
                    if (inputDto.pay_amount > 0)
                    {
                        if (inputDto.to_user_id == null)
                        {
                            return CallResult.Fail("转账：转入账户不能为空");
                        }

                        //转出账户
                        var res1 = this.EWalletChangeBalanceV1(connection, transaction, new EwalletBalanceChangeInputDto()
                        {
                            biz_id = 0,
                            user_id = inputDto.user_id,
                            store_id = inputDto.store_id,
                            trade_type = -1,
                            trade_source = inputDto.trade_source,
                            pay_amount = inputDto.pay_amount,
                            biz_type = 100,
                            biz_no = "",
                            trade_no = "",
                            remarks = inputDto.remarks,
                            cert_img_path = inputDto.cert_img_path,
                            is_notify_vc_balance_change = false
                        });
                        // The debit and the credit share the caller's transaction, so a failure in
                        // the credit can be rolled back together with the debit.
                        if (!res1.Success)
                            return res1;

                        //转入账户
                        var res2 = this.EWalletChangeBalanceV1(connection, transaction, new EwalletBalanceChangeInputDto()
                        {
                            biz_id = 0,
                            user_id = inputDto.to_user_id.Value,
                            store_id = inputDto.store_id,
                            trade_type = 1,
                            trade_source = inputDto.trade_source,
                            pay_amount = inputDto.pay_amount,
                            biz_type = 101,
                            biz_no = "",
                            trade_no = "",
                            remarks = inputDto.remarks,
                            cert_img_path = inputDto.cert_img_path,
                            is_notify_vc_balance_change = false
                        });
                        if (res2.Success)
                        {
                            // One type-4 message covers the whole transfer, and both change calls
                            // suppress their own notices. It carries the positive pay_amount and
                            // the receiving user. A type-2 consumption notice, by contrast,
                            // carries the negative delta, for example -30.
                            this.UpdateMbrACAccount(4,
                                inputDto.user_id,
                                inputDto.pay_amount,
                                "",
                                inputDto.remarks,
                                inputDto.to_user_id);
                        }
                        // The credit's result is returned, so the data is the receiving user's
                        // funds-flow row.
                        return res2;
                    }
                    break;
            }
            // Reached only through a break in the switch.
            return CallResult.Fail("未支持的转账类型");
        }
        /// <summary>
        /// 更新会员储值卡账户
        /// </summary>
        /// <param name="type"></param>
        /// <param name="user_id"></param>
        /// <param name="amount"></param>
        /// <param name="order_no"></param>
        /// <param name="remark"></param>
        /// <param name="to_user_id"></param>
        public void UpdateMbrACAccount(int type, long user_id, decimal amount, string order_no, string remark, long? to_user_id = null)
        {
            // Publishes the change to the "account.storevaluecard.change" topic with the caller's
            // arguments. Exceptions are logged and not rethrown, so a failed publish never undoes
            // or interrupts the balance change that called it.
            try
            {
                //Dispose后就没了，跨线程调用需要自己创建一个生命周期域，来避免
                using (var scope = IocManager.Container.BeginLifetimeScope())
                {
                    // The publisher is resolved from the new scope rather than injected, so it is
                    // not tied to a scope that may already be disposed.
                    var capBus = scope.Resolve<ICapPublisher>();
                    capBus.Publish("account.storevaluecard.change", new
                    {
                        user_id,
                        to_user_id,
                        amount,
                        type,
                        order_no,
                        remark
                    });
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the stack trace is not included.
                _logger.LogError("更新会员储值卡账户发生错误:" + ex.Message);
            }
        }

        /// <summary>
        /// 创建唯一编号
        /// </summary>
        /// <param name="prefix"></param>
        /// <returns></returns>
        private static string CreateNo19(string prefix)
        {
            // The result is 20 characters long: a 1-character prefix, 14 timestamp digits down to
            // hundredths of a second, and 5 random digits. Two calls within the same hundredth of
            // a second differ only in those random digits.
            var date = DateTime.Now.ToString("yyMMddHHmmssff");
            var inc = GetRandomNum(5);
            return prefix + date + inc;
        }

        /// <summary>
        /// 随机数
        /// </summary>
        /// <param name="len"></param>
        /// <returns></returns>
        private static string GetRandomNum(int len)
        {
            // Each loop step appends one digit from 0 to 9, so the string is exactly len digits
            // long and may start with zeros.
            var rand = Random.Shared;
            string s = string.Empty;
            for (int i = 0; i < len; i++)
            {
                s += rand.Next(0, 10);
            }
            return s;
        }
    }
}
