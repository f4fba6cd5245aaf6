/*
 * Tests ShortMessage through IShortMessage for customers 1 and 2. It checks that text with spaces,
 * '+', '&' and '%' arrives unchanged, that an empty phone returns each gateway's own error
 * message, and that an unlisted GuoDu code maps to a generic failure.
 */
using Belnevan.CommonService;
using SmsGateway;
using Xunit;
using ZALDETOR.IService;
using ZALDETOR.ServiceImpl;

namespace SmsServices.Tests
{
    public class ShortMessageTests
    {
        private readonly IShortMessage shortMessage = new ShortMessage();

        public ShortMessageTests()
        {
            Stub.Start();
        }

        [Theory]
        [InlineData("1", "13900000001")]
        [InlineData("2", "13900000002")]
        public void VerifyCode_DeliversTextThroughTheCustomersGateway(string customerId, string phone)
        {
            // Characters that URL encoding changes are included, so a missing or doubled encoding
            // step shows up as altered text.
            string text = "您好 1+1=2 & 100%";

            Assert.True(shortMessage.VerifyCode2(phone, text, customerId));

            Assert.Equal(new[] { new Delivery(phone, text) }, Stub.ReceivedBy(phone));
        }

        [Theory]
        [InlineData("1", "手机号码为空")]
        [InlineData("2", "09(手机号码为空)")]
        public void VerifyCode_EmptyPhoneFailsWithTheGatewaysReason(string customerId, string errMsg)
        {
            DE_OperationResult result = shortMessage.VerifyCode("", "text", customerId);

            Assert.False(result.IsSuccess);
            Assert.Equal(errMsg, result.ErrMsg);
        }

        [Fact]
        public void GuoDuResponse_UnlistedCodeIsUnknownErrorAndFailure()
        {
            Assert.Equal("未知错误，请联系接口管理员", SMSGuoDuResponseEntity.GetMsgByCode("12"));
            Assert.False(SMSGuoDuResponseEntity.GetsSendResponseFlag("12"));
        }
    }
}
