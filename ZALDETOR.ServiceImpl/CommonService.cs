/*
 * Helpers around DE_OperationResult, a success flag with messages. HttpUtil.Get turns a GET into
 * such a result instead of throwing. The rest wrap URL encoding, console logging, lenient JSON
 * parsing and integer parsing with a fallback. HttpUtil reuses one HttpClient across all calls.
 */
using System;
using System.Net.Http;
using System.Web;
using Newtonsoft.Json;

namespace Belnevan.CommonService
{
    /// <summary>
    /// 操作结果
    /// </summary>
    public class DE_OperationResult
    {
        public bool IsSuccess { get; set; }

        public string SuccessMsg { get; set; } = string.Empty;

        public string ErrMsg { get; set; } = string.Empty;

        /// <summary>
        /// HttpUtil.Get fills Ex1 with failure detail: the error response body or the full
        /// exception text.
        /// </summary>
        public string Ex1 { get; set; } = string.Empty;
    }

    /// <summary>
    /// HTTP 请求
    /// </summary>
    public static class HttpUtil
    {
        /// <summary>
        /// Sharing one client avoids building a new connection pool per request.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// GET 请求：完成时 SuccessMsg 为响应内容；失败（无连接、错误状态）时 ErrMsg 为原因，Ex1 为详情，不抛异常
        /// </summary>
        public static DE_OperationResult Get(string url)
        {
            DE_OperationResult result = new DE_OperationResult();
            try
            {
                // Blocking on .Result makes the call synchronous; a failure surfaces as an
                // AggregateException, which is why the catch takes its message from
                // GetBaseException.
                using (HttpResponseMessage response = Client.GetAsync(url).Result)
                {
                    string body = response.Content.ReadAsStringAsync().Result;
                    result.IsSuccess = response.IsSuccessStatusCode;
                    if (result.IsSuccess)
                    {
                        result.SuccessMsg = body;
                    }
                    else
                    {
                        // For example, a 404 gives "HTTP 404 Not Found", with the response body
                        // kept in Ex1.
                        result.ErrMsg = string.Format("HTTP {0} {1}", (int)response.StatusCode, response.ReasonPhrase);
                        result.Ex1 = body;
                    }
                }
            }
            catch (Exception ex)
            {
                result.ErrMsg = ex.GetBaseException().Message;
                result.Ex1 = ex.ToString();
            }
            return result;
        }
    }

    /// <summary>
    /// 编码
    /// </summary>
    public static class EncodingHelper
    {
        /// <summary>
        /// 按 UTF-8 做 URL 编码
        /// </summary>
        public static string UrlEncode(string text)
        {
            // Spaces become '+' and reserved characters become percent-encoded UTF-8; e.g. "a b&"
            // gives "a+b%26".
            return HttpUtility.UrlEncode(text);
        }
    }

    /// <summary>
    /// 日志
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// 运行日志：带时间输出到控制台
        /// </summary>
        public static void RunLogger(string line)
        {
            Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, line);
        }
    }

    /// <summary>
    /// JSON 解析
    /// </summary>
    public static class JsonParser
    {
        /// <summary>
        /// 反序列化，无法解析时返回 null
        /// </summary>
        public static T FromJson<T>(string json) where T : class
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// 字符串扩展
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// 转为整数，不是数字时返回默认值
        /// </summary>
        public static int ConvertInt32(this string text, int defaultValue)
        {
            int value;
            // Null, blank or out-of-range text gives defaultValue; e.g. "12" gives 12, while "x"
            // or "99999999999" gives defaultValue.
            return int.TryParse(text, out value) ? value : defaultValue;
        }
    }
}
