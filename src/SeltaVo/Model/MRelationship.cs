/*
 * Links one document version to another under a relationship type, with SObjName "relationships".
 * Source and target each carry a document id and version numbers. Every setter goes through the
 * inherited SetProperty.
 */
using System;

namespace SeltaVo.Model
{
    /// <summary>
    /// Marked [Serializable] so the runtime serializers accept instances; none of the other models
    /// shown carry this attribute.
    /// </summary>
    [Serializable]
    public class MRelationship : SObject
    {
        #region ClassMembers
        private String _source_doc_id__v;
        /// <summary>
        /// The source major version is a non-nullable int that reads 0 when unset, while the other
        /// version numbers are nullable. So only those can express "no version".
        /// </summary>
        private int _source_major_version__v;
        private int? _source_minor_version__v;
        private String _target_doc_id__v;
        private int? _target_major_version__v;
        private int? _target_minor_version__v;
        private String _relationship_type__v;
        #endregion

        public MRelationship()
        {
            SObjName = "relationships";
        }

        #region ExposedProperties
        public String source_doc_id__v
        {
            get { return _source_doc_id__v; }
            set { SetProperty(ref _source_doc_id__v, value); }
        }
        public int source_major_version__v
        {
            get { return _source_major_version__v; }
            set { SetProperty(ref _source_major_version__v, value); }
        }
        public int? source_minor_version__v
        {
            get { return _source_minor_version__v; }
            set { SetProperty(ref _source_minor_version__v, value); }
        }
        public String target_doc_id__v
        {
            get { return _target_doc_id__v; }
            set { SetProperty(ref _target_doc_id__v, value); }
        }
        public int? target_major_version__v
        {
            get { return _target_major_version__v; }
            set { SetProperty(ref _target_major_version__v, value); }
        }
        public int? target_minor_version__v
        {
            get { return _target_minor_version__v; }
            set { SetProperty(ref _target_minor_version__v, value); }
        }
        public String relationship_type__v
        {
            get { return _relationship_type__v; }
            set { SetProperty(ref _relationship_type__v, value); }
        }
        #endregion

    }
}
