/*
 * Holds one sort setting for the MCCP targets related list: the field name, the direction, and an
 * optional product index.
 */
using SeltaVo.Localization;
using SeltaVo.Settings;
using SeltaVo.ViewModel.MCCP;
using Windows.Foundation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Controls.MCCP
{
    public class MCCPTargetsRelatedListSortCmdParam
    {
        /// <summary>
        /// A new parameter always starts ascending, and ProductIndex stays -1 when no product index
        /// is passed.
        /// </summary>
        public MCCPTargetsRelatedListSortCmdParam(string fieldName, int productIndex = -1)
        {
            Ascending = true;
            FieldName = fieldName;
            ProductIndex = productIndex;
        }

        public int ProductIndex { get; set; }

        public bool Ascending { get; set; }

        public string FieldName { get; set; }
    }
}
