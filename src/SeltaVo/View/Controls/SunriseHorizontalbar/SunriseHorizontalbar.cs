using System;
using System.Timers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.SunriseHorizontalbar
{
    /// <summary>
    /// SunriseHorizontalbar
    /// </summary>
    [TemplatePart(Name = PART_GRID, Type = typeof(Grid))]
    [TemplatePart(Name = PART_SCROLLVIEWER, Type = typeof(ScrollViewer))]
    [TemplatePart(Name = PART_ITEMSCONTROL, Type = typeof(ItemsControl))]
    [TemplatePart(Name = PART_BTN_LEFT, Type = typeof(Button))]
    [TemplatePart(Name = PART_BTN_RIGHT, Type = typeof(Button))]
    public partial class SunriseHorizontalbar : Control
    {
    }
}
