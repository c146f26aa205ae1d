/*
 * Reads two boolean settings that enable samples on save and on sign-save, passing false as the
 * default for each.
 */
using System.Reactive.Linq;
using ReactiveUI;
using SeltaVo.Common;
using SeltaVo.ViewModel;

namespace SeltaVo.Settings
{
    internal class SettingUtils
    {
        public static bool EnableSamplesOnSave()
        {
            return TortenexSettings.GetBooleanWithDefault("enable_samples_on_save__v", false);
        }

        public static bool EnableSamplesOnSaveSign()
        {
            return TortenexSettings.GetBooleanWithDefault("enable_samples_on_sign_save__v", false);
        }
    }
}
