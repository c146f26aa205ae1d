/*
 * Maps a DialogSize value to a dialog width and height through two independent lookups, using 400
 * by 230 for any value not listed.
 */
using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.Views.Utils
{
    public class DialogSizeCalculator
    {
        private const double DefaultWidth = 400;
        private const double DefaultHeight = 230;

        public global::Windows.Foundation.Size GetSize(DialogSize dialogSize)
        {
            // Width follows the wide part of the size and height the tall part. For example,
            // LargeMedium gives 450 by 260, while TallLarge matches no width case and gives 400 by
            // 300.
            double width = dialogSize switch
            {
                DialogSize.Small => 320,
                DialogSize.WideMedium or DialogSize.LargeMedium => 450,
                DialogSize.WideLarge or DialogSize.LargeLarge => 500,
                _ => DefaultWidth
            };

            double height = dialogSize switch
            {
                DialogSize.Small => 190,
                DialogSize.TallMedium or DialogSize.LargeMedium => 260,
                DialogSize.TallLarge or DialogSize.LargeLarge => 300,
                _ => DefaultHeight
            };

            return new global::Windows.Foundation.Size(width, height);
        }
    }
}
