using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.ViewModel;

namespace SeltaVo.Navigation;

/// <summary>
/// Defines a collection of properties and methods needed to provide the Bottom Navigation Bar with consistent data and support.
/// </summary>
public interface IBottomAppBarNavSupport
{
    /// <summary>
    /// Wire up the default menus
    /// </summary>
    void Init();

    /// <summary>
    ///  The Items collection contains every possible tab option for a user
    ///  This collection exists independently of changes made to OrderedItems
    /// </summary>
    List<VmTortenexSunriseBottomBarItem> AllItems { get; set; }

    /// <summary>
    /// The OrderedItems collection is a transient collection which is used to
    /// hold the actual items for the view
    /// </summary>
    List<VmTortenexSunriseBottomBarItem> BottomNavItems { get; set; }

    /// <summary>
    /// Specifies the configuration of the Media tab
    /// </summary>
    (bool Visible, VmTortenexSunriseBottomBarItem TabContent) MediaTabConfiguration { get; }

    /// <summary>
    /// Reinitializes the menu
    /// </summary>
    Task RefreshTabsAsync();

    /// <summary>
    /// Finds the item that is currently selected and sets it, removing the current selection (if necessary)
    /// </summary>
    /// <param name="selectedItem"></param>
    void UpdateSelectedItem(VmTortenexSunriseBottomBarItem selectedItem);

    /// <summary>
    /// Finds the item for the type of page being passed in and sets it as the selected page.
    /// </summary>
    /// <param name="type"></param>
    void UpdateSelectedItem(Type type);

    /// <summary>
    /// Handles navigating the user to the target page for the given BottomNavigationBarItem
    /// </summary>
    /// <param name="item"></param>
    void GoToPage(VmTortenexSunriseBottomBarItem item);
}
