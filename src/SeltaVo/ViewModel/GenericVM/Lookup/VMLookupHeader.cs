/*
 * A column header in a lookup list that holds a three-state sort indicator and turns it into two
 * booleans for the up and down arrows.
 */
using Microsoft.UI.Xaml;
using SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Name;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.ViewModel.GenericVM.Lookup {
  public class VMLookupHeader : VMUnBoundObjectField {
    private bool? _sortIndicator;
    public bool? SortIndicator { 
      get { return _sortIndicator; } 
      set {
        // ShowUp and ShowDown derive from this value, so all three notifications go out together:
        // null hides both arrows, true shows up and false shows down.
        if (_sortIndicator != value) {
          _sortIndicator = value;
          RaisePropertyChanged("SortIndicator");
          RaisePropertyChanged("ShowUp");
          RaisePropertyChanged("ShowDown");
        }
      }
    }
    public bool ShowUp {
      get {
        if (SortIndicator.HasValue) {
          return SortIndicator.Value;
        } else {
          return false;
        }
      }
    }
    public bool ShowDown {
      get {
        if (SortIndicator.HasValue) {
          return (SortIndicator.Value == false);
        } else {
          return false;
        }
      }
    }
  }
}
