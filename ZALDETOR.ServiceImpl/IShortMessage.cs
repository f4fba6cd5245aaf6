using Belnevan.CommonService;

namespace ZALDETOR.IService
{
    /// <summary>
    /// 短信服务接口
    /// </summary>
    public interface IShortMessage
    {
        /// <summary>
        /// 发送短信，返回是否成功
        /// </summary>
        bool VerifyCode2(string phone, string smstext, string customerId);

        /// <summary>
        /// 发送短信
        /// </summary>
        DE_OperationResult VerifyCode(string phone, string smstext, string customerId);
    }
}
