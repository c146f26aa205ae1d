/*
 * Single header entry of the sunrise bar. It carries its name, header content, command path and
 * parameter, and tag, plus the selection, enabled and badge state that the bar view model and the
 * view bind to.
 */
using Microsoft.UI.Xaml;
using System;
using System.Data.Common;
using System.Runtime.CompilerServices;
using SeltaVo.View.Controls.SunriseHorizontalbar;

namespace SeltaVo.ViewModel
{
    public class VMSunrisebarItem : TortenexObservableObject
    {
        public String Name { get; set; }

        public Object Header { get; set; }
        
        /// <summary>
        /// Returns Header property as a string (if it is) or null </summary>
        public string HeaderText
        {
            get { return this.Header as string; }
        }

        public string CommandPath { get; set; }

        public Object CommandParameter { get; set; }

        public Object Tag { get; set; }

        /// <summary>
        /// Starts as DependencyProperty.UnsetValue, the XAML marker for no value, so there is no
        /// badge value until a count is assigned.
        /// </summary>
        private object _infoBadgeValue = DependencyProperty.UnsetValue;
        public object InfoBadgeValue
        {
            get { return _infoBadgeValue; }
            set
            {
                // Non-positive int counts become the unset marker: 3 stays 3, while 0 or -2 become
                // UnsetValue. Values that are not ints pass through unchanged.
                if (value is int && (int)value <= 0)
                    value = DependencyProperty.UnsetValue;
                SetProperty(ref _infoBadgeValue, value);
            }
        }

        private bool _showInfoBadge = false;
        public bool ShowInfoBadge
        {
            get { return _showInfoBadge; }
            set
            {
                SetProperty(ref _showInfoBadge, value);
            }
        }

        private bool _isSelected = false;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Unlike the other setters, this assigns the field directly and raises IsSelected
                // on every assignment, without comparing against the old value.
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                SetProperty(ref _isEnabled, value);
            }
        }
    }
}
