using WinRT;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace SeltaVo.View.MedicalInqFF
{
    public sealed partial class MedicalInqFFFilter : UserControl
    {

        /// <summary>
        /// Filter panel; its list view is declared in XAML and nothing is bound from code here.
        /// </summary>
        public MedicalInqFFFilter()
        {
            this.InitializeComponent();
        }
       
    }
}
