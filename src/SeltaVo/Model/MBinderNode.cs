/*
 * Models one node of a binder as an SObject named binder_node__sys, with stored fields for its
 * parent node, its parent binder and its content, the latter two each carrying major and minor
 * versions. Two read-only properties derive a presentation key from the parent binder fields:
 * PresentationId formats them, and HasValidPresId reports whether all three are present. The three
 * fields ending in __x are stored the same way as the others through SetProperty.
 */
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Model
{
    public class MBinderNode : SObject
    {
        public MBinderNode()
        {
            this.SObjName = "binder_node__sys";
        }

        private string _type__sys;
        public string type__sys
        {
            get { return _type__sys; }
            set { SetProperty(ref _type__sys, value); }
        }

        private string _parent_node_id__sys;
        public string parent_node_id__sys
        {
            get { return _parent_node_id__sys; }
            set { SetProperty(ref _parent_node_id__sys, value); }
        }

        private string _parent_binder_id__sys;
        public string parent_binder_id__sys
        {
            get { return _parent_binder_id__sys; }
            set { SetProperty(ref _parent_binder_id__sys, value); }
        }

        /// <summary>
        /// Paired with the minor version below; both must be non-null for HasValidPresId to be
        /// true.
        /// </summary>
        private int? _parent_binder_major_version__sys;
        public int? parent_binder_major_version__sys
        {
            get { return _parent_binder_major_version__sys; }
            set { SetProperty(ref _parent_binder_major_version__sys, value); }
        }

        private int? _parent_binder_minor_version__sys;
        public int? parent_binder_minor_version__sys
        {
            get { return _parent_binder_minor_version__sys; }
            set { SetProperty(ref _parent_binder_minor_version__sys, value); }
        }

        /// <summary>
        /// Nullable, and this class neither checks nor renumbers it.
        /// </summary>
        private int? _order__sys;
        public int? order__sys
        {
            get { return _order__sys; }
            set { SetProperty(ref _order__sys, value); }
        }

        private string _content_id__sys;
        public string content_id__sys
        {
            get { return _content_id__sys; }
            set { SetProperty(ref _content_id__sys, value); }
        }

        private int? _content_major_version__sys;
        public int? content_major_version__sys
        {
            get { return _content_major_version__sys; }
            set { SetProperty(ref _content_major_version__sys, value); }
        }

        private int? _content_minor_version__sys;
        public int? content_minor_version__sys
        {
            get { return _content_minor_version__sys; }
            set { SetProperty(ref _content_minor_version__sys, value); }
        }

        /// <summary>
        /// Joins binder id, major version and minor version with underscores, so B1, 2 and 0 give
        /// B1_2_0; string.Format writes null as empty text, so a missing minor version gives B1_2_
        /// with no error.
        /// </summary>
        public string PresentationId
        {
            get { return string.Format("{0}_{1}_{2}", parent_binder_id__sys, parent_binder_major_version__sys, parent_binder_minor_version__sys); }
        }

        /// <summary>
        /// True only when the binder id passes IsSomething(true) and both version numbers are
        /// non-null, which are the three inputs PresentationId formats; PresentationId itself does
        /// not check them.
        /// </summary>
        public bool HasValidPresId
        {
            get
            {
                return parent_binder_id__sys.IsSomething(true) && 
                    parent_binder_major_version__sys != null &&
                    parent_binder_minor_version__sys != null;
            }
        }

        /// <summary>
        /// Plain stored string; no other member of this class reads it or the two fields that
        /// follow.
        /// </summary>
        private string _slideDocument_name_backing_field__x;
        public string slideDocument_name_backing_field__x
        {
            get { return _slideDocument_name_backing_field__x; }
            set { SetProperty(ref _slideDocument_name_backing_field__x, value); }
        }

        private string _subpresentation_backing_field__x;
        public string subpresentation_backing_field__x
        {
            get { return _subpresentation_backing_field__x; }
            set { SetProperty(ref _subpresentation_backing_field__x, value); }
        }

        private string _pres_id_backing_field__x;
        public string pres_id_backing_field__x
        {
            get { return _pres_id_backing_field__x; }
            set { SetProperty(ref _pres_id_backing_field__x, value); }
        }
    }
}
