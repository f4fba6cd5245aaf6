/*
 * Sends the given text to the given phone once along each path: ShortMessage for customers 1 and
 * 2, BaiSonCode with customer 1's DX parameters, and SmsSend with template 0. It prints each
 * outcome.
 */
using System;
using System.Net;
using System.Net.Security;
using Belnevan.CommonService;
using Bralalia.SMS;
using SendMobileMessage;
using ZALDETOR.Core;
using ZALDETOR.IService;
using ZALDETOR.ServiceImpl;

// 用法: dotnet run --project example -- <手机号> <短信文本>，先启动 stubs/SmsGateway
string phone = args[0];
string text = args[1];

IShortMessage shortMessage = new ShortMessage();
foreach (string customerId in new[] { "1", "2" })
{
    Print("ShortMessage 商户" + customerId, shortMessage.VerifyCode(phone, text, customerId));
}

string tnId = "1";
// The fourth gateway parameter is parsed as an integer; it becomes 0 when the parameter is missing
// or not numeric.
DE_OperationResult codeResult = SendMobileMsg.BaiSonCode(tnId, phone, "", "1",
    SysParamUtil.GetSysParmString("DX0001", "1", ""), SysParamUtil.GetSysParmString("DX0002", "1", ""),
    SysParamUtil.GetSysParmString("DX0003", "1", ""), SysParamUtil.GetSysParmString("DX0004", "1", "").ConvertInt32(0));
Print("BaiSonCode", codeResult);
// GenKey(tnId, phone) gives the key BaiSonCode stores its code under, so this prints the code just
// sent, or an empty string if none is held.
Console.WriteLine("CheckCodeUtil 中的验证码: " + CheckCodeUtil.Query(CheckCodeUtil.GenKey(tnId, phone)));

// 替身的 HTTPS 证书是自签名的：只对本机地址放行
ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
    errors == SslPolicyErrors.None || (sender is HttpWebRequest request && request.RequestUri.IsLoopback);
Console.WriteLine("SmsSend: " + new SmsSend().Send(new SmsMessage { Mobile = phone, Params = text, TemplateIndex = 0 }));

// Prints only the flag and both messages; Ex1 is left out.
static void Print(string name, DE_OperationResult result)
{
    Console.WriteLine("{0}: IsSuccess={1}, SuccessMsg={2}, ErrMsg={3}", name, result.IsSuccess, result.SuccessMsg, result.ErrMsg);
}
