/*
 * xUnit tests of SendMobileMsg and CheckCodeUtil against the in-process gateway. BaiSonCode must
 * deliver a default text carrying the code it stores, reuse that code on a second send, and report
 * the gateway's error message or an HTTP failure. CheckCodeUtil must expire codes, ignore key case
 * and remove a code only once. Each test uses its own phone number because the gateway's received
 * list is shared by all tests.
 */
using System.Linq;
using Belnevan.CommonService;
using SendMobileMessage;
using Xunit;

namespace SmsServices.Tests
{
    public class SendMobileMsgTests
    {
        private const string Url = "http://localhost:18081/sms/productSendAction.action?";

        public SendMobileMsgTests()
        {
            Stub.Start();
        }

        [Fact]
        public void BaiSonCode_DeliversDefaultTextWithTheCodeItKeeps_AndResendsItWithinTheWindow()
        {
            string phone = "13900000011";
            string key = CheckCodeUtil.GenKey("1", phone);

            // A blank text and then a null text both lead to the default message; the code read
            // between the two sends must appear in both deliveries.
            Assert.True(SendMobileMsg.BaiSonCode("1", phone, " ", "1", Url, "demo-app-key", "demo-app-secret", 1001).IsSuccess);
            string code = CheckCodeUtil.Query(key);
            Assert.True(SendMobileMsg.BaiSonCode("1", phone, null, "1", Url, "demo-app-key", "demo-app-secret", 1001).IsSuccess);

            Assert.Equal(new[] { "您好：您的验证码是：" + code, "您好：您的验证码是：" + code }, Stub.ReceivedBy(phone).Select(delivery => delivery.Text));
        }

        [Fact]
        public void BaiSonCode_WrongSecretFailsWithTheGatewaysMsg()
        {
            DE_OperationResult result = SendMobileMsg.BaiSonCode("1", "13900000012", "", "1", Url, "demo-app-key", "wrong", 1001);

            Assert.False(result.IsSuccess);
            Assert.Equal("签名错误", result.ErrMsg);
        }

        [Fact]
        public void BaiSonCode_UnreachableGatewayReturnsHttpFailureAndKeepsNoCode()
        {
            string phone = "13900000013";

            // Normally nothing listens on loopback port 1, so the connection fails before any
            // gateway answers and no code may be stored.
            DE_OperationResult result = SendMobileMsg.BaiSonCode("1", phone, "", "1", "http://127.0.0.1:1/?", "demo-app-key", "demo-app-secret", 1001);

            Assert.False(result.IsSuccess);
            Assert.NotEmpty(result.ErrMsg);
            Assert.Equal("", CheckCodeUtil.Query(CheckCodeUtil.GenKey("1", phone)));
        }

        [Fact]
        public void CheckCodeUtil_ExpiredCodeReadsEmptyAndIsDropped()
        {
            string key = CheckCodeUtil.GenKey("1", "13900000014");
            // With a last argument of 0, the test expects the code to read as already expired.
            CheckCodeUtil.AddOrUpdate(key, "13900000014", "12345", 0);

            Assert.Equal("", CheckCodeUtil.Query(key));
            Assert.False(CheckCodeUtil.TryRemove(key));
        }

        [Fact]
        public void CheckCodeUtil_KeyIgnoresCaseAndTryRemoveConsumesTheCode()
        {
            CheckCodeUtil.AddOrUpdate("abc@tn@0", "abc", "54321");

            Assert.Equal("54321", CheckCodeUtil.Query("ABC@TN@0"));
            Assert.True(CheckCodeUtil.TryRemove("Abc@Tn@0"));
            Assert.Equal("", CheckCodeUtil.Query("abc@tn@0"));
        }

        [Fact]
        public void GenCheckNumber_GivesThatManyDigits()
        {
            Assert.Matches("^[0-9]{8}$", SendMobileMsg.GenCheckNumber(8));
        }
    }
}
