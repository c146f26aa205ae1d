/*
 * Holds one HTML report record under the object name html_report__v: target platform, description,
 * external and studio ids, profile links, object record type, page URL and sort order, each stored
 * with change notification. TranslatedTabName turns the record's name into a display tab name. It
 * does a message catalog lookup when the name is written as two parts joined by ;; and otherwise
 * returns the name as it stands.
 */
using System;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Metadata;
using SeltaVo.Repository;
using SeltaVo.Settings;

namespace SeltaVo.Model
{
    public class MHTMLReport : SObject
    {
        public MHTMLReport() : base()
        {
            this.SObjName = "html_report__v";
        }

        /// <summary>
        /// This setter and several others pass the backing field by reference to SetProperty, while
        /// the remaining setters compare and notify inline.
        /// </summary>
        private string _target_platform__v;
        public string target_platform__v
        {
            get { return _target_platform__v; }
            set
            {
                SetProperty(ref _target_platform__v, value, "target_platform__v");
            }
        }

        private string _description__v;
        public string description__v
        {
            get { return _description__v; }
            set
            {
                if (_description__v != value)
                {
                    _description__v = value;
                    RaisePropertyChanged("description__v");
                }
            }
        }

        private string _external_id__v;
        public string external_id__v
        {
            get { return _external_id__v; }
            set
            {
                if (_external_id__v != value)
                {
                    _external_id__v = value;
                    RaisePropertyChanged("external_id__v");
                }
            }
        }

        private string _studio_id__v;
        public string studio_id__v
        {
            get { return _studio_id__v; }
            set
            {
                if (_studio_id__v != value)
                {
                    _studio_id__v = value;
                    RaisePropertyChanged("studio_id__v");
                }
            }
        }

        private string _application_profile__v;
        public string application_profile__v
        {
            get { return _application_profile__v; }
            set
            {
                SetProperty(ref _application_profile__v, value, "application_profile__v");
            }
        }

        private string _profile__v;
        public string profile__v
        {
            get { return _profile__v; }
            set
            {
                if (_profile__v != value)
                {
                    _profile__v = value;
                    RaisePropertyChanged("profile__v");
                }
            }
        }

        private string _objectRecordType;
        public string object_recordtype__v
        {
            get { return _objectRecordType; }
            set
            {
                SetProperty(ref _objectRecordType, value, "object_recordtype__v");
            }
        }

        private string _pageUrl;
        public string page_url__v
        {
            get { return _pageUrl; }
            set
            {
                SetProperty(ref _pageUrl, value, "page_url__v");
            }
        }

        /// <summary>
        /// Stored as a string, so comparing two of these as strings would put 10 before 9.
        /// </summary>
        private string _sortOrder;
        public string sort_order__v
        {
            get { return _sortOrder; }
            set
            {
                SetProperty(ref _sortOrder, value, "sort_order__v");
            }
        }

        
        public string TranslatedTabName
        {
            get
            {
                // A name that StringExtensions.IsNothing rejects yields an empty string, before
                // any split is attempted.
                if (StringExtensions.IsNothing(this.name__v, true))
                {
                    return string.Empty;
                }

                // Splits on the two-character separator ;;. For example, Reports;;Sales gives two
                // parts, so the catalog is asked with Reports, Sales and the whole name as the
                // last argument. Sales alone gives one part and ;;a;;b gives three, and both of
                // these are returned unchanged. A leading ;; as in ;;Sales still gives two parts,
                // the first of them empty.
                string[] namePointer = this.name__v.Split(";;");

                if (namePointer.Length == 2)
                {
                    //tab name has 2 portion separated by ";;"
                    return MessageManager.getMessageCatalogWithDefault(namePointer[0], namePointer[1], this.name__v);
                }
                else
                {
                    return this.name__v;
                }
            }
        }
    }
}
