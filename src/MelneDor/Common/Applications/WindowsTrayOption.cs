/*
 * Holds an immutable option: an integer index plus an optional label and ICommand, both of which
 * stay null when the constructor omits them.
 */
using System.Windows.Input;

namespace MelneDor.Common.Applications
{
    public class WindowsTrayOption
    {
        public int Index { get; }
        public string Label { get; }
        
        public ICommand Command { get; }

        public WindowsTrayOption(int index, string label = null, ICommand command = null)
        {
            this.Index = index;
            this.Label = label;
            this.Command = command;
        }
    }
}
