using Tortenex.CrmDesktop.Common.Services;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.Services.Logging;
using Tortenex.CrmDesktop.Views.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SeltaVo.ViewModel.ConsentCapture;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;

namespace SeltaVo.View.Controls.ConsentCapture
{
}
