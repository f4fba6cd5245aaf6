/*
 * Looks up per-customer string parameters from SysParam.json, which is loaded once when the class
 * is first used; a missing customer or parameter yields the caller's default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace ZALDETOR.Core
{
    /// <summary>
    /// 系统参数：按商户读取 SysParam.json（{ "商户id": { "参数编码": "值" } }）
    /// </summary>
    public static class SysParamUtil
    {
        /// <summary>
        /// A missing or malformed file fails static initialisation, and every later use of the
        /// class then throws TypeInitializationException.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> SysParams =
            JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(
                File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SysParam.json")));

        /// <summary>
        /// 取商户的系统参数，商户或参数不存在时返回默认值
        /// </summary>
        /// <param name="paramCode">参数编码</param>
        /// <param name="customerId">商户id</param>
        /// <param name="defaultValue">默认值</param>
        /// <returns></returns>
        public static string GetSysParmString(string paramCode, string customerId, string defaultValue)
        {
            Dictionary<string, string> customerParams;
            string value;
            // A null customerId throws here, since Dictionary keys cannot be null.
            if (SysParams.TryGetValue(customerId, out customerParams) && customerParams.TryGetValue(paramCode, out value))
            {
                return value;
            }
            return defaultValue;
        }
    }
}
