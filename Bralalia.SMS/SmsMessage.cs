/*
 * Carries the recipient mobile, template parameters and the index of a configured template.
 */
namespace Bralalia.SMS
{
    public class SmsMessage
    {
        public string Mobile { get; set; }
        public string Params { get; set; }
        public int TemplateIndex { get; set; }
    }
}
