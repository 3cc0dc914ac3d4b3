/*
 * Declares member-service operations for electronic wallet balance changes, wallet transfers and
 * one account update. The V1 methods take the caller's connection and transaction so their work
 * can join an existing unit of work, while EWalletChangeBalanceV2 takes only the input DTO.
 */
using PrileVan.Common.Base.Models;
using PrileVan.Common.Base.Models.Dtos.Member;
using PrileVan.Common.Base.Models.Entitys.Member;
using PrileVan.Core.Domain;
using Dapper;
using Newtonsoft.Json;
using System.Data;
using System.Data.Common;

namespace PrileVan.Common.Base.Services.Interface
{
    /// <summary>
    /// 会员微服务管理器
    /// </summary>
    public interface IMemberManager : PrileVan.Core.Dependency.IDependency
    {
        /// <summary>
        /// 电子钱包余额变动
        /// </summary>
        CallResult EWalletChangeBalanceV2(EwalletBalanceChangeInputDto inputDto);

        /// <summary>
        /// 电子钱包余额变动V1
        /// </summary>
        CallResult EWalletChangeBalanceV1(IDbConnection connection, IDbTransaction transaction, EwalletBalanceChangeInputDto inputDto);

        /// <summary>
        /// 电子钱包余额变动转账V1
        /// </summary>
        CallResult EWalletTransferBalanceV1(IDbConnection connection, IDbTransaction transaction, EWalletTransferBalanceV1InputDto inputDto);


        /// <summary>
        /// Unlike the wallet methods, this returns no CallResult, and to_user_id may be left null.
        /// </summary>
        void UpdateMbrACAccount(int type, long user_id, decimal amount, string order_no, string remark, long? to_user_id = null);


    }
}
