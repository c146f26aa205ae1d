// Namespaces that first-commit files of this part import (using directives) but whose types none of them name.
// Declaring them keeps those using directives valid without editing the files (as Tortenex.CrmDesktop.Common's Namespaces.cs does).
namespace Tortenex.CrmDesktop.Common.Attributes { }
namespace Tortenex.CrmDesktop.Common.Interfaces.Core.VMCommon { }
namespace Tortenex.CrmDesktop.Common.Constants.Data { }
namespace Tortenex.CrmDesktop.Common.Interfaces.Core.DataManager { }
namespace Tortenex.CrmDesktop.Common.Utilities.DisplayTrigger { }
namespace Tortenex.CrmDesktop.ViewModels.Interfaces.Core.ContentModule.VMModels { }
namespace Tortenex.CrmDesktop.Views.Extensions { }
namespace Tortenex.CrmDesktop.Ui.WindowsFunctions { }
namespace Tortenex.CrmDesktop.ViewModels.Features.Overview { }
