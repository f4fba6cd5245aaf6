/*
 * Sends a text message through one of two gateways chosen per customer by system parameters, and
 * reports the outcome as a DE_OperationResult. VerifyCode reads DXCustomer and dispatches to
 * PritaLiaCode or GuoDuCode. Each of these fills a request entity, appends its query string to the
 * configured URL and issues an HTTP GET. Each one then logs the call and turns the gateway's reply
 * into success or failure. The reply is JSON for the default gateway and a comma-separated status
 * code for the other. When the HTTP call itself fails, the HttpUtil result is returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZALDETOR.Core;
using ZALDETOR.IService;
using Belnevan.CommonService;
using System.Security.Cryptography;
namespace ZALDETOR.ServiceImpl
{
    /// <summary>
    /// 短信服务
    /// </summary>
    public class ShortMessage : IShortMessage
    {
        public ShortMessage()
        {
            // Registers code-page encodings so that Encoding.GetEncoding("GBK") in GuoDuCode can
            // resolve on .NET Core.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
        /// <summary>
        /// 发送短信，返回是否成功
        /// </summary>
        /// <param name="phone"></param>
        /// <param name="smstext"></param>
        /// <returns></returns>
        public bool VerifyCode2(string phone, string smstext, string customerId)
        {
            // Keeps only the flag, discarding any message text from the result.
            return VerifyCode(phone, smstext, customerId).IsSuccess;
        }
        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="phone">电话号</param>
        /// <param name="smstext">短信文本</param>
        /// <returns></returns>
        public DE_OperationResult VerifyCode(string phone, string smstext, string customerId)
        {
            // Per-customer switch, defaulting to "1"; "1" and "2" select a gateway.
            string dxCustomer = SysParamUtil.GetSysParmString("DXCustomer", customerId, "1");

            if (dxCustomer == "1")
            {
                return PritaLiaCode(phone, smstext, customerId);
            }
            else if (dxCustomer == "2")
            {
                return GuoDuCode(phone, smstext, customerId);
            }

            // Any other value, for example "3" or "", falls back to the default gateway.
            return PritaLiaCode(phone, smstext, customerId);
        }

        /// <summary>
        /// 过度短信接口
        /// </summary>
        /// <param name="phone"></param>
        /// <param name="smstext"></param>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public DE_OperationResult GuoDuCode(string phone, string smstext, string customerId)
        {
            // The same keys DX0001 to DX0003 hold the URL, operator ID and password here, but the
            // URL, app key and secret in PritaLiaCode, so their meaning depends on DXCustomer.
            string smsURL = SysParamUtil.GetSysParmString("DX0001", customerId, "");
            string operid = SysParamUtil.GetSysParmString("DX0002", customerId, "");
            string operpass = SysParamUtil.GetSysParmString("DX0003", customerId, "");

            SMSGuoDuEntity smsEntity = new SMSGuoDuEntity();
            smsEntity.OperID = operid;
            smsEntity.OperPass = operpass;
            smsEntity.SendTime = "";
            smsEntity.ValidTime = "";
            // SendTime and ValidTime are sent empty and AppendID is fixed at "006".
            smsEntity.AppendID = "006";
            smsEntity.DesMobile = phone;
            //1、先转码
            string BstrMessage = System.Web.HttpUtility.UrlEncode(smstext, System.Text.Encoding.GetEncoding("GBK"));
            //2、再编码
            smsEntity.Content = System.Web.HttpUtility.UrlEncode(BstrMessage, System.Text.Encoding.GetEncoding("GBK"));

            // Appends "?" only when the URL has none; a URL that already contains "?" must end in
            // "?" or "&" for the query to join correctly.
            if (smsURL.IndexOf("?") < 0)
            {
                smsURL += "?";
            }
            string smsApiUrl = string.Format("{0}{1}", smsURL, smsEntity.ToRequestString());

            // Only the base URL is logged, so the query carrying OperPass is kept out of the log.
            LogHelper.RunLogger($"M6短信发送({phone}):{smsURL}");
            DE_OperationResult apiResult = HttpUtil.Get(smsApiUrl);
            // The status code is the first comma-separated field of the reply, for example "03"
            // from "03,...".
            LogHelper.RunLogger($"M6短信发送结果({phone}):{apiResult.SuccessMsg}({SMSGuoDuResponseEntity.GetMsgByCode(apiResult.SuccessMsg.Split(',')[0])})");

            if (apiResult.IsSuccess)
            {
                DE_OperationResult result = new DE_OperationResult();
                result.IsSuccess = false;
                result.SuccessMsg = string.Empty;
                result.ErrMsg = string.Empty;

                // Only codes "00", "01" and "03" count as sent; the raw reply plus its description
                // goes into ErrMsg or SuccessMsg accordingly.
                bool isSend = SMSGuoDuResponseEntity.GetsSendResponseFlag(apiResult.SuccessMsg.Split(',')[0]);
                result.IsSuccess = isSend;
                if (!isSend)
                {
                    result.ErrMsg = apiResult.SuccessMsg + "(" + SMSGuoDuResponseEntity.GetMsgByCode(apiResult.SuccessMsg.Split(',')[0]) + ")";
                }
                else
                {
                    result.SuccessMsg = apiResult.SuccessMsg + "(" + SMSGuoDuResponseEntity.GetMsgByCode(apiResult.SuccessMsg.Split(',')[0]) + ")";
                }

                return result;
            }

            return apiResult;


        }


        /// <summary>
        /// 默认短信接口
        /// </summary>
        /// <param name="phone"></param>
        /// <param name="smstext"></param>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public DE_OperationResult PritaLiaCode(string phone, string smstext, string customerId)
        {
            // Each setting falls back to its built-in default when the customer has none.
            string smsURL = SysParamUtil.GetSysParmString("DX0001", customerId, "http://smsapi.sqzw.com:8080/sms/productSendAction.action?");
            string app_key = SysParamUtil.GetSysParmString("DX0002", customerId, "YOUR_APP_KEY");
            string app_secret = SysParamUtil.GetSysParmString("DX0003", customerId, "YOUR_APP_SECRET");
            long sub_accountid = SysParamUtil.GetSysParmString("DX0004", customerId, "YOUR_SUB_ACCOUNT_ID").ConvertInt32(0);

            SMSEntity smsEntity = new SMSEntity();
            smsEntity.app_key = app_key;
            smsEntity.app_secret = app_secret;
            smsEntity.sms_sub_account_id = sub_accountid;
            smsEntity.sms_phone = phone;
            smsEntity.sms_text = smstext;
            // The message is URL-encoded and then Base64-encoded from its UTF-8 bytes, while the
            // plain text stays in sms_text because the signature is computed over it.
            string urlencodesmstext = EncodingHelper.UrlEncode(smstext);
            smsEntity.sms_encrytext = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(urlencodesmstext));

            // Unlike GuoDuCode, no "?" is added, so the configured URL must already end with one.
            string smsApiUrl = string.Format("{0}{1}", smsURL, smsEntity.ToRequestString());

            // The full request URL is logged, including app_key and app_sign but not app_secret,
            // which never enters the query.
            LogHelper.RunLogger($"M6短信发送({phone}):{smsApiUrl}");
            DE_OperationResult apiResult = HttpUtil.Get(smsApiUrl);
            LogHelper.RunLogger($"M6短信发送结果({phone}):{(apiResult.IsSuccess ? "成功" : "失败")},ErrMsg={apiResult.ErrMsg},Ex1={apiResult.Ex1},SuccessMsg={apiResult.SuccessMsg}");

            if (apiResult.IsSuccess)
            {
                DE_OperationResult result = new DE_OperationResult();
                result.IsSuccess = false;
                result.SuccessMsg = string.Empty;
                result.ErrMsg = string.Empty;

                // If parsing yields null, the result keeps IsSuccess false with an empty ErrMsg.
                SMSResponseEntity smsResponse = JsonParser.FromJson<SMSResponseEntity>(apiResult.SuccessMsg);
                if (null != smsResponse)
                {
                    // Any value but "false" counts as sent, for example "true" or "1"; SuccessMsg
                    // stays empty on success.
                    result.IsSuccess = (smsResponse.success.Trim().ToLower() != "false");
                    if (!result.IsSuccess)
                    {
                        result.ErrMsg = smsResponse.msg;
                    }
                }

                return result;
            }

            return apiResult;
        }
    }

    /// <summary>
    /// 发送短信实体
    /// </summary>
    public class SMSGuoDuEntity
    {
        public string OperID = string.Empty;

        public string OperPass = string.Empty;

        public string SendTime = string.Empty;

        public string ValidTime = string.Empty;

        public string AppendID = string.Empty;

        public string DesMobile = string.Empty;

        public string Content = string.Empty;

        public override string ToString()
        {
            return ToRequestString();
        }

        /// <summary>
        /// Values are joined as given without encoding, so only Content, which the caller
        /// pre-encodes, is escaped, for example "OperID=a&amp;OperPass=b&amp;SendTime=&amp;...".
        /// </summary>
        public string ToRequestString()
        {
            //1.将请求参数以及参数值组织成字典
            Dictionary<string, object> paramDict = new Dictionary<string, object>();
            paramDict.Add("OperID", OperID);
            paramDict.Add("OperPass", OperPass);
            paramDict.Add("SendTime", SendTime);
            paramDict.Add("ValidTime", ValidTime);
            paramDict.Add("AppendID", AppendID);
            paramDict.Add("DesMobile", DesMobile);
            paramDict.Add("Content", Content);

            //2.转换为字符串
            StringBuilder strBuilder = new StringBuilder();
            foreach (var obj in paramDict)
            {
                strBuilder.Append(string.Format("{0}={1}&", obj.Key, obj.Value.ToString()));
            }

            return strBuilder.ToString().Trim('&');
        }
    }

    /// <summary>
    /// 过度响应消息
    /// </summary>
    public class SMSGuoDuResponseEntity
    {
        /// <summary>
        /// The table is rebuilt on each call; codes outside it, including an empty string, return
        /// the generic unknown-error message.
        /// </summary>
        public static string GetMsgByCode(string code)
        {
            Dictionary<string, string> codeDict = new Dictionary<string, string>();
            codeDict.Add("00", "批量短信提交成功");
            codeDict.Add("01", "个性化短信提交成功");
            codeDict.Add("02", "IP验证失败");
            codeDict.Add("03", "单条短信提交成功");
            codeDict.Add("04", "用户名错误");
            codeDict.Add("05", "密码错误");
            codeDict.Add("06", "参数有误");
            codeDict.Add("07", "SendTime格式错误");
            codeDict.Add("08", "短信内容为空");
            codeDict.Add("09", "手机号码为空");
            codeDict.Add("10", "AppendID格式错误");
            codeDict.Add("11", "账户余额不足");
            codeDict.Add("-1", "提交异常");

            string msg = string.Empty;
            if (codeDict.TryGetValue(code, out msg))
            {
                return msg;
            }

            return "未知错误，请联系接口管理员";
        }

        /// <summary>
        /// Only these three submission codes mean success; every other code, including "-1", is
        /// treated as a failure.
        /// </summary>
        public static bool GetsSendResponseFlag(string code)
        {
            switch (code)
            {
                case "00":
                case "01":
                case "03":
                    return true;
            }

            return false;
        }
    }
}
