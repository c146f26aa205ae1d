/*
 * An image cell in a lookup list. Value and Image share one BitmapImage, the label is always
 * empty, the width starts at 60 and raises a notification when changed, and the cell has no sort
 * key.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Name;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.ViewModel.GenericVM.Lookup {
  public class VMLookupImage : VMGenericFldBase, ILookupField {
    private double _ControlWidth = 60.0;
    private BitmapImage? _image;
    public override object? Value {
      get {
        return Image;
      } set {
        // A value that is not a BitmapImage, including null, clears the image.
        Image = value as BitmapImage;
      }
    }
    public BitmapImage? Image {
      get { 
        return _image; 
      } 
      set {
        if (_image != value) {
          _image = value;
          RaisePropertyChanged("Image");
          // Bindings to Content are told to refresh together with Image.
          RaisePropertyChanged("Content");
        }
      }
    }
    public override string? Label { 
      get { 
        return string.Empty;
      } set { 
      } 
    }
    public override double ControlWidth {
      get {
        return _ControlWidth;
      } set {
        if (_ControlWidth != value) {
          _ControlWidth = value;
          RaisePropertyChanged("ControlWidth");
        }
      }
    }
    public LookupPresentationType LookupPresentationType { 
      get { 
        return LookupPresentationType.Image; 
      } set {
      } 
    }
    /// <summary>
    /// Both sort members return null, so this cell gives nothing to sort by.
    /// </summary>
    public string? SortFieldName { get { return null; } }
    public string? SortValue { get { return null; } }
    public string? AlternateSortName { get; set; }
  }
}
