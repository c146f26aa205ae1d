/*
 * Holds the label, width and sortability of one header column, which
 * LeftFixedColumnAndRightColumns reads through LINQ projections. The shorter constructors default
 * to a width of one star and to sorting allowed.
 */
using Microsoft.UI.Xaml;

namespace SeltaVo.View.Controls.SectionHeaderColumns
{
    public class SectionHeaderColumnParams
    {
        public string NameLabel { get; private set; }
        public GridLength ColumnWidth { get; private set; }
        public bool IsAllowSort { get; private set; }
        /// <summary>
        /// Tag can be set after construction, and LeftFixedColumnAndRightColumns never reads it.
        /// </summary>
        public object Tag { get; set; }

        public SectionHeaderColumnParams(string nameLabel) : this (nameLabel, new GridLength(1, GridUnitType.Star), true) { }
        public SectionHeaderColumnParams(string nameLabel, bool allowSort) : this(nameLabel, new GridLength(1, GridUnitType.Star), allowSort) { }
        public SectionHeaderColumnParams(string nameLabel, GridLength columnWidth) : this (nameLabel, columnWidth, true) { }
        public SectionHeaderColumnParams(string nameLabel, GridLength columnWidth, bool allowSort)
        {
            NameLabel = nameLabel;
            ColumnWidth = columnWidth;
            IsAllowSort = allowSort;
        }

    }
}
