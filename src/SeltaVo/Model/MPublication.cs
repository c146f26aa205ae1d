/*
 * Publication record mapped to "publication__v": the linked account, date, journal, type, PubMed
 * fields, title and external id. Each setter stores the value and raises RaisePropertyChanged with
 * the property's own name, but only when the new value differs from the stored one, so assigning
 * the same value raises no notification.
 */
using System;

namespace SeltaVo.Model
{
public class MPublication : SObject
    {
        #region ClassMembers
        private String _account__v;
        /// <summary>
        /// The date is nullable. With lifted != two nulls count as equal, while null against a date
        /// counts as a change and notifies.
        /// </summary>
        private DateTime? _date__v;
        private String _external_id__v;
        private String _journal__v;
        private String _journal_name__v;
        private String _publication_type__v;
        private String _pubmed_id_name__v;
        private String _pubmed_url__v;
        private String _title__v;
        #endregion

        public MPublication()
        {
            SObjName = "publication__v";
        }

        #region ExposedProperties
        /// <summary>
        /// The account is held as a plain string id with no lookup or validation here.
        /// </summary>
        public String account__v
        {
            get { return _account__v; }
            set { if (_account__v != value) { _account__v = value; RaisePropertyChanged("account__v"); } }
        }
        public DateTime? date__v
        {
            get { return _date__v; }
            set { if (_date__v != value) { _date__v = value; RaisePropertyChanged("date__v"); } }
        }
        public String external_id__v
        {
            get { return _external_id__v; }
            set { if (_external_id__v != value) { _external_id__v = value; RaisePropertyChanged("external_id__v"); } }
        }
        public String journal__v
        {
            get { return _journal__v; }
            set { if (_journal__v != value) { _journal__v = value; RaisePropertyChanged("journal__v"); } }
        }
        public String journal_name__v
        {
            get { return _journal_name__v; }
            set { if (_journal_name__v != value) { _journal_name__v = value; RaisePropertyChanged("journal_name__v"); } }
        }
        public String publication_type__v
        {
            get { return _publication_type__v; }
            set { if (_publication_type__v != value) { _publication_type__v = value; RaisePropertyChanged("publication_type__v"); } }
        }
        public String pubmed_id_name__v
        {
            get { return _pubmed_id_name__v; }
            set { if (_pubmed_id_name__v != value) { _pubmed_id_name__v = value; RaisePropertyChanged("pubmed_id_name__v"); } }
        }
        public String pubmed_url__v
        {
            get { return _pubmed_url__v; }
            set { if (_pubmed_url__v != value) { _pubmed_url__v = value; RaisePropertyChanged("pubmed_url__v"); } }
        }
        public String title__v
        {
            get { return _title__v; }
            set { if (_title__v != value) { _title__v = value; RaisePropertyChanged("title__v"); } }
        }
        #endregion
    }
}
