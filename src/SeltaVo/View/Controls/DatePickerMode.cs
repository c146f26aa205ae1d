/*
 * Date is 0, so default(DatePickerMode) is Date.
 */
using SeltaVo.Resources;
using SeltaVo.Utils;


namespace SeltaVo.View.Controls
{
    public enum DatePickerMode
    {
        Date,
        Month,
        Year
    }
}
