/*
 * Lets the user edit sample inventory line items and sorts the bound list when a column header is
 * tapped. The control remembers the last sorted column and direction between taps and passes both
 * to the view model's Sort.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Settings;
using SeltaVo.ViewModel.MySample;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces;
namespace SeltaVo.View.Controls.MySample;
// * @description Control for entering Sample Inventory Line Items
// 

public sealed partial class SampleInvLineEditCtrl : UserControl
{
    private bool _isAscend;
    private string _columnSelected = "";

    public SampleInvLineEditCtrl()
    {
        InitializeComponent();
    }

    private void ColumnHeader_Click(object sender, TappedRoutedEventArgs e)
    {
        if (sender is TortenexSunriseHeader columnHeader)
        {
            // Tapping the sorted column again flips the direction, while a new column always
            // starts ascending. For example, tapping Qty, Qty, then Lot sorts ascending,
            // descending, then ascending.
            bool isClickOnCurrentSortedColumn = columnHeader.Tag.Equals(_columnSelected);
            _columnSelected = columnHeader.Tag as string;
            if (isClickOnCurrentSortedColumn)
                _isAscend = !_isAscend;
            else
                _isAscend = true;
            (DataContext as VMSampleInventory).Sort(_columnSelected, _isAscend);
        }
    }
}
