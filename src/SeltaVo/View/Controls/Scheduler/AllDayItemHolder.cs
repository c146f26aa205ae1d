/*
 * Pairs one all-day button with its grid row, starting column and column span, so layout code can
 * place it.
 */
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.Scheduler
{
    public class AllDayItemHolder
    {
        public int IndexColumn { get; set; }
        public int IndexRow { get; set; }
        public int SpanColumn { get; set; }
        public Button Item { get; set; }

        public Button GetItem()
        {
            return Item;
        }
    }
}
