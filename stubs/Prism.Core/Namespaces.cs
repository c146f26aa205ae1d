// Stand-in for Prism (packages Prism.Core and Prism's XAML packages, not served): the namespaces that the project's
// files name in a using directive but take nothing from. Each holds one of its Prism types, with no members, so that
// the using compiles; no first-commit file calls any of them.
namespace Prism.Common
{
    public static class UriParsingHelper
    {
    }
}

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
    }
}

namespace Prism.Logging
{
    public interface ILoggerFacade
    {
    }
}

namespace Prism.Navigation
{
    public interface INavigationParameters
    {
    }
}

namespace Prism.Navigation.Regions
{
    public interface IRegionNavigationService
    {
    }
}

namespace Prism.Regions
{
    public interface IRegionManager
    {
    }
}

namespace Prism.Services.Dialogs
{
    public interface IDialogParameters
    {
    }
}
