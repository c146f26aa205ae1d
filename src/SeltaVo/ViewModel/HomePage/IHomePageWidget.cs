using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Service;

namespace SeltaVo.ViewModel.HomePage
{
    /// <summary>
    /// A home page widget (a section control): the home page lists widgets by Identifier, shows
    /// TileUI in the tile grid and SectionUI when the section is opened.
    /// </summary>
    public interface IHomePageWidget
    {
        /// <summary>The key the home page files the widget under (its class name).</summary>
        string Identifier { get; }

        /// <summary>The view model that holds the widget's data.</summary>
        IHomePageVM RelatedVM { get; }

        UserControl TileUI { get; }

        UserControl SectionUI { get; }

        /// <summary>The bottom app bar the host gives the opened section.</summary>
        AppBar SectionBottomAppBar { get; set; }

        /// <summary>Adds what the widget needs to come back to itself to the navigation.</summary>
        void AddNavigationParameter(INavigationService service);
    }

    /// <summary>
    /// A widget that other widgets can notify (for example the sync status after an alert changes).
    /// </summary>
    public interface IHomePageWidgetWithNotification : IHomePageWidget
    {
        /// <summary>Hands the widget every widget that supports notification, itself included.</summary>
        void WidgetsWithNotification(List<IHomePageWidgetWithNotification> allWidgetsThatSupportNotification);

        /// <summary>Called by the widget named by callerIdentifier when its data changed.</summary>
        void BeingNotifiedAction(String callerIdentifier, Object param1, Object param2);
    }

    /// <summary>
    /// The view model of a home page widget.
    /// </summary>
    public interface IHomePageVM
    {
        IHomePageWidget HomePageWidget { get; set; }

        /// <summary>The share of the home page width that the section takes.</summary>
        double SectionWidth { get; }

        /// <summary>Whether the widget has data to show; widgets without data are hidden.</summary>
        bool IsAnyData { get; }

        /// <summary>The page name to go back to from the section.</summary>
        string BackName { get; }

        /// <summary>The section's title.</summary>
        string LabelTitle { get; }
    }
}
