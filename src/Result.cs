using Newtonsoft.Json;

namespace Moonlit.FzCloudPrint
{
    /// <summary>
    /// The base for every response. Code "1" means success, and any other value makes the request
    /// throw.
    /// </summary>
    public class Result
    {
        /// <summary>
        /// 打印结果代码
        /// 1:添加成功
        /// 0:添加失败 
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }
        /// <summary>
        /// 提示消息
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
