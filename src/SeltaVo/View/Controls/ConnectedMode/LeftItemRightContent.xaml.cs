/*
 * Exposes a ListView and two settable Action<object, string> delegates, one per side.
 * AddRemoveSelectedItem takes a toAdd flag to choose between adding and removing, and
 * IsSelectedItem queries that selection.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Resources;

namespace SeltaVo.View.Controls.ConnectedMode;

public interface ILeftAndRightContentAttributes
{
    ListView ListViewCtrl { get; }
    Action<object, string> RightHandSideAttributes { get; set; }
    Action<object, string> LeftHandSideAttributes { get; set; }
    bool IsSelectedItem(object item);
    void AddRemoveSelectedItem(object item, bool toAdd);
}
