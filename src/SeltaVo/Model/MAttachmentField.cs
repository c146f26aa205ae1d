/*
 * Holds one attachment record's values as properties of an SObject whose object name is fixed to
 * attachment_field__sys in the constructor, and every setter passes its own backing field and
 * value to SetProperty.
 */
namespace SeltaVo.Model
{
    /// <summary>
    /// Represents a field-level attachment, matching <c>attachment_field__sys</c>.
    /// </summary>
    public class MAttachmentField : SObject
    {
        public MAttachmentField()
        {
            // Set at construction, so each instance carries its object name before any property is
            // assigned.
            SObjName = "attachment_field__sys";
        }

        private string _object_name__sys;
        public string object_name__sys
        {
            get { return _object_name__sys; }
            set { SetProperty(ref _object_name__sys, value); }
        }

        private string _record_id__sys;
        public string record_id__sys
        {
            get { return _record_id__sys; }
            set { SetProperty(ref _record_id__sys, value); }
        }

        private string _field_name__sys;
        public string field_name__sys
        {
            get { return _field_name__sys; }
            set { SetProperty(ref _field_name__sys, value); }
        }

        private string _file_name__sys;
        public string file_name__sys
        {
            get { return _file_name__sys; }
            set { SetProperty(ref _file_name__sys, value); }
        }

        private string _mime_type__sys;
        public string mime_type__sys
        {
            get { return _mime_type__sys; }
            set { SetProperty(ref _mime_type__sys, value); }
        }

        /// <summary>
        /// Kept as the text it is given; this class neither computes nor compares the checksum.
        /// </summary>
        private string _md5_checksum__sys;
        public string md5_checksum__sys
        {
            get { return _md5_checksum__sys; }
            set { SetProperty(ref _md5_checksum__sys, value); }
        }

        /// <summary>
        /// Stored as a string, so no date parsing or format check happens here.
        /// </summary>
        private string _modified_date__sys;
        public string modified_date__sys
        {
            get { return _modified_date__sys; }
            set { SetProperty(ref _modified_date__sys, value); }
        }

        /// <summary>
        /// Nullable, so an unset size stays null rather than reading as zero.
        /// </summary>
        private long? _file_size__sys;
        public long? file_size__sys
        {
            get { return _file_size__sys; }
            set { SetProperty(ref _file_size__sys, value); }
        }
    }
}
