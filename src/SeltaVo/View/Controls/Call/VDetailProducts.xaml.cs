/*
 * Code-behind for a product list that forwards item clicks to its VMDetailProducts view model.
 */
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call;

public sealed partial class VDetailProducts : UserControl
{
    public VDetailProducts()
    {
        this.InitializeComponent();
    }

    private void CallProduct_OnItemClick( object sender, ItemClickEventArgs e )
    {
        CallProduct callProduct = e.ClickedItem as CallProduct;
        // Clicks on items that are not CallProduct, or made while the DataContext is not a
        // VMDetailProducts, are ignored.
        if ( callProduct != null )
        {
            VMDetailProducts vm = this.DataContext as VMDetailProducts;
            if ( vm != null )
            {
                vm.OnDetailProductItemClick( callProduct );
            }
        }
    }
}
