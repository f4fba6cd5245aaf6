/*
 * Sends a template SMS over HTTPS. It picks a config item by TemplateIndex and signs the URL with
 * an MD5 of account id, token and timestamp. It posts a JSON body with an account:timestamp
 * authorization and reads a status string out of the response's "resp" node.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Bralalia.Utils;
using Bralalia.Config;
using Newtonsoft.Json.Linq;
namespace Bralalia.SMS
{
    public class SmsSend: ISmsSend
    {
        private static readonly EnumContentType _EBodyType = EnumContentType.Json;
        
        #region ISmsSend 成员

        public Tuple<bool, string> Send(SmsMessage smsMessage)
        {
            SmsConfig smsConfig= CachedConfigContext.Current.SmsConfig;
            // TemplateIndex must address an existing entry, otherwise this lookup throws.
            var smsConfigItem=smsConfig.SmsConfigItems[smsMessage.TemplateIndex];
            // One timestamp feeds both the signature and the authorization string, so both must
            // use this same value.
            string timestamp = GDateTime.GetDateTime("yyyyMMddHHmmss");
            string signature = MD5Encrypt(smsConfigItem.AccountSid + smsConfigItem.AuthToken + timestamp);
            // While _EBodyType is Json this suffix is empty.
            var bodyType = _EBodyType == EnumContentType.Xml ? ".xml" : "";
            
            var url = string.Format("https://{0}:{1}/{2}/Accounts/{3}/Messages/templateSMS{4}?sig={5}", smsConfigItem.ApiAddress, smsConfigItem.Port, smsConfigItem.Version,
                smsConfigItem.AccountSid, bodyType, signature);
            var sendParams = new
            {
                datas = new
                {
                    appId = smsConfigItem.AppId,
                    templateId = smsConfigItem.TemplateId,
                    to = smsMessage.Mobile,
                    datas = smsMessage.Params
                }
            };

            var body =JsonConvert.SerializeObject(sendParams);
            string authorization = string.Format("{0}:{1}", smsConfigItem.AccountSid, timestamp);
            var result = GWebRequest.Post(url, body, EnumContentType.Json,authorization);
            // The cast throws if the response is not a JSON object.
            JObject resultObject = (JObject)JsonConvert.DeserializeObject<dynamic>(result) ;

            // For {"resp":{"k":"000000"}}, First() gives property k, and its First() gives the
            // string value read as the status.
            var respFirst = resultObject["resp"].First();
            var statusCode = respFirst.First().Value<string>();
            
            // Only the exact status "000000" counts as success.
            if (statusCode.Equals("000000"))
            {
                return Tuple.Create( true,"发送成功");
            }
            else
            {
                // The raw response is logged only on failure.
                LogUtil.Error(result);
                return Tuple.Create(false,"发送失败");
            }

        }
        #endregion

        /// <summary>
        /// MD5
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private static string MD5Encrypt(string source)
        {
            MD5 md5 = MD5.Create();
            // Encoding.Default depends on the platform, so non-ASCII input may hash differently
            // between machines.
            byte[] bytes = md5.ComputeHash(Encoding.Default.GetBytes(source));
            StringBuilder target = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                // X2 writes two uppercase hex digits per byte, so the 16 MD5 bytes become 32
                // characters.
                target.Append(bytes[i].ToString("X2"));
            }

            return target.ToString();
        }
    }
}
