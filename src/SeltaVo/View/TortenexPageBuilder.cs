/*
 * Builds a page for a view model. It resolves an optional layout, asks DescribePageBuilder for a
 * page config matching the model's object name, record type, view mode and country code, and lets
 * that config create the page. It then wires the data context, controls and commands. Null is
 * returned when the input or config is missing, on back navigation, or when initialisation throws.
 */
using System;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Service;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;

// ReSharper disable once CheckNamespace
namespace SeltaVo.View
{
    class TortenexPageBuilder
    {
        internal static TortenexPage CreateTortenexPage(VMBase viewModel, NavigationEventArgs e = null)
        {
            // handling the properties of the GoingBack Mode for the ViewModel
            if (viewModel == null || viewModel.Model == null)
            {
                return null;
            }

            // On back navigation the view model is cleaned up and no page is built, so the caller
            // gets null.
            if (e != null && e.NavigationMode == NavigationMode.Back)
            {
                viewModel.Cleanup();
                return null;
            }
            var layoutResolver = viewModel as ILayoutResolver;
            // The layout is null when the view model does not implement ILayoutResolver, and that
            // null is passed on to CreatePageConfig.
            var resolvedLayout = layoutResolver?.ResolveLayout();
            // The page configuration follows the view model's view mode (shown records), as VMBase builds its own.
            DescribePageConfigBase describePageConfigBase = DescribePageBuilder.CreatePageConfig(viewModel.SObjectName,
                viewModel.RecordTypeId, viewModel.IsViewMode(), viewModel.CountryCode, resolvedLayout);
            if (describePageConfigBase == null)
            {
                return null;
            }
            TortenexPage tortenexPage = describePageConfigBase.CreateTortenexPage(viewModel);
            // A page whose config reports an error is still returned, but without a data context,
            // controls or commands.
            if (tortenexPage != null && !describePageConfigBase.HasConfigurationError())
            {
                try
                {
                    // Controls are built only after SetDataContext has bound the view model, and
                    // commands are created last.
                    viewModel.PostInitInstance();
                    tortenexPage.SetDataContext(viewModel);
                    tortenexPage.InitControls(viewModel.WithoutRelatedLists);
                    viewModel.CreateVMCommands();
                }
                catch (Exception ex)
                {
                    // Logs the innermost exception's message joined directly to its source, with
                    // its stack trace, and drops the partly initialised page.
                    var baseException = ex.GetBaseException();
                    Logger.Critical(baseException.Message + baseException.Source, baseException.StackTrace);
                    return null;
                }
            }
            return tortenexPage;
        }
    }
}
