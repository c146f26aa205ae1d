/*
 * Standard is 0 and the default value; None is last at 4.
 */
using SeltaVo.Sync;
using SeltaVo.Utils;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.SunriseHorizontalbar

    {
    public enum SunriseHorizontalbarType
    {
        Standard,
        Medical,
        Filter,
        Label,
        None
    }
}
