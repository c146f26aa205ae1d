/*
 * Wraps each supplied logo bitmap in a centred Image capped at 450 by 350 and exposes the list as
 * ImageSource for the view's selection control. Picking an item stores its bitmap in SelectedLogo
 * and closes the owning flyout, so the opener can read the choice once the flyout has closed.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SeltaVo.View.EM.WalkIn;

public sealed partial class WalkInSelectLogos : UserControl
{
    private readonly List<Image> _imageList;
    private readonly SeltaVo.View.Controls.TortenexFlyout _flyout;

    public WalkInSelectLogos(IEnumerable<BitmapImage> logos, Controls.TortenexFlyout flyout)
    {
        _imageList = [];
        _flyout = flyout;

        // A null logo sequence gives an empty list rather than an exception.
        foreach (BitmapImage bitMapImage in logos ?? [])
        {
            Image img = new()
            {
                MaxWidth = 450,
                MaxHeight = 350,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Source = bitMapImage,
                Margin = new Thickness(0, 0, 0, 2)
            };
            _imageList.Add(img);
        }
        // Load view
        InitializeComponent();
    }

    public BitmapImage SelectedLogo { get; set; }

    public List<Image> ImageSource
    {
        get { return _imageList; }
    }

    private void Ctrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Reset first, so a deselection or an item that isn't an Image leaves SelectedLogo null.
        SelectedLogo = null;
        if (e.AddedItems.Count > 0)
        {
            // Single selection mode
            var selectedImage = e.AddedItems[0] as Image;
            SelectedLogo = selectedImage?.Source as BitmapImage;
        }
        // The flyout closes on every selection change, including one that only cleared the
        // selection.
        _flyout.IsOpen = false;
    }
}
