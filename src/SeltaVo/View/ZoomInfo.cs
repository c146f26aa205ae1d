/*
 * Observable data for one zoom entry, which is either a section header or a module item. The
 * constructor sets the title, indices and brushes once. Afterwards only RowCount raises
 * PropertyChanged, so a bound view refreshes the row count but not the other values.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SeltaVo.View.Converter;

namespace SeltaVo.View
{
    public class ZoomInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Sections take their fill from the ZoomIsSectionBackGround application resource and get
        /// black text. Other items get a fill from ModuleNameToColor applied to the module name and
        /// white text. Both kinds use ZoomSectionBorder for the border.
        /// </summary>
        public ZoomInfo(string title, bool isSection, int index, int sectionIndex, string moduleName = "", int? initialRowCount = null)
        {
            Title = title;
            RowCount = initialRowCount;
            Index = index;
            IsSection = isSection;
            // SectionIndex is kept only for sections. For items it is -1 whatever is passed, so
            // isSection false with sectionIndex 3 gives -1.
            SectionIndex = isSection ? sectionIndex : -1;
            // A null module name is stored as empty, but the raw value, which may be null, still
            // goes to the converter below.
            ModuleName = moduleName ?? string.Empty;

            if (isSection)
            {
                // The "as" cast leaves Color null if the resource is not a SolidColorBrush.
                Color = Application.Current.Resources["ZoomIsSectionBackGround"] as SolidColorBrush;
                Foreground = new SolidColorBrush(Colors.Black);
            }
            else
            {
                ModuleNameToColor htc = new ModuleNameToColor();
                Color = htc.Convert(moduleName, typeof(SolidColorBrush), null, null) as SolidColorBrush;
                Foreground = new SolidColorBrush(Colors.White);
            }
            BorderBrush = Application.Current.Resources["ZoomSectionBorder"] as SolidColorBrush;
        }

        public string Title { get; set; }
        private int? _rowCount;
        public int? RowCount
        {
            get => _rowCount;
            set
            {
                // Raises PropertyChanged on every set, even when the value is unchanged.
                _rowCount = value;
                OnPropertyChanged(nameof(RowCount));
            }
        }

        public void UpdateRowCount(int newRowCount)
        {
            RowCount = newRowCount;
        }
        public string ModuleName { get; set; }
        public bool IsSection { get; set; }
        public int Index { get; set; }
        public int SectionIndex { get; set; }
        public SolidColorBrush Color { get; set; }
        public SolidColorBrush Foreground { get; set; }
        public SolidColorBrush BorderBrush { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
