/*
 * A single bool check per item, which takes the item as object, so implementations must cast it.
 */
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.ConnectedMode;

public interface ICanItemOptionalSelection
{
    bool CanItemBeSelected(object item);
}
