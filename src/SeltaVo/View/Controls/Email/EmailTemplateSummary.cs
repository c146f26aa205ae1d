/*
 * Holds one approved email template's fields for listing and filtering, plus a favorite flag that
 * raises a change notification so bound views redraw when it flips. FilterCriteriaEntry builds the
 * key that is compared against favorites bookmark entries, and IsMatchId decides whether a product
 * and group selection picks this template. Both rely on ProductId and ProductGrpId starting out
 * empty rather than null.
 */
using SeltaVo.Model;
using SeltaVo.Utils;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.Email
{
    public class EmailTemplateSummary : TortenexObservableObject
    {
        private bool _isFavorite;

        public string TemplateId { get; set; }
        public string TemplateName { get; set; }
        public string ProductId { get; set; }
        public string ProductGrpId { get; set; }
        public string Language { get; set; }
        public string LanguageCode { get; set; }
        public string Description { get; set; }
        public bool AllowDocuments { get; set; }
        public bool IsEmailBuilder { get; set; }
        public string ShowName { get; set; }
        public string CombinedId { get; set; }
        public string VaultDocumentID { get; set; }
        public string ValutInstance { get; set; }
        public string ContentTypeId { get; set; }
        public string ContentTypeName { get; set; }
        public string Status { get; set; }

        // Whether this template is in the current favorites bookmark.
        public bool IsFavorite
        {
            get => _isFavorite;
            set
            {
                _isFavorite = value;
                RaisePropertyChanged(nameof(IsFavorite));
            }
        }

        // vault__docId__product[__productGroup] key used to match rows against
        // the favorites bookmark entries.
        public string FilterCriteriaEntry =>
            string.IsNullOrEmpty(ProductGrpId)
                ? $"{ValutInstance}__{VaultDocumentID}__{ProductId}"
                : $"{ValutInstance}__{VaultDocumentID}__{ProductId}__{ProductGrpId}";

        /// <summary>
        /// The empty defaults make a template with no product group produce the three-part
        /// favorites key.
        /// </summary>
        public EmailTemplateSummary()
        {
            ProductGrpId = string.Empty;
            ProductId = string.Empty;
        }

        /// <summary>
        /// Returns false when the input is null, has no product or has an empty product id.
        /// Otherwise it matches only when this template has a product id equal to the input's and
        /// the groups agree, with a null group on either side read as empty. For example, an input
        /// group of null against ProductGrpId "" matches, but "g1" against "" does not.
        /// </summary>
        public bool IsMatchId(ProductAndItsGroup input)
        {
            if (input == null ||
                input.Product == null ||
                string.IsNullOrEmpty(input.Product.id))
            {
                return false;
            }

            string group = string.Empty;
            if (input.ProductGrp != null)
            {
                group = input.ProductGrp.id ?? string.Empty;
            }
            string selfGroup = ProductGrpId ?? string.Empty;

            return !string.IsNullOrEmpty(ProductId) &&
                   input.Product.id == ProductId &&
                   group == selfGroup;
        }
    }
}
