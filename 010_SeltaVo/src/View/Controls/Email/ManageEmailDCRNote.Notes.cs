using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.Email
{
    public sealed partial class ManageEmailDCRNote
    {
        /// <summary>
        /// The Notes grid of ManageEmailDCRNote.xaml (label and note box). The XAML stand-in sets no
        /// field for this name because the nested WithObjDescription declares a Notes property of its
        /// own, so the element is found by its x:Name in the loaded XAML.
        /// </summary>
        private Grid Notes => FindName(nameof(Notes)) as Grid;
    }
}
