/*
 * Holds the binding path names for a button's display text and command, with an optional command
 * parameter set after construction.
 */
using System;

namespace SeltaVo.Utils
{
    public class ButtonInfo
    {
        public string DisplayTextBindingPath { get; set; }
        public string CommandBindingPath { get; set; }
        public Object CommandParameter { get; set; }
        public ButtonInfo(string displayTextBindingPath, string commandBindingPath )
        {
            this.DisplayTextBindingPath = displayTextBindingPath;
            this.CommandBindingPath = commandBindingPath;
        }

    }
}
