/*
 * Plain settings object for one table column: header text, binding paths for the value and its
 * status, sort and highlight flags (both on by default), optional width, position and sort
 * direction, and an editor given as XML or as a data template.
 */
using Microsoft.UI.Xaml;
using System.Xml.Linq;

namespace SeltaVo.View.Controls.EM
{
    public class EMDataTableColumn
    {
        public string Header { get; set; }

        public string BindingPath { get; set; }

        public string StatusBindingPath { get; set; }

        public bool IsSortable { get; set; } = true;

        public bool IsHighlightable { get; set; } = true;

        public double? Width { get; set; } = null;

        public int? DisplayIndex { get; set; } = null;

        public bool? IsSortAscending { get; set; } = null;

        public XElement EditorCell { get; set; }

        public DataTemplate EditorCellTemplate { get; set; }
    }
}
