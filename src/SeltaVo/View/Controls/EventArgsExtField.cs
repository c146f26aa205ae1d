/*
 * Event payload carrying the ExtField that raised the event; may be left null.
 */
namespace SeltaVo.View.Controls
{
    public class EventArgsExtField
    {
        public ExtField SourceExtField { get; set; }
        public EventArgsExtField() { }
        public EventArgsExtField(ExtField extField)
        {
            SourceExtField = extField;
        }
    }
}
