// Namespaces that this part's first-commit files import (using directives) but whose types none of them
// name, and that no part declares. Declaring them keeps those using directives valid without editing the files.
namespace SeltaVo.ViewModel.VNAR { }
