/*
 * Holds one column of related-info data as three collections: UI elements, raw values and display
 * strings. Each getter creates an empty collection on first read, so readers never get null.
 * ColContent and ColData can be replaced whole, and doing so raises a property change. ColValues
 * has no setter and is a plain List, so it is only filled in place and changes to it are not
 * announced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;

namespace SeltaVo.ViewModel
{
    public class RelatedInfoColumnData : TortenexObservableObject
    {
        private ObservableCollection<FrameworkElement> _colContent;
        private List<object> _colValues;
        private ObservableCollection<String> _colData;

        public ObservableCollection<FrameworkElement> ColContent
        {
            get
            {
                if(_colContent == null)
                {
                    _colContent = new ObservableCollection<FrameworkElement>();
                }
                return _colContent;
            }
            set
            {
                _colContent = value;
                RaisePropertyChanged("ColContent");
            }
        }

        public List<object> ColValues
        {
            get
            {
                if (_colValues == null)
                {
                    _colValues = new List<object>();
                }
                return _colValues;
            }
        }

        public ObservableCollection<String> ColData
        {
            get
            {
                if(_colData == null)
                {
                    _colData = new ObservableCollection<string>();
                }
                return _colData;                
            }
            set
            {
                _colData = value;
                RaisePropertyChanged("ColData");
            }
        }
    }
}
