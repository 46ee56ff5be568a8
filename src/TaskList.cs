using Newtonsoft.Json;
using System.Collections.Generic;

namespace Moonlit.FzCloudPrint
{
    /// <summary>
    /// MaxPage is 0 when there are no results. List holds at most the requested limit of items.
    /// </summary>
    public class TaskList : Result
    {
        /// <summary>
        /// 查询到的最后一页页码 当结果数量为 0 时此参数返回0
        /// </summary>
        [JsonProperty("max_page")]
        public int MaxPage { get; set; }
        /// <summary>
        /// 符合此查询条件的结果的总数量
        /// </summary>
        [JsonProperty("max_count")]
        public int MaxCount { get; set; }
        /// <summary>
        /// 当前查询页码
        /// </summary>
        [JsonProperty("cur_page")]
        public int CurPage { get; set; }
        /// <summary>
        /// 当前结果的数量
        /// </summary>
        [JsonProperty("cur_count")]
        public int CurCount { get; set; }
        [JsonProperty("list")]
        public List<TaskListItem> List { get; set; }

    }

    public class TaskListItem
    {
        /// <summary>
        /// 任务ID
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }
        /// <summary>
        /// 打印机终端号
        /// </summary>
        [JsonProperty("device_number")]
        public string DeviceNumber { get; set; }
        /// <summary>
        /// 打印内容
        /// </summary>
        [JsonProperty("content")]
        public string Content { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty("create_at")]
        public int CreateAt { get; set; }
        /// <summary>
        /// 打印时间
        /// 如果任务的状态不是 1（已打印）则此字段为0
        /// </summary>
        [JsonProperty("print_at")]
        public int PrintAt { get; set; }
        /// <summary>
        /// 打印任务的状态 <br/>
        /// 0——未打印<br />
        /// 1——已打印<br />
        /// 2——已取消<br />
        /// 3——正在打印<br />
        /// 4——正在发送
        /// </summary>
        [JsonProperty("status")]
        public PrintStatus Status { get; set; }
    }

    /// <summary>
    /// The values follow the service status codes 0 to 4 in order, so inserting or reordering
    /// members changes how status numbers map.
    /// </summary>
    public enum PrintStatus
    {
        UnPrint = 0,
        Printed,
        Canceled,
        Printing,
        /// <summary>
        /// Code 4 means sending, according to the status comment above.
        /// </summary>
        Sent,
    }
}
