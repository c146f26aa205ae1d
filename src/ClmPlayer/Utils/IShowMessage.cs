/*
 * Shows an OK message in a XAML root; title defaults to null.
 */
using Microsoft.UI.Xaml;

namespace ClmPlayer.Utils;
public interface IShowMessage
{
    void ShowOKMessage(string msg, XamlRoot sender, string title = null);
}
