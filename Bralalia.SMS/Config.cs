/*
 * Reads SmsConfig.json from the application's base directory on the first SmsConfig access through
 * the shared Current instance, then returns that same deserialized object afterwards; each
 * SmsConfigItem is one account with its gateway and template settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Bralalia.Config
{
    /// <summary>
    /// 缓存的配置：首次使用时读取 SmsConfig.json，之后保留
    /// </summary>
    public class CachedConfigContext
    {
        public static readonly CachedConfigContext Current = new CachedConfigContext();

        /// <summary>
        /// Lazy's default mode parses the file only once, even under concurrent first reads; a read
        /// or parse exception is cached and rethrown on every later read.
        /// </summary>
        private readonly Lazy<SmsConfig> smsConfig = new Lazy<SmsConfig>(() =>
            JsonConvert.DeserializeObject<SmsConfig>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SmsConfig.json"))));

        public SmsConfig SmsConfig
        {
            get { return smsConfig.Value; }
        }
    }

    /// <summary>
    /// 短信配置
    /// </summary>
    public class SmsConfig
    {
        public List<SmsConfigItem> SmsConfigItems { get; set; }
    }

    /// <summary>
    /// 短信账户及模板
    /// </summary>
    public class SmsConfigItem
    {
        public string AccountSid { get; set; }
        public string AuthToken { get; set; }
        public string ApiAddress { get; set; }
        public int Port { get; set; }
        public string Version { get; set; }
        public string AppId { get; set; }
        public string TemplateId { get; set; }
    }
}
