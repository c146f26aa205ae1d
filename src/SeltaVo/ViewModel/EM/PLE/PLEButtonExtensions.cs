/*
 * Maps each PLEButton to its lowercase name string, and throws ArgumentOutOfRangeException for any
 * value outside the two defined members.
 */
using System;

namespace SeltaVo.ViewModel.EM.PLE
{
    public static class PLEButtonExtensions
    {
        public static string Name(this PLEButton button)
        {
            return button switch
            {
                PLEButton.Edit => "edit",
                PLEButton.Delete => "delete",
                _ => throw new ArgumentOutOfRangeException(nameof(button), button, null)
            };
        }
    }
}
