namespace PrileVan.Common.Base.Models.Dtos.Pay
{
    /// <summary>
    /// Same signing fields as the JSAPI output plus return_code and result_code. Each must be
    /// SUCCESS, or the call failed, so check both before using the signing fields.
    /// </summary>
    public class WxMiniProgramUnifiedOrderAsyncOutputDto
    {
        /// <summary>
        /// 时间戳
        /// </summary>
        public string timeStamp { get; set; }
        /// <summary>
        /// 数据包
        /// </summary>
        public string package { get; set; }
        /// <summary>
        /// 签名
        /// </summary>
        public string paySign { get; set; }
        /// <summary>
        /// 应用ID
        /// </summary>
        public string appId { get; set; }
        /// <summary>
        /// 签名算法
        /// </summary>
        public string signType { get; set; }
        /// <summary>
        /// 随机字符串
        /// </summary>
        public string nonceStr { get; set; }
        
        /// <summary>
        /// 返回码 SUCCESS 否则就是失败
        ///</summary>
        public string return_code { get; set; }
        
        /// <summary>
        /// 业务码 SUCCESS 否则就是失败
        ///</summary>
        public string result_code { get; set; }
    }
}
