/*
 * Builds signed form-encoded POST requests to a cloud print service and reads the JSON replies.
 * Each public call fills a dictionary of string parameters, appends a lowercase MD5 signature
 * computed over the sorted parameters plus the API key, then hands the dictionary to httpPost.
 * Init must run first, because every request sends the user id and signs with the key it stores. A
 * reply deriving from Result whose code is not "1" becomes a MoonlitValidationException carrying
 * the service's message.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Moonlit.FzCloudPrint
{
    public class FzCloudPrinter
    {
        private readonly IHttpClientFactory _httpClientFactory;

        /// <summary>
        /// httpPost appends the action name directly to this base, so any replacement passed to
        /// Init must end with a slash.
        /// </summary>
        private string _apiBaseUrl = "https://api.feizhucloud.net/";

        /// <summary>
        /// Both stay empty until Init runs; requests sent before then carry an empty user id and
        /// are signed with an empty key.
        /// </summary>
        private string _userId = "";
        private string _apiKey = "";


        public FzCloudPrinter(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }
        /// <summary>
        /// This must be called before any request. Otherwise the user id and key are empty strings.
        /// A given API base URL replaces the service's address.
        /// </summary>
        public void Init(string userId, string apiKey, string apiBaseUrl = null)
        {
            _userId = userId;
            _apiKey = apiKey;
            // A null argument keeps the current base URL.
            if (apiBaseUrl != null)
            {
                _apiBaseUrl = apiBaseUrl;
            }
        }

        /// <summary>
        /// Every filter key is always sent, as an empty string when unset, and all of them enter
        /// the signature; limit and page always carry numbers.
        /// </summary>
        public async Task<TaskList> TaskList(int page = 1, int limit = 30, int? status = null,
            int? printId = null, string deviceNumber = null, DateTime? createdAtBegin = null, DateTime? createdAtEnd = null
            , DateTime? printAtBegin = null, DateTime? printAtEndAt = null
            )
        {
            var dic = new Dictionary<string, string>();
            dic.AddKeyOrDefault("user_id", () => _userId);
            dic.AddKeyOrDefault("device_number", () => deviceNumber);
            dic.AddKeyOrDefault("print_id", () => printId?.ToString());
            dic.AddKeyOrDefault("status", () => status?.ToString());

            dic.Add("limit", limit.ToString());
            dic.Add("page", page.ToString());

            dic.AddKeyOrDefault("create_at_range", () =>
            {
                // If only the end is given, begin becomes one day earlier (end at 10:00 gives
                // begin at 10:00 the previous day). If only the begin is given, end becomes the
                // current local time. The range is sent as "yyyy-MM-dd HH:mm:ss~yyyy-MM-dd
                // HH:mm:ss".
                if (createdAtBegin != null || createdAtEnd != null)
                {
                    if (createdAtEnd == null)
                    {
                        createdAtEnd = DateTime.Now;
                    }
                    else if (createdAtBegin == null)
                    {
                        createdAtBegin = createdAtEnd.Value.AddDays(-1);
                    }
                    return $"{createdAtBegin.Value:yyyy-MM-dd HH:mm:ss}~{createdAtEnd.Value:yyyy-MM-dd HH:mm:ss}";
                }
                return null;
            });
            dic.AddKeyOrDefault("print_at_range", () =>
            {
                // Same completion rule as the creation range, applied to the print time filters.
                if (printAtBegin != null || printAtEndAt != null)
                {
                    if (printAtEndAt == null)
                    {
                        printAtEndAt = DateTime.Now;
                    }
                    else if (printAtBegin == null)
                    {
                        printAtBegin = printAtEndAt.Value.AddDays(-1);
                    }
                    return $"{printAtBegin.Value:yyyy-MM-dd HH:mm:ss}~{printAtEndAt.Value:yyyy-MM-dd HH:mm:ss}";
                }
                return null;
            });
            // The signature is computed before "sign" is added, so the sign key is never part of
            // its own input.
            var sign = GenerateSign(dic, _apiKey);
            dic.Add("sign", sign);
            return await httpPost<TaskList>(
                 "task/lists"
                 , dic);
        }

        public async Task<PrintResult> Print(string deviceNumber, string content)
        {
            var dic = new Dictionary<string, string>();
            dic.Add("user_id", _userId);
            dic.Add("device_number", deviceNumber);
            dic.Add("content", content);
            var sign = GenerateSign(dic, _apiKey);
            dic.Add("sign", sign);
            return await httpPost<PrintResult>(
                 "task/add"
                 , dic);
        }

        /// <summary>
        /// 设置音量大小
        /// </summary>
        /// <param name="deviceNumber">打印机终端编号</param>
        /// <param name="audio_volume">声音音量 音量1~3</param>
        /// <returns></returns>
        public async Task<PrintResult> SetAudioVolume(string deviceNumber, int audio_volume)
        {
            // Volume is checked locally, so out-of-range values throw before any request is sent.
            if (audio_volume < 1 || audio_volume > 3)
            {
                throw new MoonlitValidationException("音量只能在 1~3之间");
            }
            var dic = new Dictionary<string, string>();
            dic.Add("user_id", _userId);
            dic.Add("device_number", deviceNumber);
            dic.Add("audio_volume", audio_volume.ToString());
            var sign = GenerateSign(dic, _apiKey);
            dic.Add("sign", sign);
            return await httpPost<PrintResult>(
                 "device/setAudioVolume"
                 , dic);
        }

        //生成sign
        private string GenerateSign(IDictionary<string, string> parameters, string apikey)
        {
            // Keys are ordered by the default string comparer; keys content, device_number and
            // user_id give "content=C&device_number=D&user_id=U&apikey=K". Values are joined raw,
            // without URL encoding.
            var sortDic = new SortedDictionary<string, string>(parameters);
            string signSource = "";
            foreach (KeyValuePair<string, string> pair in sortDic)
            {
                signSource += pair.Key + "=" + pair.Value + "&";
            }
            signSource += "apikey=" + apikey;
            return GetMD5Hash(signSource);
        }

        //生成md5
        private string GetMD5Hash(string input)
        {
            byte[] data;
            using (MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider())
            {
                data = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(input));
            }
            // BitConverter yields dash-separated uppercase hex; removing dashes and lowercasing
            // gives 32 lowercase hex characters.
            return BitConverter.ToString(data).Replace("-", "").ToLower();
        }
       
        /// <summary>
        /// 发起httppost请求
        /// </summary>
        /// <param name="action">url上的action名称</param>
        /// <param name="dic">请求的数据对象</param>
        /// <returns></returns>
        private async Task<T> httpPost<T>(string action, Dictionary<string, string> dic)
        {

            var url = _apiBaseUrl + action;
            var httpClient = _httpClientFactory.CreateClient();

            // The signed dictionary is sent as an application/x-www-form-urlencoded body.
            var content = new FormUrlEncodedContent(dic);
            T result;
            using (HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url))
            {
                httpRequestMessage.Content = content;
                using (var response = await httpClient.SendAsync(httpRequestMessage))
                {
                    // The body is deserialized whatever the HTTP status code is.
                    result = JsonConvert.DeserializeObject<T>(
                        await response.Content.ReadAsStringAsync()
                        );
                }
            }
            // Only reply types deriving from Result are checked, and the code must be exactly "1";
            // a null deserialization result skips the check and is returned as null.
            if (result is Result r)
            {
                if (r.Code != "1")
                {
                    throw new MoonlitValidationException(r.Message);
                }
            }
            return result;
        }

    }


    /// <summary>
    /// Holds a user id and API key, the two credentials Init expects.
    /// </summary>
    public class FzCloudPrinterOptions
    {
        public string UserId { get; set; }
        public string ApiKey { get; set; }
    }
}
