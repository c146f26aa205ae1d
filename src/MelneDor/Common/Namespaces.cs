// Namespaces of this assembly that first-commit files import (using directives) but whose types
// none of them name. Declaring them keeps those using directives valid without editing the files.
namespace MelneDor.Common.Storage { }
namespace MelneDor.Common.Commands { }
namespace MelneDor.Common.Constants { }
namespace MelneDor.Common.DisplayFunctions { }
namespace MelneDor.Common.Utils.Authentication { }
namespace MelneDor.Common.Utils.Network { }
namespace MelneDor.Common.Wrappers.Exceptions { }
namespace MelneDor.Common.Applications.Resources { }
namespace MelneDor.Common.Applications.Serializers { }
namespace MelneDor.Common.Applications.Server { }
namespace MelneDor.Common.Applications.Exceptions { }
namespace MelneDor.Common.Applications.UIModels { }
namespace MelneDor.Common.Applications.Services.Api { }
namespace MelneDor.Common.Applications.Services.Models { }

// Namespaces of the SeltaVo and ValroNor parts that this part's files import, likewise without
// naming a type from them.
namespace SeltaVo.DataModel { }
namespace SeltaVo.Utility { }
namespace SeltaVo.Logic { }
namespace SeltaVo.Helpers { }
namespace SeltaVo.Extensions { }
namespace Tortenex.CrmDesktop.ValroNor.ObjectDefinitions { }
namespace Tortenex.CrmDesktop.ValroNor.Entities { }
namespace Tortenex.CrmDesktop.ValroNor.Contracts { }
namespace SeltaVo.DataModel.SQLite { }
namespace SeltaVoBase { }
namespace SeltaVoBase.Support { }
