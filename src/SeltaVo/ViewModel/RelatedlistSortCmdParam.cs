/*
 * Carries the arguments of a related-list sort command: which field to sort, on which object and
 * related list, through which reference field, under which header label and in which direction.
 * Instances are compared by value through Equals and copied through Clone.
 */
namespace SeltaVo.ViewModel
{

    public class RelatedlistSortCmdParam
    {
        public string SortFieldName { get; set; }
        public string SObjectName { get; set; }
        public string RLName { get; set; }
        public string RefFieldName { get; set; }
        public string ColumnHeaderlabel { get; set; }
        public bool Ascending { get; set; }

        /// <summary>
        /// The three-argument form passes an empty reference field name, not null.
        /// </summary>
        public RelatedlistSortCmdParam(string sortFieldName, string sObjectName, string rlName)
            : this(sortFieldName, sObjectName, rlName, "")
        {
        }
        /// <summary>
        /// Ascending keeps its default of false and the header label starts empty.
        /// </summary>
        public RelatedlistSortCmdParam(string sortFieldName, string sObjectName, string rlName, string refFieldName)
        {
            SortFieldName = sortFieldName;
            SObjectName = sObjectName;
            RLName = rlName;
            RefFieldName = refFieldName;
            ColumnHeaderlabel = string.Empty;
        }

        /// <summary>
        /// Sets the sort field and header label; SObjectName, RLName and RefFieldName stay null.
        /// </summary>
        public RelatedlistSortCmdParam(string sortFieldName, string headerLabel)
        {
            SortFieldName = sortFieldName;
            ColumnHeaderlabel = headerLabel;
        }

        public RelatedlistSortCmdParam Clone()
        {
            // Ascending and the header label are not constructor arguments, so the initializer
            // copies them; the clone then compares equal to its source under Equals.
            return new RelatedlistSortCmdParam(SortFieldName, SObjectName, RLName, RefFieldName) { Ascending = Ascending, ColumnHeaderlabel = ColumnHeaderlabel };
        }

        /// <summary>
        /// Value equality over all six properties. Strings use ordinal ==, so two nulls match but
        /// null and an empty string do not. Any object that is not of this type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var sp = obj as RelatedlistSortCmdParam;
            if (sp == null)
            {
                return false;
            }

            if (this.SortFieldName != sp.SortFieldName)
            {
                return false;
            }

            if (this.SObjectName != sp.SObjectName)
            {
                return false;
            }

            if (this.RLName != sp.RLName)
            {
                return false;
            }
            if (this.RefFieldName != sp.RefFieldName)
            {
                return false;
            }
            if (this.ColumnHeaderlabel != sp.ColumnHeaderlabel)
            {
                return false;
            }

            if (this.Ascending != sp.Ascending)
            {
                return false;
            }

            return true;
        }
    }
}
