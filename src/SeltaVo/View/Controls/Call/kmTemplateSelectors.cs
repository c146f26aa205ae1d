/*
 * Template selectors that let XAML lists choose a DataTemplate for each item from that item's
 * data. The selectors do not build templates; each template is assigned through a property.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call;
public class SampleItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate HeaderTemplate { get; set; }
    public DataTemplate ItemTemplate { get; set; }
    protected override DataTemplate SelectTemplateCore( object item, DependencyObject container )
    {
        SampleItem sampleItem = item as SampleItem;
        // Items that are not SampleItem get ItemTemplate, and a SampleItem without a CallSample
        // gets the header template.
        if ( sampleItem == null ) return ItemTemplate;
        if ( sampleItem.CallSample == null ) return HeaderTemplate;
        return ItemTemplate;
    }
}

public class CLMItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate DescTemplateWithImage { get; set; }
    public DataTemplate DescTemplateNoImage { get; set; }
    public DataTemplate NoDescTemplateWithImage { get; set; }
    public DataTemplate NoDescTemplateNoImage { get; set; }

    /// <summary>
    /// Picks one of four templates from two tests: whether the key message has a non-empty
    /// description, and whether a thumbnail image is present. For example, a description with no
    /// thumbnail gives DescTemplateNoImage, and an empty description with a thumbnail gives
    /// NoDescTemplateWithImage.
    /// </summary>
    protected override DataTemplate SelectTemplateCore( object item, DependencyObject container )
    {
        CallKeyMessage kmItem = (item as CallKeyMessage);

        if ( !string.IsNullOrEmpty( kmItem.KeyMessage.Description ) )
        {
            if ( kmItem.MediaFileThumbImage != null )
                return DescTemplateWithImage;
            else
                return DescTemplateNoImage;
        }
        else
        {
            if ( kmItem.MediaFileThumbImage != null )
                return NoDescTemplateWithImage;
            else
                return NoDescTemplateNoImage;
        }
    }
}

public class AttendeeTemplateSelector : DataTemplateSelector
{
    public DataTemplate UserTemplate { get; set; }
    public DataTemplate AccountTemplate { get; set; }
    protected override DataTemplate SelectTemplateCore( object item, DependencyObject container )
    {
        // Entries marked as accounts get AccountTemplate, and every other VMCallEntity gets
        // UserTemplate.
        if ((item as VMCallEntity).IsAccount)
            return AccountTemplate;
        else
            return UserTemplate;
    }
}
