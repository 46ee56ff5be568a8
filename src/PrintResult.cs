/*
 * Reply to print and volume calls: Result fields plus a print id.
 */
using Newtonsoft.Json;

namespace Moonlit.FzCloudPrint
{
    public class PrintResult: Result
    {
        /// <summary>
        /// 打印任务ID
        /// </summary>
        [JsonProperty("print_id")]
        public string PrintId { get; set; }
    }
}
