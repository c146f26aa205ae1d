/*
 * Carries settings for a number or quantity entry control, such as keypad type, digit limits,
 * scale and box/case labels. The properties are plain auto-properties that raise no change
 * notifications, so values set after binding are not pushed to the view. Only the Done text is
 * computed, from the message catalog.
 */
using static SeltaVo.View.Controls.ExtCtrNumber;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel
{
    public class VMGeneralQuantityControl : TortenexObservableObject
    {
        public ExtCtrNumberType KeypadType { get; set; }        
        public bool AllowNegativeNumber { get; set; }        
        public string LabelBox { get; set; }        
        public string LabelCase { get; set; }        
        public decimal? ValueNumber { get; set; }        
        public string LabelCaseSecondary { get; set; }      
        public int ValueBoxPerCase { get; set; }        
        public int MaxDigits { get; set; }        
        public int Scale { get; set; }        
        public string LabelTitle { get; set; }        
        public string CaseCalculatorText { get; set; }
        public bool RespectScaleWhenInput { get; set; }        
        
        public string DoneButtonText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_COMMON_DONE, MessageCatalogConstants.MSG_CAT_COMMON, "Done");
            }
        }

        /// <summary>
        /// Always false; it has no setter.
        /// </summary>
        public bool ShowValueBoxZeroWhenDisabled => false;
    }
}
