using SeltaVo.Metadata;
using SeltaVo.Settings;
using System;
using System.Collections.Generic;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI;
using Windows.UI.ViewManagement;

using SeltaVo.ViewModel;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Services;
using Tortenex.CrmDesktop.Services;
using SeltaVo.View.Metadata;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.Model;
using SeltaVo.View;
using SeltaVo.ViewModel.Interfaces;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Text;
using SeltaVo.View.Controls;
using Windows.ApplicationModel;
using SeltaVo.Sync;
using SeltaVo.View.MyInsights;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Microsoft.UI.Windowing;

namespace SeltaVo.View.Utility
{
    /// <summary>
    /// A utility class to work with titlebars (<see cref="TortenexTitlebar"/>).
    /// </summary>
    public class TitlebarUtils
    {
        // We need to cache the titlebars because there are certain UI which may reference the titlebar controls after its construction, for example,
        //      - Account detail page - Titlebar with Primary Medical Messages section
        //      - Edit phone page - The titlebar is actually reference by the platform component.

        // Holds references to the titlebar controls, creating them just once. 
        static Dictionary<CachedTitlebarType, TortenexTitlebar> _cachedTitlebars = new Dictionary<CachedTitlebarType, TortenexTitlebar>();
        /// <summary>
        /// Routes the request to build a titlebar for a given <see cref="TortenexObservableObject"/>.
        /// Supports Teritory Navigation and also MyInsights Home Page
        /// </summary>
        /// <param name="type">The type of titlebar <see cref="CachedTitlebarType"/></param>
        /// <param name="objId">The SObject Id. Only used to handle the titlebar for Account and Child Account.</param>
        /// <returns>A <see cref="TortenexTitlebar"/>.</returns>
        public static TortenexTitlebar GetTitlebar(CachedTitlebarType type, string objId = null, TortenexPage tortenexPage = null)
        {
            // Detail-page titlebars are keyed by type only, so one cached entry per type is reused
            // only when its SObjectId matches the requested record; otherwise the whole cache is
            // rebuilt below.
            TortenexTitlebar titleBar;

            // None means an uncached titlebar; the account and child account entries are dropped
            // so a later detail request cannot return a titlebar built for an earlier record.
            if (type == CachedTitlebarType.None)
            {
                Clear(CachedTitlebarType.AccountDetail);
                Clear(CachedTitlebarType.ChildAccountDetail);
                titleBar = new TortenexTitlebar();
                if (tortenexPage != null)
                {
                    tortenexPage.BuildTortenexTitlebar(titleBar);
                }

                return titleBar;
            }

            // If the titlebar is cached, return it.
            if (_cachedTitlebars.ContainsKey(type))
            {
                // These three types share one cache slot across all records, so the cached entry
                // is returned only when objId, or failing that the page model id, matches its
                // SObjectId.
                if (type == CachedTitlebarType.AccountDetail || type == CachedTitlebarType.ChildAccountDetail || type == CachedTitlebarType.AccountPlanDetail)
                {
                    // Make sure we are not referencing another detail page
                    if (!String.IsNullOrEmpty(objId) && _cachedTitlebars[type].SObjectId == objId)
                    {
                        return _cachedTitlebars[type];
                    }
                    else if (tortenexPage != null && tortenexPage.DataContext != null && tortenexPage.DataContext.Model != null && _cachedTitlebars[type].SObjectId == tortenexPage.DataContext.Model.id)
                    {
                        return _cachedTitlebars[type];
                    }
                }
                else
                {
                    // Types without a record id are returned from cache whenever present, even if
                    // tortenexPage differs from the one that built it.
                    return _cachedTitlebars[type];
                }
            }
            // Any miss clears every cached type, not only this one, so at most one freshly built
            // titlebar plus later additions survive; without this, Add below would throw on a
            // detail-type key that is already present but stale.
            Clear();

            titleBar = new TortenexTitlebar();
            if (tortenexPage != null)
            {
                tortenexPage.BuildTortenexTitlebar(titleBar); // TortenexPage was sent by caller functions
            }
            else
            {
                // Used only when no page is passed; an unrecognised type leaves the titlebar empty
                // but still caches it.
                if (type == CachedTitlebarType.AccountDetail)
                {
                    BuildAccountDetailTitlebar(objId, titleBar);
                }
                else if (type == CachedTitlebarType.ChildAccountDetail)
                {
                    BuildChildAccountDetailTitlebar(objId, titleBar);
                }
                else if (type == CachedTitlebarType.HomePageMyInsights)
                {
                    BuildHomePageMyInsightsTitlebar(titleBar);
                }
                // This is a separate if rather than an else-if, but the types are distinct so at
                // most one branch runs.
                if (type == CachedTitlebarType.AccountPlanDetail)
                {
                    BuildAccountPlanTitlebar(objId, titleBar);
                }
            }

            // Add throws on a duplicate key; the Clear above guarantees the key is absent here.
            _cachedTitlebars.Add(type, titleBar);

            return titleBar;
        }
        /// <summary>
        /// Clears all cached titlebars.
        /// </summary>
        public static void Clear()
        {
            _cachedTitlebars.Clear();
        }
        /// <summary>
        /// Clears the cached titlebar for the given type.
        /// </summary>
        public static void Clear(CachedTitlebarType type)
        {
            if (_cachedTitlebars.ContainsKey(type))
            {
                _cachedTitlebars.Remove(type);
            }
        }
        /// <summary>
        /// Sets the <see cref="VMTortenexTitlebar.ParentVM"/> when the titlebar is intended to be used for outside <see cref="TortenexPage"/> contexts (eg. Territory Navigation Page)
        /// </summary>
        /// <param name="titlebar"></param>
        /// <param name="parentVM"></param>
        public static void SetTitlebarParentDataContext(TortenexTitlebar titlebar, TortenexObservableObject parentVM)
        {
            if (titlebar == null || parentVM == null)
            {
                return;
            }

            // Replaces any non-VMTortenexTitlebar DataContext so the ParentVM assignment below
            // never dereferences a wrong type.
            if (titlebar.DataContext == null || !(titlebar.DataContext is VMTortenexTitlebar))
            {
                titlebar.DataContext = new SeltaVo.ViewModel.VMTortenexTitlebar();
            }

            (titlebar.DataContext as VMTortenexTitlebar).ParentVM = parentVM;
        }
        /// <summary>
        /// Builds the titlebar of the account detail page for the given account.
        /// </summary>
        /// <param name="accountId">The Accoutn Id</param>
        /// <param name="bar">A <see cref="TortenexTitlebar"/>.</param>
        private static void BuildAccountDetailTitlebar(string accountId, TortenexTitlebar bar)
        {
            VMBase accountVm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(accountId, "account__v", null);

            if (accountVm != null)
            {
                var tortenexPage = TortenexPageBuilder.CreateTortenexPage(accountVm);
                if (tortenexPage != null)
                {
                    tortenexPage.BuildTortenexTitlebar(bar);
                }
            }
        }

        private static void BuildChildAccountDetailTitlebar(string childAccountId, TortenexTitlebar bar)
        {
            var childAccountVm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(childAccountId, "child_account__v", null);

            if (childAccountVm != null)
            {
                var tortenexPage = TortenexPageBuilder.CreateTortenexPage(childAccountVm);
                if (tortenexPage != null)
                {
                    tortenexPage.BuildTortenexTitlebar(bar);
                }
            }
        }

        private static void BuildAccountPlanTitlebar(string accountPlanId, TortenexTitlebar bar)
        {
            var accountPlanVm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(accountPlanId, "account_plan__v", null);

            if (accountPlanVm != null)
            {
                var tortenexPage = TortenexPageBuilder.CreateTortenexPage(accountPlanVm);
                if (tortenexPage != null)
                {
                    tortenexPage.BuildTortenexTitlebar(bar);
                }
            }
        }

        private static void BuildHomePageMyInsightsTitlebar(TortenexTitlebar bar)
        {
            // The label binds to ParentVM.HomePageTitlebar.HomePageLabel, so text appears only
            // after SetTitlebarParentDataContext gives the DataContext a ParentVM.
            bar.CleanTitlebar();
            var myInsightsName = new TextBlock
            {
                Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.Typography_Header2),
                Margin = new Thickness(16, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Left
            };

            // Observes view model to populate label with name
            myInsightsName.SetBinding(
                TextBlock.TextProperty,
                new Binding()
                {
                    Path = new PropertyPath("ParentVM.HomePageTitlebar.HomePageLabel")
                });

            bar.LeftPanel.Children.Add(myInsightsName);
        }
    }
}
