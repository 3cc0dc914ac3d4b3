/*
 * Exercises the member e-wallet operations of IMemberManager against real rows. Each test seeds a
 * member in tb_mbr_card_user with a known balance and drives credits, debits or transfers through
 * the manager. It then reads the balance and the newest tb_user_trade_record row back with raw
 * SQL. EWalletChangeBalanceV2 throws when it refuses a change, while the V1 calls run on a
 * connection and transaction the test opens and commits itself. Refused transfers come back as
 * result messages instead of exceptions.
 */
using Autofac;
using PrileVan.Common.Base.Models.Dtos.Member;
using PrileVan.Common.Base.Models.Entitys.Member;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Domain;
using PrileVan.Core.Exceptions;
using PrileVan.Stubs;
using Xunit;

namespace PrileVan.Common.Base.Tests
{
    public class MemberWalletTests : TestBase
    {
        /// <summary>
        /// Seeds a member with a random user id between one million and one billion, so runs don't
        /// reuse earlier rows, and returns that id for the other helpers.
        /// </summary>
        private long Member(decimal balance)
        {
            var userId = Random.Shared.NextInt64(1_000_000, 1_000_000_000);
            Sql("INSERT INTO tb_mbr_card_user(user_id,balance) VALUES(@userId,@balance)", new { userId, balance });
            return userId;
        }

        private decimal Balance(long userId) => Scalar<decimal>("SELECT balance FROM tb_mbr_card_user WHERE user_id=@userId", new { userId });

        /// <summary>
        /// Reads the newest trade record of a user by highest id; Single fails if the user has
        /// none.
        /// </summary>
        private (long FlowId, string Content) TradeRecord(long userId)
            => Query<(long, string)>("SELECT flow_id, content FROM tb_user_trade_record WHERE user_id=@userId ORDER BY id DESC LIMIT 1", new { userId }).Single();

        /// <summary>
        /// trade_type sets the direction: 1 credits, -1 debits, and 0 is refused further down.
        /// trade_source 5 with these remarks gives the record content the assertions expect: the
        /// source label, a pipe, then the remarks.
        /// </summary>
        private static EwalletBalanceChangeInputDto Change(long userId, int tradeType, decimal amount) => new()
        {
            user_id = userId, store_id = 3, trade_type = tradeType, pay_amount = amount, trade_source = 5, biz_type = 1,
            biz_no = "XCX001", remarks = "备注", is_notify_vc_balance_change = false,
        };

        [Fact]
        public async Task EWalletChangeBalanceV2_moves_the_balance_with_flow_and_trade_record()
        {
            var manager = Resolve<IMemberManager>();
            var userId = Member(100);

            // 100 + 20 = 120. Credit serials start with E and debit serials with U, each followed
            // by 19 digits.
            var income = (CallResult<UserFundsFlow>)manager.EWalletChangeBalanceV2(Change(userId, 1, 20));
            Assert.Matches(@"^E\d{19}$", income.Data.serial_no);
            Assert.Equal(120, income.Data.balance);

            var spend = (CallResult<UserFundsFlow>)manager.EWalletChangeBalanceV2(Change(userId, -1, 50));
            Assert.Matches(@"^U\d{19}$", spend.Data.serial_no);
            Assert.Equal(70, spend.Data.balance);
            Assert.Equal(70, Balance(userId));
            // The trade record's flow_id points at the flow row of the debit.
            Assert.Equal((spend.Data.id, "小程序订单支付|备注"), TradeRecord(userId));

            // Only 70 is left, so a debit of 71 throws with UserBalanceInsufficient and the
            // balance stays at 70.
            Assert.Equal(EnumStateCode.UserBalanceInsufficient, Assert.Throws<PrileVanException>(() => manager.EWalletChangeBalanceV2(Change(userId, -1, 71))).Code);
            Assert.Throws<PrileVanException>(() => manager.EWalletChangeBalanceV2(Change(userId, 0, 1)));
            Assert.Equal(70, Balance(userId));

            // two debits of 60 at once: only one finds the balance
            var racer = Member(100);
            // Both tasks wait at the barrier before calling, so the two debits overlap instead of
            // running one after the other.
            using var start = new Barrier(2);
            var debits = Enumerable.Range(0, 2).Select(_ => Task.Run(() =>
            {
                // Each task resolves the manager from its own child scope rather than sharing the
                // test's scope.
                using var scope = Scope.BeginLifetimeScope();
                var racing = scope.Resolve<IMemberManager>();
                start.SignalAndWait();
                // A refused debit may either throw or return Success false. Both count as false,
                // so WhenAll never faults.
                try { return racing.EWalletChangeBalanceV2(Change(racer, -1, 60)).Success; }
                catch (PrileVanException) { return false; }
            }));
            // Order sorts false before true. A balance of 100 - 60 = 40 shows that only one debit
            // landed.
            Assert.Equal(new[] { false, true }, (await Task.WhenAll(debits)).Order());
            Assert.Equal(40, Balance(racer));
        }

        [Fact]
        public void EWalletChangeBalanceV1_works_on_the_callers_connection_and_transaction()
        {
            var manager = Resolve<IMemberManager>();
            var userId = Member(10);
            using var connection = CallerHost.OpenMainConnection(Configuration);
            long spendId;

            using (var transaction = connection.BeginTransaction())
            {
                // 10 + 5 = 15. A debit of the whole 15 is then allowed and leaves exactly 0.
                var income = (CallResult<UserFundsFlow>)manager.EWalletChangeBalanceV1(connection, transaction, Change(userId, 1, 5));
                Assert.Equal(15, income.Data.balance);
                var spend = (CallResult<UserFundsFlow>)manager.EWalletChangeBalanceV1(connection, transaction, Change(userId, -1, 15));
                Assert.Equal(0, spend.Data.balance);
                spendId = spend.Data.id;
                // Both changes run inside this one transaction. The balance and record checks
                // below run only after it is committed.
                transaction.Commit();
            }
            Assert.Equal(0, Balance(userId));
            Assert.Equal((spendId, "小程序订单支付|备注"), TradeRecord(userId));
        }

        [Fact]
        public void EWalletTransferBalanceV1_moves_all_out_or_to_another_member()
        {
            var manager = Resolve<IMemberManager>();
            long all = Member(30), from = Member(50), to = Member(10);
            using var connection = CallerHost.OpenMainConnection(Configuration);
            using var transaction = connection.BeginTransaction();
            // Transfer type 1 moves the whole balance out even with an amount of 0. Type 2 moves
            // pay_amount to to_user_id.
            EWalletTransferBalanceV1InputDto Transfer(long userId, int type, decimal amount, long? toUserId = null)
                => new() { user_id = userId, store_id = 3, trade_source = 25, transfer_type = type, pay_amount = amount, to_user_id = toUserId, remarks = "转账" };

            Assert.True(manager.EWalletTransferBalanceV1(connection, transaction, Transfer(all, 1, 0)).Success);
            // From goes 50 - 20 = 30 and to goes 10 + 20 = 30, so the next transfer of 31 exceeds
            // what is left.
            Assert.True(manager.EWalletTransferBalanceV1(connection, transaction, Transfer(from, 2, 20, to)).Success);
            // These refusals return their reason as Message and leave both balances as they were,
            // as the final balance checks show.
            Assert.Equal("转账：余额不足", manager.EWalletTransferBalanceV1(connection, transaction, Transfer(from, 2, 31, to)).Message);
            Assert.Equal("转账：转入账户不能为空", manager.EWalletTransferBalanceV1(connection, transaction, Transfer(from, 2, 1)).Message);
            Assert.Equal("未支持的转账类型", manager.EWalletTransferBalanceV1(connection, transaction, Transfer(from, 3, 1, to)).Message);
            transaction.Commit();

            Assert.Equal(0, Balance(all));
            Assert.Equal(30, Balance(from));
            Assert.Equal(30, Balance(to));
            // trade_source 25 gives the label before the pipe, and the remarks follow it.
            Assert.Equal("管理后台|转账", TradeRecord(to).Content);
        }
    }
}
