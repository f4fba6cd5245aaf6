/*
 * Helpers for calling an HTTP gateway. Post sends a UTF-8 body as JSON or XML, with an
 * Authorization header built from its last argument, and returns the response text. GDateTime
 * formats the local clock, and LogUtil writes timestamped lines to standard error. The helpers
 * share no state.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Bralalia.Utils
{
    /// <summary>
    /// 请求内容类型
    /// </summary>
    public enum EnumContentType
    {
        Json,
        Xml
    }

    /// <summary>
    /// 时间
    /// </summary>
    public static class GDateTime
    {
        /// <summary>
        /// 按格式取当前时间
        /// </summary>
        public static string GetDateTime(string format)
        {
            return DateTime.Now.ToString(format);
        }
    }

    /// <summary>
    /// Web 请求
    /// </summary>
    public static class GWebRequest
    {
        /// <summary>
        /// POST 请求，返回响应内容
        /// </summary>
        /// <param name="url">地址</param>
        /// <param name="body">请求内容</param>
        /// <param name="contentType">内容类型</param>
        /// <param name="authorization">"AccountSid:时间戳"，以 Base64 放入 Authorization 头</param>
        /// <returns></returns>
        public static string Post(string url, string body, EnumContentType contentType, string authorization)
        {
            // Any value other than Xml falls back to JSON.
            string mediaType = contentType == EnumContentType.Xml ? "application/xml" : "application/json";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.Accept = mediaType;
            request.ContentType = mediaType + ";charset=utf-8";
            // The header is only the Base64 of the UTF-8 bytes, with no scheme prefix; e.g.
            // "ab:12" becomes "YWI6MTI=".
            request.Headers["Authorization"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(authorization));
            byte[] data = Encoding.UTF8.GetBytes(body);
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            // GetResponse throws WebException on connection failures and error status codes, so
            // callers get an exception rather than an error body; a successful body is decoded as
            // UTF-8 without looking at the charset the response declares.
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// 日志
    /// </summary>
    public static class LogUtil
    {
        /// <summary>
        /// 错误日志：带时间输出到控制台错误流
        /// </summary>
        public static void Error(string text)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, text);
        }
    }
}
