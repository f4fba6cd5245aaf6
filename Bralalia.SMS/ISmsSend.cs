/*
 * Contract for sending one SMS and returning a success flag with text.
 */
using System;

namespace Bralalia.SMS
{
    public interface ISmsSend
    {
        Tuple<bool,string> Send(SmsMessage smsMessage);
    }
}
