/*
 * Tests IWeComManager against the WeCom API host in CallerHost. It covers reading the company
 * account from the table and then from Redis, getting and refreshing the access token, API calls
 * that retry once after the token expires, and a file upload. The constructor deletes every
 * account row and the Redis cache entry before each test. Each test then inserts the account it
 * needs through Account, because token and API calls use that account's corp id and secret.
 */
using System.Net.Http;
using PrileVan.Common.Base.Models.Dtos.WeCom;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Exceptions;
using PrileVan.Stubs;
using Xunit;

namespace PrileVan.Common.Base.Tests
{
    public class WeComTests : TestBase
    {
        /// <summary>
        /// Redis key under which the manager caches the company account. Clearing or overwriting it
        /// controls which account later calls use.
        /// </summary>
        private const string AccountKey = "SCRM_WeCom__Sys_Corp_Account";

        /// <summary>
        /// Shape read from a /user/get answer, on top of the common response fields of
        /// WeComResponseBaseDto.
        /// </summary>
        public class WeComUserDto : WeComResponseBaseDto
        {
            public string userid { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// Inserts a company account row. Its type and deleted flag decide whether
        /// GetSysCorpAccountAsync picks it.
        /// </summary>
        private void Account(string corpId, string secret, int type = 1, bool deleted = false)
        {
            var other = Resolve<PrileVan.EntityFrameworkCore.Repositories.IOtherRepository<SysCorpAccount, long>>();
            other.Insert(new SysCorpAccount
            {
                company_name = "门店", wecom_corp_id = corpId, wecom_agent_id = "1000002", wecom_agent_secret = secret,
                wecom_agent_name = "ERP", type = type, is_delete = deleted, create_time = DateTime.Now,
            });
        }

        // no account, in the table or cached, from an earlier test
        public WeComTests()
        {
            Resolve<PrileVan.EntityFrameworkCore.Repositories.IOtherRepository<SysCorpAccount, long>>().ExecuteSqlRaw("DELETE FROM scrm_sys_corp_account");
            RedisHelper.Del(AccountKey);
        }

        [Fact]
        public async Task GetSysCorpAccountAsync_reads_the_type_1_account_then_redis()
        {
            var manager = Resolve<IWeComManager>();
            // With no row and no cache entry, the lookup throws.
            Assert.StartsWith("系统还未配置企业账号信息", (await Assert.ThrowsAsync<PrileVanException>(manager.GetSysCorpAccountAsync)).Message);

            Account("deleted-corp", "s", deleted: true);
            Account("main-corp", "s", type: 0);
            Account("class-corp", "s");
            // Of a deleted row, a type 0 row and a type 1 row, only the type 1 row is returned.
            Assert.Equal("class-corp", (await manager.GetSysCorpAccountAsync()).wecom_corp_id);

            Resolve<PrileVan.EntityFrameworkCore.Repositories.IOtherRepository<SysCorpAccount, long>>().ExecuteSqlRaw("DELETE FROM scrm_sys_corp_account");
            // After the rows are gone the same account still comes back, from the Redis entry
            // written by the first read.
            Assert.Equal("class-corp", (await manager.GetSysCorpAccountAsync()).wecom_corp_id);
        }

        [Fact]
        public async Task GetAccessTokenAsync_gets_stores_reuses_and_refreshes_the_token()
        {
            var manager = Resolve<IWeComManager>();
            Account(CallerHost.WeComApi.CorpId, CallerHost.WeComApi.CorpSecret);

            var token = await manager.GetAccessTokenAsync();
            Assert.Equal(token, await manager.GetAccessTokenAsync());
            Assert.Equal(token, Scalar<string>("SELECT access_token FROM tb_wx_account_ent_token"));
            // The stored lifetime is 7200 seconds less 600, i.e. 6600.
            Assert.Equal(7200 - 600, Scalar<int>("SELECT expires_in FROM tb_wx_account_ent_token"));

            var refreshed = await manager.GetAccessTokenAsync(isForceRefresh: true);
            Assert.NotEqual(token, refreshed);
            // A forced refresh replaces the stored token, and later calls reuse the new one.
            Assert.Equal(refreshed, await manager.GetAccessTokenAsync());
            Assert.Equal(refreshed, Scalar<string>("SELECT access_token FROM tb_wx_account_ent_token"));

            // An account placed in the cache with a wrong secret is used instead of the table row,
            // so the forced refresh fails with this message.
            RedisHelper.Set(AccountKey, new SysCorpAccount { type = 1, wecom_corp_id = CallerHost.WeComApi.CorpId, wecom_agent_secret = "wrong" }, 60);
            Assert.Equal("获取企业微信AccessToken失败", (await Assert.ThrowsAsync<PrileVanException>(() => manager.GetAccessTokenAsync(true))).Message);
        }

        [Fact]
        public async Task ApiExecuteAsync_answers_and_retries_once_on_an_expired_token()
        {
            var manager = Resolve<IWeComManager>();
            Account(CallerHost.WeComApi.CorpId, CallerHost.WeComApi.CorpSecret);
            var userid = Unique("u");

            Assert.Contains("\"errcode\":0", await manager.ApiExecuteAsync("/user/create", HttpMethod.Post, "创建成员", requestBody: new { userid, name = "王五" }));

            // Every token is expired first, yet the call below still returns the user, so the
            // manager fetches a fresh token and retries.
            CallerHost.WeComApi.ExpireTokens();
            var query = new Dictionary<string, string> { ["userid"] = userid };
            var user = await manager.ApiExecuteAsync<WeComUserDto>("/user/get", HttpMethod.Get, "读取成员", query);
            Assert.Equal("王五", user.name);

            // The anonymous object only gives the shape to fill: errcode -1 and the empty name are
            // replaced by the answer's values.
            var anonymous = await manager.ApiExecuteAsyncAnonymous("/user/get", HttpMethod.Get, new { errcode = -1, name = "" }, "读取成员", query);
            Assert.Equal((0, "王五"), (anonymous.errcode, anonymous.name));

            var missing = new Dictionary<string, string> { ["userid"] = "nobody" };
            // A non-zero errcode throws, and the message joins the action name, the code and the
            // API's message.
            Assert.Equal("读取成员失败,错误码：60111，错误信息：userid not found",
                (await Assert.ThrowsAsync<PrileVanException>(() => manager.ApiExecuteAsync("/user/get", HttpMethod.Get, "读取成员", missing))).Message);
            // With isResponseThrowException false, the raw answer comes back instead of an
            // exception.
            Assert.Contains("60111", await manager.ApiExecuteAsync("/user/get", HttpMethod.Get, "读取成员", missing, isResponseThrowException: false));
        }

        [Fact]
        public async Task UploadFileAsync_sends_the_bytes_under_its_field_and_file_name()
        {
            var manager = Resolve<IWeComManager>();
            Account(CallerHost.WeComApi.CorpId, CallerHost.WeComApi.CorpSecret);
            var bytes = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x00, 0xFF };

            // The upload still succeeds after every token has been expired.
            CallerHost.WeComApi.ExpireTokens();
            var uploaded = await manager.UploadFileAsync("/media/upload", "poster.png", null, bytes, new { media_id = "", type = "" },
                new Dictionary<string, string> { ["type"] = "image" });

            Assert.Equal("image", uploaded.type);
            var media = CallerHost.WeComApi.Media[uploaded.media_id];
            // The host records the multipart field name media and the file name passed in.
            Assert.Equal(("media", "poster.png"), (media.FieldName, media.FileName));
            // The bytes arrive unchanged.
            Assert.Equal(bytes, media.Bytes);
        }
    }
}
