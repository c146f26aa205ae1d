/*
 * Code-behind for a user control whose constructor only builds its XAML-defined visual tree; the
 * class adds no members of its own.
 */
using Tortenex.CrmDesktop.Common.Models.Visuals;
using Tortenex.CrmDesktop.Services.Interfaces;

using SeltaVo.ViewModel.DocumentedInterest;

using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;

namespace SeltaVo.View.Controls.DocumentedInterest;

public sealed partial class DIInterestCategoryButton : UserControl
{
    public DIInterestCategoryButton()
    {
        InitializeComponent();
    }
}
