/*
 * The resolve action has a void Resolve call, and its IsValid and Wording properties are
 * read-only.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace SeltaVo.View.Controls.Email;

public interface IEmaiPageAlertResolveAction
{
    void Resolve();
    bool IsValid { get; }
    string Wording { get; }
}
