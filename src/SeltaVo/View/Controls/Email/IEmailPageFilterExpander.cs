/*
 * Exposes an Expander and an object-typed filter. LoadEvents and UnloadEvents form a pair that
 * callers should balance.
 */
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.Email;

public interface IEmailPageFilterExpander
{
    Expander GetEmailFilterExpander { get; }
    object GetEmailTemplateFilter { get; }

    void LoadEvents();
    void UnloadEvents();
    void Reset();
    bool IsFilterItemSelected { get; }
}
