/*
 * Builds the signed query string for the default SMS gateway and holds that gateway's JSON reply
 * fields. ToRequestString first calls GetEncrySign, which sorts the signed parameters by key and
 * wraps their key-and-value text in app_secret on both sides. It then takes the upper-case MD5 hex
 * of that text as app_sign. The request itself carries the encoded message text, while the
 * signature is computed over the plain sms_text, so callers must fill both fields before building
 * the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Security.Cryptography;
using ZALDETOR.Core;
namespace ZALDETOR.ServiceImpl
{
    /// <summary>
    /// 发送短信实体
    /// </summary>
    public class SMSEntity
    {
        public string app_key = string.Empty;

        public string app_sign = string.Empty;

        /// <summary>
        /// Sent as "app_version" and included in the signature, for example as the pair text
        /// "app_version2".
        /// </summary>
        public string app_version = "2";

        public string sms_text = string.Empty;

        /// <summary>
        /// Carries the already encoded message body; ToRequestString sends it under the "sms_text"
        /// key in place of the plain text.
        /// </summary>
        public string sms_encrytext = string.Empty;

        public long sms_sub_account_id = 0;

        public int sms_priority = 5;

        public int sms_flag = 0;

        public int sms_template = 2;

        public string sms_timersend_time = string.Empty;

        public int sms_isreplay = 2;

        public int sms_isrepeat = 0;

        public string sms_phone = string.Empty;

        /// <summary>
        /// Used only inside the signature text and never added to the request parameters.
        /// </summary>
        public string app_secret = string.Empty;

        public string sms_sign = string.Empty;

        public SMSEntity()
        {

        }
        public override string ToString()
        {
            return ToRequestString();
        }

        public string ToRequestString()
        {
            // app_sign is overwritten on every call, so any value set on the field beforehand is
            // discarded.
            app_sign = GetEncrySign();
            //1.将请求参数以及参数值组织成字典
            Dictionary<string, object> paramDict = new Dictionary<string, object>();
            paramDict.Add("app_key", app_key);
            paramDict.Add("app_sign", app_sign);
            paramDict.Add("app_version", app_version);
            paramDict.Add("sms_text", sms_encrytext);
            paramDict.Add("sms_sub_account_id", sms_sub_account_id);
            paramDict.Add("sms_priority", sms_priority);
            paramDict.Add("sms_flag", sms_flag);

            paramDict.Add("sms_template", sms_template);
            paramDict.Add("sms_timersend_time", sms_timersend_time);
            paramDict.Add("sms_isreplay", sms_isreplay);
            paramDict.Add("sms_isrepeat", sms_isrepeat);
            paramDict.Add("sms_phone", sms_phone);

            //2.转换为字符串
            StringBuilder strBuilder = new StringBuilder();
            foreach (var obj in paramDict)
            {
                // Values are appended as their ToString text without URL encoding here, so
                // sms_encrytext must already be URL-safe when it arrives.
                strBuilder.Append(string.Format("{0}={1}&", obj.Key, obj.Value.ToString()));
            }

            // Removes the trailing separator left after the last pair, for example
            // "app_key=k&...&sms_phone=138&" becomes "app_key=k&...&sms_phone=138".
            return strBuilder.ToString().Trim('&');
        }

        private string GetEncrySign()
        {
            StringBuilder signEncryBuilder = new StringBuilder();
            signEncryBuilder.Append(app_secret);
            // SortedDictionary enumerates by key order, so the signed text does not depend on the
            // order of the Add calls below.
            SortedDictionary<string, object> signDict = new SortedDictionary<string, object>();
            signDict.Add("app_key", app_key);
            signDict.Add("app_version", app_version);
            signDict.Add("sms_phone", sms_phone);
            signDict.Add("sms_text", sms_text);
            signDict.Add("sms_sub_account_id", sms_sub_account_id);
            signDict.Add("sms_priority", sms_priority);
            signDict.Add("sms_flag", sms_flag);
            signDict.Add("sms_template", sms_template);
            signDict.Add("sms_timersend_time", sms_timersend_time);
            signDict.Add("sms_isreplay", sms_isreplay);
            signDict.Add("sms_isrepeat", sms_isrepeat);
            // Keys and values are joined with no separator, for example
            // "sms_flag0sms_isrepeat0...".
            foreach (var optParam in signDict)
            {
                signEncryBuilder.Append(string.Format("{0}{1}", optParam.Key, optParam.Value.ToString()));
            }
            signEncryBuilder.Append(app_secret);

            return MD5_4Java(signEncryBuilder.ToString()).ToUpper();
        }

        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes as lowercase hex, two digits per byte, so 32
        /// characters; GetEncrySign upper-cases it.
        /// </summary>
        public static string MD5_4Java(string text)
        {
            using (System.Security.Cryptography.HashAlgorithm algorithm = System.Security.Cryptography.CryptoConfig.CreateFromName("MD5") as System.Security.Cryptography.HashAlgorithm)
            {
                byte[] bytes = algorithm.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder builder = new StringBuilder(0x10);
                for (int i = 0; i < bytes.Length; i++)
                {
                    builder.Append(bytes[i].ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
                }
                return builder.ToString();
            }
        }
    }

    /// <summary>
    /// ShortMessage treats any success value other than "false" (trimmed, lower-cased) as sent, and
    /// copies msg into ErrMsg on failure.
    /// </summary>
    public class SMSResponseEntity
    {
        public string success = "false";

        public string code = "0";

        public string msg = "";
    }
}
