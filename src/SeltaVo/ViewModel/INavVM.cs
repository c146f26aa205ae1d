using System;
using Microsoft.UI.Xaml.Media.Imaging;
using Tortenex.CrmDesktop.ValroNor;

namespace SeltaVo.ViewModel;

/// <summary>
/// Navigation Tab ( and ? soon the menu, maybe other control too )
/// </summary>
public interface INavVM
{
    /// <summary>
    /// Identifies which navigation tab this item stands for.
    /// </summary>
    NavigationTab PageType { get; }
    
    string Title { get; }
    
    string ToolTip { get; set; }
    
    bool IsVisible { get; set; }
    
    bool IsInteractable { get; set; }
    
    bool IsEnabled { get; set; }
    
    bool ShowInfoBadge { get; set; }

    /// <summary>
    /// Bound input based on the INavVM
    /// </summary>
    object InfoBadgeValue { get; set; }
    
    /// <summary>
    /// Used to identify Bitmap images ( versus a symbol )
    /// </summary>
    bool IsBitmapIcon { get; }
    
    /// <summary>
    /// Single icon image generation
    /// </summary>
    SvgImageSource SvgImage { get; }
    
    /// <summary>
    /// Bitmap Uri
    /// </summary>
    Uri BitmapUri { get; }
}
