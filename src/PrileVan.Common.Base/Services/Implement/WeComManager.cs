/*
 * Wraps calls to the WeCom HTTP API for a single corporate account configured in the system.
 * GetSysCorpAccountAsync loads that account from Redis or the database. GetAccessTokenAsync turns
 * it into an access token that is cached in Redis and persisted in a token table, and
 * ApiExecuteAsync and UploadFileAsync attach that token to every request. When a response has
 * errcode 42001, the request is repeated with a forced token refresh, while failed HTTP statuses
 * are repeated until the fourth one, which throws. All URLs pass through MaskSecret before they
 * are logged.
 */
using PrileVan.Common.Base.Helpers;
using PrileVan.Common.Base.Models;
using PrileVan.Common.Base.Models.Dtos.WeCom;
using PrileVan.Common.Base.Models.Entitys.WeCom;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Dependency;
using PrileVan.Core.Exceptions;
using PrileVan.EntityFrameworkCore.Repositories;
using PrileVan.EntityFrameworkCore.Repositories.Implement;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace PrileVan.Common.Base.Services.Implement
{
    /// <summary>
    /// 企业微信管理器
    /// </summary>
    public class WeComManager : IWeComManager, IDependency
    {
        private readonly IRepository<WeChatAccountEntToken,long> _weChatAccountEntTokenRepository;
        private readonly IOtherRepository <SysCorpAccount, long> _sysCorpAccountOtherRepository;
        private readonly ILogger<WeComManager> _logger;
        /// <summary>
        /// Created once from the factory in the constructor and reused for every request this
        /// instance makes.
        /// </summary>
        private HttpClient _httpClient;

        public WeComManager(IRepository<WeChatAccountEntToken,long> weChatAccountEntTokenRepository, IOtherRepository <SysCorpAccount,long> sysCorpAccountOtherRepository
            , ILogger<WeComManager> logger
            , IHttpClientFactory httpClientFactory)
        {
            _weChatAccountEntTokenRepository = weChatAccountEntTokenRepository;
            _sysCorpAccountOtherRepository = sysCorpAccountOtherRepository;
            _logger = logger;
            _httpClient = httpClientFactory.CreateClient();
        }


        /// <summary>
        /// 获取系统配置的企业微信账号
        /// </summary>
        /// <returns></returns>
        public async Task<SysCorpAccount> GetSysCorpAccountAsync()
        {
            string redisKey = WeComConst.WECOM_REDIS_CACHE_KEY_PREFIX + "_Sys_Corp_Account";

            //redis中获取
            if (await RedisHelper.ExistsAsync(redisKey))
            {
                var account = await RedisHelper.GetAsync<SysCorpAccount>(redisKey);
                if (account != null)
                {
                    return account;
                }
            }

            // The account is the first row that has type 1 and is not deleted. The exception below
            // is the only outcome when no such row exists.
            var entity = await _sysCorpAccountOtherRepository.FirstOrDefaultAsync(f=>f.type==1&&f.is_delete==false);
            if (entity == null)
            {
                throw new PrileVanException("系统还未配置企业账号信息或者已删除，请先配置企业信息");
            }

            //如果为空，那么将企业数据写入到redis中，缓存60分钟
            await RedisHelper.SetAsync(redisKey, entity, 60 * 60);
            return entity;

        }

        #region AccessToken获取与刷新

        /// <summary>
        /// 获取企业微信请求凭证-AccessToken
        /// </summary>
        /// <param name="isForceRefresh">是否强制刷新</param>
        /// <returns></returns>
        public async Task<string> GetAccessTokenAsync(bool isForceRefresh = false)
        {

            var sysCorpAccount = await GetSysCorpAccountAsync();

            string result = string.Empty;
            // The key holds both the corp id and the secret. Changing either one in the account
            // leaves the old cached token unreachable and leads to a fresh lookup.
            string redisKey = $"{WeComConst.WECOM_REDIS_CACHE_KEY_PREFIX}_AccessToken_{sysCorpAccount.wecom_corp_id}_{sysCorpAccount.wecom_agent_secret}";
            var redisLockKey = redisKey + "_lock";
            result =await RedisHelper.GetAsync<string>(redisKey);
            // A forced refresh ignores the cached token even when one is present.
            if (!string.IsNullOrEmpty(result)&&!isForceRefresh)
            {
                return result;
            }

            // Callers that miss the cache wait here on a Redis lock. Inside the lock the database
            // row is checked, not Redis again. A caller that waited therefore finds the row the
            // first caller refreshed and reuses its token, unless it forces a refresh.
            using (var redisLock = RedisHelper.Lock(redisLockKey, 20, true))
            {
                string url;
                string responseStr;


                // The row is picked only by a positive id, with no filter on corp, so the table
                // acts as one shared slot for the token.
                var entity = await _weChatAccountEntTokenRepository.FirstOrDefaultAsync(x => x.id > 0);
                var now = DateTime.Now;

                //如果实体为空，或者过期了，那么需要重新获取
                if (((entity == null || (entity.expires_time < now))) || isForceRefresh)
                {
                    url = $"{WeComConst.WECOM_URL_PREFIX}/gettoken?corpid={sysCorpAccount.wecom_corp_id}&corpsecret={sysCorpAccount.wecom_agent_secret}";
                    responseStr = await (await _httpClient.GetAsync(url)).Content.ReadAsStringAsync();

                    // The lambda reads url and responseStr from this block, so each error message
                    // shows this token request with corpsecret masked.
                    Action<Exception, string> logError = (ex,msg) =>
                    {
                        string errorMsg = $"【{msg}】，请求url:{MaskSecret(url)}，响应内容：{responseStr}";
                        if (ex == null)
                        {
                            _logger.LogError(errorMsg);
                        }
                        else
                        {
                            _logger.LogError(ex, errorMsg);
                        }
                    };

                    if (string.IsNullOrEmpty(responseStr))
                    {
                        string error = $"获取企业微信AccessToken响应为空";
                        logError(null, error);
                        throw new PrileVanException(error);
                    }

                    //响应的内容异常
                    WeComGetTokenResponseDto responseDto;
                    try
                    {
                        responseDto = JsonConvert.DeserializeObject<WeComGetTokenResponseDto>(responseStr);
                    }
                    catch (Exception ex)
                    {
                        string error = $"获取企业微信AccessToken响应反序列化异常";
                        logError(ex, error);
                        throw new PrileVanException(error);
                    }
                    if (responseDto == null)
                    {
                        string error = $"获取企业微信AccessToken响应反序列化为空";
                        logError(null, error);
                        throw new PrileVanException(error);
                    }

                    //企业微信业务错误
                    if (responseDto.is_success == false)
                    {
                        string error = $"获取企业微信AccessToken失败";
                        logError(null, error);
                        throw new PrileVanException(error);
                    }

                    //提前10分钟过期，保证AccessToken不过期使用
                    responseDto.expires_in -= 10 * 60;

                    //入库
                    if (entity == null)
                    {
                        entity = new WeChatAccountEntToken()
                        {
                            access_token = responseDto.access_token,
                            expires_in = responseDto.expires_in,
                            expires_time = now.AddSeconds(responseDto.expires_in)
                        };
                        await _weChatAccountEntTokenRepository.InsertAsync(entity);
                    }
                    else
                    {
                        entity.access_token = responseDto.access_token;
                        entity.expires_in = responseDto.expires_in;
                        entity.expires_time = now.AddSeconds(responseDto.expires_in);
                        await _weChatAccountEntTokenRepository.UpdateAsync(entity);
                    }

                    result = responseDto.access_token;
                }
                else
                {
                    // The row has not expired, so its stored token is reused without calling
                    // WeCom.
                    result = entity.access_token;
                }

                //如果没有过期，继续写入redis
                if ((entity.expires_time - now).TotalSeconds > 0)
                {
                    RedisHelper.Set(redisKey, result, (int)(entity.expires_time - DateTime.Now).TotalSeconds);
                }
                return result;
            }
        }
        #endregion


        #region 请求API

        /// <summary>
        /// 企业微信API调用执行
        /// </summary>
        /// <param name="apiPath"></param>
        /// <param name="httpMethod"></param>
        /// <param name="apiDescription"></param>
        /// <param name="urlParamDic"></param>
        /// <param name="requestBody"></param>
        /// <param name="isResponseThrowException">当响应异常是否抛出错误，默认抛出</param>
        /// <returns></returns>
        public async Task<string> ApiExecuteAsync(string apiPath, HttpMethod httpMethod, 
            string apiDescription = "",Dictionary<string,string> urlParamDic = null,object requestBody = null,bool isResponseThrowException=true)
        {
            // requestErrorCount counts failed HTTP statuses, and handleCount counts retries that
            // follow a token refresh. Only handleCount appears in the loop condition.
            int requestErrorCount = 0;//请求重复次数
            int handleCount = 0;//内部处理次数
            string accessToken = null;
            string fullUrl = "";
            string responseStr = "";

            do
            {

                // The first pass uses the cached token. A pass repeated because of a failed HTTP
                // status keeps handleCount, and so the cached token. Only passes that follow
                // errcode 42001 force a refresh.
                accessToken = await GetAccessTokenAsync(handleCount > 0);

                if (string.IsNullOrEmpty(accessToken))
                {
                    throw new PrileVanException("获取企微AccessToken失败");
                }

                // The token is always the first query parameter. Dictionary entries follow,
                // URL-encoded, so {"userid":"a b"} adds "&userid=a+b".
                fullUrl = WeComConst.WECOM_URL_PREFIX + apiPath + "?access_token=" + accessToken;
                if (urlParamDic != null)
                {
                    if (urlParamDic.Count() > 0)
                    {
                        foreach (var kv in urlParamDic)
                        {
                            fullUrl = fullUrl + "&" + WebUtility.UrlEncode(kv.Key) + "=" + WebUtility.UrlEncode(kv.Value);
                        }
                    }
                }

                HttpResponseMessage responseMessage = null;


                if (httpMethod == HttpMethod.Post)
                {
                    // A null body still sends an empty string with an application/json content
                    // type.
                    string postBodyJsonStr = "";
                    if (requestBody != null)
                    {
                        postBodyJsonStr = JsonConvert.SerializeObject(requestBody);
                    }
                    var stringContent = new StringContent(postBodyJsonStr, Encoding.UTF8, "application/json");
                    responseMessage = await _httpClient.PostAsync(fullUrl, stringContent);
                }
                else
                {
                    responseMessage = await _httpClient.GetAsync(fullUrl);
                }

                //请求失败
                if (!responseMessage.IsSuccessStatusCode)
                {
                    string error = $"{apiDescription}请求失败，错误码：{responseMessage.StatusCode}，错误信息：{responseMessage.ReasonPhrase}";
                    writeErrorLog(null, $"{error},requestErrorCount:{requestErrorCount}", fullUrl, requestBody, responseStr);
                    responseMessage.Dispose();
                    if ((++requestErrorCount) > 3)
                    {
                        throw new PrileVanException(error);
                    }
                    continue;
                }


                responseStr = await responseMessage.Content.ReadAsStringAsync();

                // Every exchange that gets a success status is logged at information level: the
                // masked URL, the serialized body ("无" when there is none) and the raw response.
                _logger.LogInformation($"【{apiDescription}】，请求方式：{httpMethod.ToString()}，请求URL：{MaskSecret(fullUrl)}，请求Body：{(requestBody == null ? "无" : JsonConvert.SerializeObject(requestBody))}，响应内容：{responseStr}");

                if (string.IsNullOrEmpty(responseStr))
                {
                    string error = apiDescription + "响应为空";
                    writeErrorLog(null, error, fullUrl, requestBody, responseStr);
                    throw new PrileVanException(error);
                }

                WeComResponseBaseDto responseDto = null;
                try
                {
                    // Only the common base fields are parsed here, to decide success. A parse
                    // exception is logged and then rethrown as it is.
                    responseDto = JsonConvert.DeserializeObject<WeComResponseBaseDto>(responseStr);
                }
                catch(Exception ex)
                {
                    string error = apiDescription + "反序列化异常";
                    writeErrorLog(ex, error, fullUrl, requestBody, responseStr);
                    throw;
                }

                if (responseDto == null)
                {
                    string error = apiDescription + "反序列化为空";
                    writeErrorLog(null, error, fullUrl, requestBody, responseStr);
                    throw new PrileVanException(error);
                }

                // On success the raw string is returned, and each caller parses it into its own
                // shape.
                if (responseDto.is_success)
                {
                    break;
                }

                // Only errcode 42001 earns another attempt. With a retry maximum of 1, the first
                // 42001 sets handleCount to 1 and the request runs again with a fresh token. A
                // second 42001 finds handleCount at 1 and stops.
                if (responseDto.errcode != 42001 || handleCount >= WeComConst.WECOM_REQUEST_RETRY_MAX_COUNT)
                {
                    string error = $"{apiDescription}失败,错误码：{responseDto.errcode}，错误信息：{responseDto.errmsg}";
                    writeErrorLog(null, error, fullUrl, requestBody, responseStr);

                    // With isResponseThrowException false, the error body is returned for the
                    // caller to inspect instead of being thrown.
                    if (!isResponseThrowException)
                    {
                        break;
                    }

                    throw new PrileVanException(error);
                }

                // Because handleCount is now above zero, the next pass forces a token refresh.
                handleCount++;

            } while (handleCount <= WeComConst.WECOM_REQUEST_RETRY_MAX_COUNT);//刷新accessToken后重新执行请求
            return responseStr;
        }

        /// <summary>
        /// The raw string returned by the untyped overload is parsed a second time into T. When
        /// throwing is turned off, the model can hold an error response.
        /// </summary>
        public async Task<T> ApiExecuteAsync<T>(string apiPath, HttpMethod httpMethod,
             string apiDescription = "", Dictionary<string, string> urlParamDic = null, object requestBody = null, bool isResponseThrowException = true)
            where T:WeComResponseBaseDto
        {
            string res = await ApiExecuteAsync(apiPath, httpMethod, apiDescription, urlParamDic, requestBody, isResponseThrowException);
            T model = JsonConvert.DeserializeObject<T>(res);
            if (model == null)
            {
                throw new PrileVanException(apiDescription + "反序列化为空");
            }
            return model;
        }

        /// <summary>
        /// anonymousObj only gives the shape for DeserializeAnonymousType; its values are not read.
        /// </summary>
        public async Task<T> ApiExecuteAsyncAnonymous<T>(string apiPath, HttpMethod httpMethod,T anonymousObj,
             string apiDescription = "", Dictionary<string, string> urlParamDic = null, object requestBody = null, bool isResponseThrowException = true)
        {
            string res = await ApiExecuteAsync(apiPath, httpMethod, apiDescription, urlParamDic, requestBody, isResponseThrowException);
            T model = JsonConvert.DeserializeAnonymousType(res, anonymousObj);
            if (model == null)
            {
                throw new PrileVanException(apiDescription + "反序列化为空");
            }
            return model;
        }



        /// <summary>
        /// 发送多媒体文件到企微
        /// 该API调用逻辑重复
        /// </summary>
        public async Task<T> UploadFileAsync<T>(string apiPath, string fileName, string fieldName, byte[] bytes, T anonymousObj
            ,Dictionary<string,string> urlParamDic=null,string apiDescription = "上传文件到企微")
        {
            // A null or empty field name becomes "media". The loop below follows the same refresh
            // and status-retry rules as ApiExecuteAsync but posts a multipart body, which is built
            // fresh on every pass.
            if (string.IsNullOrEmpty(fieldName))
            {
                fieldName = "media";
            }

            int requestErrorCount = 0;//请求重复次数
            int handleCount = 0;//内部处理次数
            string responseStr="";

            do
            {
                var accessToken = await GetAccessTokenAsync(handleCount > 0);
                if (string.IsNullOrEmpty(accessToken))
                {
                    throw new PrileVanException("获取企微AccessToken失败");
                }
                string fullUrl = WeComConst.WECOM_URL_PREFIX + apiPath + "?access_token=" + accessToken;
                if (urlParamDic != null)
                {
                    foreach (var kv in urlParamDic)
                    {
                        fullUrl = fullUrl + "&" + WebUtility.UrlEncode(kv.Key) + "=" + WebUtility.UrlEncode(kv.Value);
                    }
                }

                using (MultipartFormDataContent content = new MultipartFormDataContent())
                {
                    // The boundary is taken from the generated Content-Type with its quotes
                    // trimmed. The header is then replaced without validation, so the boundary is
                    // sent unquoted.
                    var boundary = content.Headers.ContentType.Parameters.First(p => p.Name == "boundary").Value.Trim('"');
                    content.Headers.Remove("Content-Type");
                    content.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
                    using (ByteArrayContent contentByte = new ByteArrayContent(bytes))
                    {
                        // The part is added before its headers are set. Headers are written when
                        // the request is serialized, so the later assignments still apply.
                        content.Add(contentByte);
                        //绑定media文件类型
                        contentByte.Headers.ContentType = new MediaTypeHeaderValue(MimeType(fileName));
                        // The disposition is written as a raw header, with name and filename
                        // quoted exactly as given. The fileName is inserted as it is.
                        contentByte.Headers.Remove("Content-Disposition");
                        contentByte.Headers.TryAddWithoutValidation("Content-Disposition",
                            $"form-data; name=\"{fieldName}\"; filename=\"{fileName}\"");
                       

                        //发送请求
                        try
                        {
                            using (HttpResponseMessage responseMessage = await this._httpClient.PostAsync(fullUrl, content))
                            {
                                if (!responseMessage.IsSuccessStatusCode)
                                {
                                    string error = $"{apiDescription}请求失败，错误码：{responseMessage.StatusCode}，错误信息：{responseMessage.ReasonPhrase}";
                                    writeErrorLog(null, $"{error},requestErrorCount:{requestErrorCount}", fullUrl, JsonConvert.SerializeObject(content), responseStr);
                                    if ((++requestErrorCount) > 3)
                                    {
                                        throw new PrileVanException(error);
                                    }
                                    // Continue leaves the using blocks, which disposes the
                                    // response and both contents before the next pass rebuilds
                                    // them.
                                    continue;
                                }
                                responseStr = await responseMessage.Content.ReadAsStringAsync();
                            }
                        }catch(Exception ex)
                        {
                            writeErrorLog(ex, apiDescription + "请求异常", fullUrl, JsonConvert.SerializeObject(content), null);
                            throw;
                        }
                        _logger.LogInformation($"【{apiDescription}】，URL：{MaskSecret(fullUrl)}，文件：{fileName}，响应：{responseStr}");
                        if (string.IsNullOrEmpty(responseStr))
                        {
                            string error = apiDescription + "响应为空";
                            writeErrorLog(null, error, fullUrl, JsonConvert.SerializeObject(content), responseStr);
                            throw new PrileVanException(error);
                        }

                        WeComResponseBaseDto responseDto = null;
                        try
                        {
                            // Unlike ApiExecuteAsync, a parse exception here is only logged.
                            // responseDto stays null, and the check below throws a
                            // PrileVanException instead.
                            responseDto = JsonConvert.DeserializeObject<WeComResponseBaseDto>(responseStr);
                        }catch(Exception ex)
                        {
                            writeErrorLog(ex, apiDescription+ "反序列化失败", fullUrl, JsonConvert.SerializeObject(content), responseStr);
                        }

                        if (responseDto == null)
                        {
                            writeErrorLog(null, apiDescription + "反序列化为空", fullUrl, JsonConvert.SerializeObject(content), responseStr);
                            throw new PrileVanException(apiDescription+"反序列化为空");
                        }
                        if (responseDto.is_success)
                        {
                            // On success the response is parsed into the caller's anonymous shape
                            // and returned from inside the loop.
                            T resData = JsonConvert.DeserializeAnonymousType(responseStr, anonymousObj);
                            if (resData == null)
                            {
                                throw new PrileVanException(apiDescription + "反序列化为空");
                            }

                            return resData;
                        }

                        // This uses the same 42001 rule as ApiExecuteAsync, but there is no option
                        // to return the error instead of throwing.
                        if (responseDto.errcode != 42001 || handleCount >= WeComConst.WECOM_REQUEST_RETRY_MAX_COUNT)
                        {
                            string error = $"{apiDescription}失败,错误码：{responseDto.errcode}，错误信息：{responseDto.errmsg}";
                            writeErrorLog(null, error, fullUrl, JsonConvert.SerializeObject(content), responseStr);
                            throw new PrileVanException(error);
                        }

                        handleCount++;
                    }
                }
            } while (handleCount <= WeComConst.WECOM_REQUEST_RETRY_MAX_COUNT);//失败会重试1次


            // Parses the last response into the caller's shape, with the same null check as the
            // success branch.
            T resData1 = JsonConvert.DeserializeAnonymousType(responseStr, anonymousObj);
            if (resData1 == null)
            {
                throw new PrileVanException(apiDescription + "反序列化为空");
            }
            return resData1;
        }


        private void writeErrorLog(Exception ex,string msg,string fullUrl,object requestBody,string responseStr)
        {
            // The message holds msg, the masked URL and the raw response. An exception is attached
            // to the log entry when one is given.
            string errorMsg = $"【{msg}】，请求url:{MaskSecret(fullUrl)}，响应内容：{responseStr}";
            
            if (ex == null)
            {
                _logger.LogError(errorMsg);
            }
            else
            {
                _logger.LogError(ex,errorMsg);
            }
        }

        //日志中隐藏url里的凭证
        private static string MaskSecret(string url)
        {
            // Each value of access_token or corpsecret, up to the next '&', is replaced. For
            // example, "corpsecret=abc&x=1" becomes "corpsecret=***&x=1".
            return url == null ? null : Regex.Replace(url, "(access_token|corpsecret)=[^&]*", "$1=***");
        }



        //根据文件名获取media文件类型
        static string MimeType(string fileName)
        {
            string res;
            // Lowercasing lets ".JPG" match ".jpg". A name without an extension gives "" and falls
            // through to application/octet-stream.
            string extension = System.IO.Path.GetExtension(fileName).ToLower();
            switch (extension)
            {
                case ".jpg":
                case ".jpeg":
                    res = "image/jpeg";
                    break;
                case ".png":
                    res = "image/png";
                    break;
                case ".mp3":
                    res = "audio/mpeg";
                    break;
                case ".amr":
                    res = "audio/amr";
                    break;
                case ".mp4":
                    res = "video/mp4";
                    break;
                default:
                    res = "application/octet-stream";
                    break;
            }
            return res;
        }
        #endregion

    }
}
