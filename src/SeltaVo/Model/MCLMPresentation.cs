/*
 * Models a CLM presentation record whose API name is clm_presentation__v, holding its fields and
 * raising change notifications for the ones a view binds to. Flags such as IsStaged, IsExpired,
 * IsCustom and IsTransactional come from case-insensitive comparisons of the type and status
 * strings. The slide list is ordered by ComparePresentations: assigning a list sorts it, but items
 * added to the current list stay unsorted until SortSlides runs. Product is looked up on first
 * read from detail_group__v and product__v and then cached, and Product_Name_vod__x falls back to
 * that product's name. A name__v change notification is routed through the RaisePropertyChanged
 * override into Title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Metadata;
using SeltaVo.Repository;

namespace SeltaVo.Model
{
    [DataContract]
    public class MCLMPresentation : SObject
    {
        /// <summary>
        /// API names (object and fields) as the lookups and filters write them.
        /// </summary>
        public static class Names
        {
            /// <summary>
            /// Same value the constructor assigns to SObjName.
            /// </summary>
            public const string clm_presentation = "clm_presentation__v";
        }

        /// <summary>
        /// Backing field for Title, written only through the Title setter, including when name__v
        /// changes.
        /// </summary>
        private string _title;
        public string _product__v;
        private string _detail_group__v;
        private MProduct _product;
        private string _product_name_vod__x;

        private DateTime? _startDate;
        private DateTime? _endDate;

        private bool _isSendPresentationEnabled;

        /// <summary>
        /// Starts as an empty list, so SortSlides and IsPowerPoint work before any list is
        /// assigned; an empty list makes IsPowerPoint false.
        /// </summary>
        private List<MCLMPresentationSlide> _CLMPresentationSlides = new();


        public MCLMPresentation()
        {
            SObjName = "clm_presentation__v";
        }

        /// <summary>
        ///     We cannot persist the localized title to the database because it would require knowing the other
        ///     translation, which would de-sync with Tortenex CRM.
        ///     We provide a local copy of the title, which will be updated in RaisePropertyChanged().
        /// </summary>
        public string Title
        {
            get => _title;
            set
            {
                // This equality guard stops repeated assignments from raising Title again,
                // including the assignment made when name__v changes.
                if (_title != value)
                {
                    _title = value;
                    RaisePropertyChanged(nameof(Title));
                }
            }
        }

        public string type__v { get; set; }

        public bool hidden__v { get; set; }

        public string clm_presentation_status__v { get; set; }

        public bool training__v { get; set; }

        public string product__v
        {
            get => _product__v;
            set
            {
                if (_product__v != value)
                {
                    _product__v = value;
                    RaisePropertyChanged(nameof(product__v));
                }
            }
        }

        public string detail_group__v
        {
            get => _detail_group__v;
            set => SetProperty(ref _detail_group__v, value);
        }

        public MProduct Product
        {
            get
            {
                // An empty product__v maps to the ProductEmpty sentinel and no lookup is made.
                // Otherwise RepoCallReports.GetCallProduct is queried with detail_group__v and
                // product__v. A null result leaves _product null, so the next read repeats the
                // lookup.
                if (_product == null)
                {
                    if (string.IsNullOrEmpty(product__v))
                        _product = MProduct.ProductEmpty;
                    else
                        _product = RepoCallReports.GetCallProduct(detail_group__v, product__v);
                }

                return _product;
            }
            set => _product = value;
        }

        public string Product_Name_vod__x
        {
            get
            {
                // When IsNothing reports no stored name, Product's name__v is returned instead,
                // which may run the lazy product lookup; a null Product yields null.
                if (_product_name_vod__x.IsNothing())
                    return Product?.name__v;
                return _product_name_vod__x;
            }
            set => _product_name_vod__x = value;
        }

        public string version__v { get; set; }

        public DateTime? start_date__v
        {
            get => _startDate;
            set
            {
                if (_startDate != value)
                {
                    _startDate = value;
                    RaisePropertyChanged(nameof(start_date__v));
                }
            }
        }

        public DateTime? end_date__v
        {
            get => _endDate;
            set
            {
                if (_endDate != value)
                {
                    _endDate = value;
                    RaisePropertyChanged(nameof(end_date__v));
                }
            }
        }

        /// <summary>
        /// The static string.Equals returns false for a null status instead of throwing, and
        /// OrdinalIgnoreCase makes "STAGED__V" count as staged.
        /// </summary>
        public bool IsStaged => string.Equals(clm_presentation_status__v, "staged__v",
            StringComparison.OrdinalIgnoreCase);

        public void SortSlides()
        {
            // Call this after adding or reordering items in the existing list, because only the
            // CLMPresentationSlides setter sorts on its own.
            _CLMPresentationSlides.Sort(ComparePresentations);
        }

        /// <summary>
        ///     When this property is set, we want to ensure the list is sorted.
        /// </summary>
        public List<MCLMPresentationSlide> CLMPresentationSlides
        {
            get => _CLMPresentationSlides;
            set
            {
                // This is a reference comparison, so assigning the same list instance again skips
                // both the sort and the notification.
                if (_CLMPresentationSlides != value)
                {
                    _CLMPresentationSlides = value;
                    // Sorts the assigned list in place, so the caller's own reference to that list
                    // is reordered too.
                    _CLMPresentationSlides.Sort(ComparePresentations);
                    RaisePropertyChanged(nameof(CLMPresentationSlides));
                }
            }
        }

        public override HashSet<string> FieldsToNotClone
        {
            get
            {
                var fieldsToNotClone = base.FieldsToNotClone;
                // Adds the status to whatever set the base class returns.
                fieldsToNotClone.Add("clm_presentation_status__v");
                return fieldsToNotClone;
            }
        }

        /// <summary>
        /// True when at least one slide's MediaContentType_vod__c is exactly "pptx".
        /// </summary>
        public bool IsPowerPoint => CLMPresentationSlides.Any(x => x.IsPowerPoint);

        public string directory__v { get; set; }
        public string allow_remote_clm__v { get; set; }
        public double? total_slides__v { get; set; }
        public string vault_doc_id__v { get; set; }
        public string vault_external_id__v { get; set; }
        public string vexternal_id__v { get; set; }
        public string language__v { get; set; }
        public string keywords__v { get; set; }
        public string description__v { get; set; }
        public string external_display_name__v { get; set; }
        public string vault_dns__v { get; set; }
        public string presentation_id__v { get; set; }
        public string vault_guid__v { get; set; }
        public DateTime? vault_last_modified_date_time__v { get; set; }

        public bool share_as_engage_link__v { get; set; }

        public bool legacy_ipad_content_mode__v { get; set; }

        public bool IsCustom
        {
            get
            {
                if (string.IsNullOrEmpty(type__v)) return false;

                return type__v.Equals("custom__v", StringComparison.OrdinalIgnoreCase);
            }
            // True stores "custom__v" and false stores "hq__v", so setting false replaces any
            // other type, e.g. "transactional__v", with "hq__v".
            set => type__v = value ? "custom__v" : "hq__v";
        }

        public bool IsTransactional
        {
            get
            {
                if (string.IsNullOrEmpty(type__v)) return false;

                return type__v.Equals("transactional__v", StringComparison.OrdinalIgnoreCase);
            }
        }

        public bool IsExpired
        {
            get
            {
                // A null or empty status counts as not expired.
                if (string.IsNullOrEmpty(clm_presentation_status__v)) return false;

                return clm_presentation_status__v.Equals("expired__v", StringComparison.OrdinalIgnoreCase);
            }
        }

        public bool IsSendPresentationEnabled
        {
            get => _isSendPresentationEnabled;
            set
            {
                if (_isSendPresentationEnabled != value)
                {
                    _isSendPresentationEnabled = value;
                    RaisePropertyChanged(nameof(IsSendPresentationEnabled));
                }
            }
        }

        /// <summary>
        ///     Compares the two CLM presentation slides based on their display positions.
        /// </summary>
        private static int ComparePresentations(MCLMPresentationSlide a, MCLMPresentationSlide b)
        {
            // both -1, sort alpha
            if (a.display_order__v == -1 && b.display_order__v == -1) return a.name__v.CompareTo(b.name__v);

            // A display_order__v of -1 sorts ahead of every positioned slide. For example, orders
            // 3, -1, 1 sort to -1, 1, 3, and two -1 slides named B and A come out as A, B.
            if (a.display_order__v == -1) return -1;

            if (b.display_order__v == -1) return 1;

            // Positions sort in ascending order. Equal positions compare as 0, and List.Sort is
            // not stable, so such slides may end up in either order.
            return a.display_order__v.CompareTo(b.display_order__v);
        }

        public override void RaisePropertyChanged(string propertyName){
            base.RaisePropertyChanged(propertyName);
				
            // The Title setter's change guard keeps the Title notification raised here from
            // looping back into another assignment.
            if (propertyName == "name__v")
            {
                Title = name__v;
            }
        }
    }
}
