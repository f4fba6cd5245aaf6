/*
 * Sends a verification code by SMS through an HTTP GET and caches that code in CheckCodeUtil.
 * BaiSonCode reuses a still-valid code for the same phone and tnId on channel "0", or else
 * generates a new five-character one. It appends the code to the message text, builds the request
 * from SMSEntity and passes it to HttpUtil.Get. It then maps the JSON reply to a
 * DE_OperationResult. The code is cached for 60 seconds only when the HTTP call itself succeeds.
 */
using System.Security.Cryptography;
using System.Text;
using System;

using ZALDETOR.ServiceImpl;
using Belnevan.CommonService;
using Newtonsoft.Json;

namespace SendMobileMessage
{
    public class SendMobileMsg
    {
        public SendMobileMsg()
        {
        }


        /// <summary>
        ///  柏颂短信验证码发送接口
        /// </summary>
        /// <param name="tnId">运营商id</param>
        /// <param name="phone">手机号码</param> 
        /// <param name="smstext">短信文本 可不传为空</param>
        /// <param name="customerId">商户id</param>
        /// <param name="C_URL">接口地址</param>
        /// <param name="C_APPKEY">应用key</param>
        /// <param name="C_APPSECRET">应用密匙</param>
        /// <param name="C_SUBACCOUNTID">子账户号</param>
        /// <returns>发送结果</returns>
        public static DE_OperationResult BaiSonCode(string tnId, string phone, string smstext, string customerId, string C_URL, string C_APPKEY,
            string C_APPSECRET, long C_SUBACCOUNTID)
        {
            //验证码的key为 手机号码@运营商@渠道
            string key = CheckCodeUtil.GenKey(tnId, phone);
            //获得验证码
            var randomCode = CheckCodeUtil.Query(key);//尝试从缓存得到同样key的验证码
            // A resend within the code's lifetime sends the same code again.
            if (string.IsNullOrEmpty(randomCode))
            {
                randomCode = GenCheckNumber();
            }

            if (string.IsNullOrWhiteSpace(smstext))
            {
                smstext = "您好：您的验证码是：";
            }
            // The code goes at the end of the text: the default prompt followed by, say, "04217".
            smstext = string.Format("{0}{1}", smstext, randomCode);

            SMSEntity sms_entity = new SMSEntity();
            {
                sms_entity.app_key = C_APPKEY;
                sms_entity.app_secret = C_APPSECRET;
                sms_entity.sms_sub_account_id = C_SUBACCOUNTID;
                sms_entity.sms_phone = phone;
                sms_entity.sms_text = smstext;
                string urlencodesmstext = EncodingHelper.UrlEncode(smstext);
                // The text is URL-encoded first, and those UTF-8 bytes are then Base64-encoded.
                sms_entity.sms_encrytext = Convert.ToBase64String(Encoding.UTF8.GetBytes(urlencodesmstext));
            };
            string uri = string.Format("{0}{1}", C_URL, sms_entity.ToRequestString());
            DE_OperationResult result = HttpUtil.Get(uri);
            if (result.IsSuccess)
            {
                // The result starts as a failure with empty messages and stays that way if the
                // reply does not deserialize.
                var result2 = new DE_OperationResult();
                {
                    result2.IsSuccess = false;
                    result2.SuccessMsg = string.Empty;
                    result2.ErrMsg = string.Empty;
                };
                // The code is cached after this parse whatever the provider reports, so a reported
                // failure still stores the code.
                var smsResponse = FromJson<SMSResponseEntity>(result.SuccessMsg);
                if (smsResponse != null)
                {
                    // Only "false", ignoring case and surrounding whitespace, counts as failure;
                    // any other value counts as success.
                    result2.IsSuccess = smsResponse.success.Trim().ToLower() != "false";
                    if (!result2.IsSuccess)
                    {
                        result2.ErrMsg = smsResponse.msg;
                    }
                }
                //如果成功添加验证码
                CheckCodeUtil.AddOrUpdate(key, phone, randomCode);
                return result2;
            }
            // On HTTP failure the transport result is returned unchanged and nothing is cached.
            return result;
        }

        public static T FromJson<T>(string str)
        {
            return JsonConvert.DeserializeObject<T>(str);
        }

        /// <summary>
        /// Pattern holds digits followed by letters; GenCheckNumber picks only from its first ten
        /// entries.
        /// </summary>
        private static char[] Pattern = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z' };
        /// <summary>
        /// 生成每随机码
        /// </summary>
        /// <param name="length">长度</param>
        /// <returns>验证码</returns>
        public static string GenCheckNumber(int length = 5)
        {
            StringBuilder sb = new StringBuilder(length);

            //生成指定位数的数字字符串
            using (var ran = new RNGCryptoServiceProvider())
            {
                byte[] buffer = new byte[4];
                // The loop runs length times; counting down has no effect on the output.
                for (int i = length - 1; i >= 0; i--)
                {
                    ran.GetBytes(buffer);
                    // The unsigned value modulo 10 gives an index from 0 to 9, so every character
                    // is a digit: 1234567 % 10 = 7 selects '7'.
                    int k = (int)(BitConverter.ToUInt32(buffer, 0) % 10);
                    sb.Append(Pattern[k]);
                }
            }

            //返回字符串
            return sb.ToString();
        }
    }
}
