/*
 * Code-behind for a text entry control. The constructor reads the field definition through
 * ExtField and sets up the TextBox from it: an email or URL flag picks a matching input scope, and
 * a positive MaxLength caps input and shows the counter. The Enter button commits the text.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Input;

namespace SeltaVo.View.Controls
{
    public sealed partial class ExtCtrText : UserControl
    {
        public ExtField ProxyExtField { get; set; }

        public ExtCtrText()
        {
            this.InitializeComponent();
        }

        public ExtCtrText(ExtField extControl)
        {
            ProxyExtField = extControl;
            InitializeComponent();

            // This chain of references must be non-null, so this constructor needs a fully built
            // ExtField.
            Field fieldDefField = ProxyExtField.ProxyTortenexPageField.VMField.DescribeControl.DefnField;
            InputScope scope = new InputScope();

            // IsEmail is tested first, so a field flagged as both email and URL gets the email
            // scope, and a field with neither flag keeps the default.
            if (fieldDefField.IsEmail)
            {
                scope.Names.Add(new InputScopeName { NameValue = InputScopeNameValue.EmailNameOrAddress });
                TextEntryArea.InputScope = scope;
            }
            else if (fieldDefField.IsUrl)
            {
                scope.Names.Add(new InputScopeName { NameValue = InputScopeNameValue.Url });
                TextEntryArea.InputScope = scope;
            }

            // A MaxLength of zero or less leaves the box unlimited and hides the counter.
            if (fieldDefField.MaxLength > 0)
            {
                TextEntryArea.MaxLength = fieldDefField.MaxLength;
                TextEntryArea.IsCounterEnabled = true;
            }

            TextEntryArea.Text = ProxyExtField.Text;
        }

        private void Button_Enter_Click(object sender, RoutedEventArgs e)
        {
            // Text is committed only on this click, not as each key is typed.
            ProxyExtField.SetValue(TextEntryArea.Text, true, true, true);
        }
    }
}
