// 替身（stand-in）：代替从此处无法访问的真实短信网关（默认网关、GuoDu 网关、HTTPS 模板短信网关），只在本机监听。
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

SmsGateway.Gateway.Start().WaitForShutdown();

namespace SmsGateway
{
    /// <summary>
    /// 网关收下的一条短信
    /// </summary>
    public record Delivery(string Phone, string Text, string TemplateId = null);

    /// <summary>
    /// 网关账户：默认网关 app_key→app_secret，GuoDu OperID→OperPass，模板短信 AccountSid→AuthToken/AppId
    /// </summary>
    public record Accounts(Dictionary<string, string> Default, Dictionary<string, string> GuoDu, Dictionary<string, Dictionary<string, string>> Rest);

    public static class Gateway
    {
        public const int HttpPort = 18081, HttpsPort = 18443;

        /// <summary>
        /// 已收下的短信
        /// </summary>
        public static readonly ConcurrentQueue<Delivery> Received = new ConcurrentQueue<Delivery>();

        private static int messageId;

        public static WebApplication Start()
        {
            var accounts = JsonSerializer.Deserialize<Accounts>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SmsGatewayAccounts.json")));
            var builder = WebApplication.CreateBuilder();
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.ListenLocalhost(HttpPort);
                kestrel.ListenLocalhost(HttpsPort, listen => listen.UseHttps(SelfSignedCertificate()));
            });
            var app = builder.Build();

            // 默认网关：sms_text 为 UTF-8 URL 编码后再 Base64 的文本，参数未做 URL 编码，所以读原始查询串
            app.MapGet("/sms/productSendAction.action", (HttpRequest request) =>
            {
                var query = request.QueryString.Value.TrimStart('?').Split('&')
                    .Select(pair => pair.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair.Length > 1 ? pair[1] : "");
                string secret;
                if (!accounts.Default.TryGetValue(query.GetValueOrDefault("app_key", ""), out secret))
                {
                    return Answer("false", "1", "app_key无效");
                }
                string text = WebUtility.UrlDecode(Encoding.UTF8.GetString(Convert.FromBase64String(query.GetValueOrDefault("sms_text", ""))));
                string signed = string.Concat(query.Where(kv => kv.Key != "app_sign").OrderBy(kv => kv.Key, StringComparer.Ordinal)
                    .Select(kv => kv.Key + (kv.Key == "sms_text" ? text : kv.Value)));
                if (Md5(secret + signed + secret) != query.GetValueOrDefault("app_sign"))
                {
                    return Answer("false", "2", "签名错误");
                }
                string phone = query.GetValueOrDefault("sms_phone", "");
                if (phone == "")
                {
                    return Answer("false", "3", "手机号码为空");
                }
                Accept(new Delivery(phone, text));
                return Answer("true", "0", "发送成功");
            });

            // GuoDu 网关：Content 为两次 GBK URL 编码，查询串解析已解开一次
            app.MapGet("/QxtSms/QxtFirewall", (string OperID, string OperPass, string DesMobile, string Content) =>
            {
                string pass;
                string code = !accounts.GuoDu.TryGetValue(OperID ?? "", out pass) ? "04"
                    : pass != OperPass ? "05"
                    : string.IsNullOrEmpty(Content) ? "08"
                    : string.IsNullOrEmpty(DesMobile) ? "09"
                    : "03";
                if (code == "03")
                {
                    Accept(new Delivery(DesMobile, HttpUtility.UrlDecode(Content, CodePagesEncodingProvider.Instance.GetEncoding("GBK"))));
                    code += "," + Interlocked.Increment(ref messageId);
                }
                return Results.Text(code);
            });

            // 模板短信网关：Authorization 为 Base64 的 "AccountSid:时间戳"，sig 为 AccountSid + AuthToken + 时间戳 的大写 MD5
            app.MapPost("/{version}/Accounts/{sid}/Messages/templateSMS", (string sid, string sig, HttpRequest request, JsonElement body) =>
            {
                Dictionary<string, string> account;
                if (!accounts.Rest.TryGetValue(sid, out account))
                {
                    return RestAnswer("111100");
                }
                string[] authorization = Encoding.UTF8.GetString(Convert.FromBase64String(request.Headers.Authorization.ToString())).Split(':', 2);
                if (authorization[0] != sid || Md5(sid + account["AuthToken"] + authorization[1]) != sig)
                {
                    return RestAnswer("111101");
                }
                var datas = body.GetProperty("datas");
                string to = datas.GetProperty("to").GetString(), templateId = datas.GetProperty("templateId").GetString();
                if (datas.GetProperty("appId").GetString() != account["AppId"])
                {
                    return RestAnswer("111102");
                }
                if (string.IsNullOrEmpty(to) || string.IsNullOrEmpty(templateId))
                {
                    return RestAnswer("111103");
                }
                Accept(new Delivery(to, datas.GetProperty("datas").GetString(), templateId));
                return RestAnswer("000000");
            });

            app.Start();
            return app;
        }

        private static IResult Answer(string success, string code, string msg)
        {
            return Results.Json(new { success, code, msg });
        }

        private static IResult RestAnswer(string respCode)
        {
            return Results.Json(new { resp = new { respCode, smsId = Interlocked.Increment(ref messageId).ToString() } });
        }

        private static void Accept(Delivery delivery)
        {
            Received.Enqueue(delivery);
            Console.WriteLine("短信网关收到: {0}", delivery);
        }

        private static string Md5(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }

        private static X509Certificate2 SelfSignedCertificate()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        }
    }
}
