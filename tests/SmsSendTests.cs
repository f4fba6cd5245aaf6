/*
 * Tests that SmsSend delivers the mobile, parameters and template id and reports (true, "发送成功"),
 * and that an empty mobile gives (false, "发送失败").
 */
using System;
using System.Net;
using System.Net.Security;
using Bralalia.SMS;
using SmsGateway;
using Xunit;

namespace SmsServices.Tests
{
    public class SmsSendTests
    {
        private readonly ISmsSend smsSend = new SmsSend();

        public SmsSendTests()
        {
            Stub.Start();
            // The callback is process-wide, so it stays set for every later HttpWebRequest in the
            // test run.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                errors == SslPolicyErrors.None || (sender is HttpWebRequest request && request.RequestUri.IsLoopback);
        }

        [Fact]
        public void Send_DeliversMobileTemplateAndParams()
        {
            var result = smsSend.Send(new SmsMessage { Mobile = "13900000021", Params = "验证码,1234", TemplateIndex = 1 });

            Assert.Equal(Tuple.Create(true, "发送成功"), result);
            // TemplateIndex 1 is expected to select template id 1002 from the configuration.
            Assert.Equal(new[] { new Delivery("13900000021", "验证码,1234", "1002") }, Stub.ReceivedBy("13900000021"));
        }

        [Fact]
        public void Send_EmptyMobileFails()
        {
            Assert.Equal(Tuple.Create(false, "发送失败"), smsSend.Send(new SmsMessage { Mobile = "", Params = "x" }));
        }
    }
}
