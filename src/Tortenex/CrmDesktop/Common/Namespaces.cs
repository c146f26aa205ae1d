// Namespaces of this assembly that first-commit files import (using directives) but whose types
// none of them name. Declaring them keeps those using directives valid without editing the files.
namespace Tortenex.CrmDesktop.Common.Enums { }
namespace Tortenex.CrmDesktop.Common.Enums.Api { }
namespace Tortenex.CrmDesktop.Common.Interfaces.Services.Audit { }
namespace Tortenex.CrmDesktop.Common.ThreadSafety { }
namespace Tortenex.CrmDesktop.Common.Events { }
namespace Tortenex.CrmDesktop.Common.Providers { }
namespace Tortenex.CrmDesktop.Common.Providers.MetadataProvider { }
namespace Tortenex.CrmDesktop.Common.Interfaces.FieldResolver { }
namespace Tortenex.CrmDesktop.Common.Models.Configuration { }
namespace Tortenex.CrmDesktop.Common.Models.Extensions { }
namespace Tortenex.CrmDesktop.Common.Constants.Net { }
