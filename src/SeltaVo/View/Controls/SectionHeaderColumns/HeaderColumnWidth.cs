/*
 * Wraps one header column's GridLength so that bindings are told each time it is assigned; the
 * parameterless constructor starts at zero pixels, which the header builder treats as a hidden
 * column.
 */
using System.ComponentModel;
using Microsoft.UI.Xaml;

namespace SeltaVo.View.Controls.SectionHeaderColumns
{
    public class HeaderColumnWidth : INotifyPropertyChanged
    {
        private GridLength _width;

        public HeaderColumnWidth()
        {
            Width = new GridLength(0, GridUnitType.Pixel);
        }

        public HeaderColumnWidth(GridLength width)
        {
            Width = width;
        }

        public GridLength Width
        {
            get => _width;
            set
            {
                // PropertyChanged is raised on every assignment, even when the new value equals
                // the old one.
                _width = value;
                OnPropertyChanged(nameof(Width));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
