/*
 * Holds the view-model types used to pick content for an email: bindable filter choices (a
 * label/value option and a selector that keeps a list of them), two fragment summaries that share
 * IEmailFragmentSummary, and the page view model. The summaries answer product, detail-group and
 * field filter queries. The presentation-backed summary accepts every filter. The document-backed
 * summary checks each query against its MApprovedDocument model. The page view model picks its
 * title from its state and the sent email's status, and when the data service is set up it adds
 * every field that the sent_email__v describe result lists.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Subjects;
using MelneDor.Common.Applications.Services;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Utilities;
using SeltaVo.Utilities.Common;
using SeltaVo.Metadata;
using SeltaVo.Presentation;


namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// Plain pair of a product ID and a detail group ID; unlike the other types here it raises no
    /// change notifications.
    /// </summary>
    public class ProductFilter
    {
        public string ProductID { get; set; }

        public string DetailGroupId { get; set; }
    }

    /// <summary>
    /// One option in a filter list. By the convention FilterSelector relies on, a null Value marks
    /// the "no filter" entry.
    /// </summary>
    public class FilterValue : TortenexObservableObject
    {
        private object _value;
        private string _label;

        public object Value
        {
            get { return _value; }
            set
            {
                // Both sides are typed object, so != compares references; two separately boxed
                // equal numbers count as a change and still raise the notification.
                if (_value != value)
                {
                    _value = value;
                    RaisePropertyChanged("Value");
                }
            }
        }

        public string Label
        {
            get { return _label; }
            set
            {
                if (_label != value)
                {
                    _label = value;
                    RaisePropertyChanged("Label");
                }
            }
        }

        /// <summary>
        /// A control that shows the object itself displays Label; the result is null if no label
        /// was set.
        /// </summary>
        public override string ToString()
        {
            return Label;
        }
    }

    /// <summary>
    /// A labelled filter over a field, with its options in Items. SelectedValue and SelectedItem
    /// are stored separately, and setting one does not update the other.
    /// </summary>
    public class FilterSelector : TortenexObservableObject
    {
        private object _selectedValue;
        private string _filterLabel;
        private string _fieldName;
        private FilterValue _selectedItem;
        private ObservableCollection<FilterValue> _items = new ObservableCollection<FilterValue>();

        public object SelectedValue
        {
            get { return _selectedValue; }
            set
            {
                if (_selectedValue != value)
                {
                    _selectedValue = value;
                    RaisePropertyChanged("SelectedValue");
                }
            }
        }

        public string FilterLabel
        {
            get { return _filterLabel; }
            set
            {
                if (_filterLabel != value)
                {
                    _filterLabel = value;
                    RaisePropertyChanged("FilterLabel");
                }
            }
        }

        public string FieldName
        {
            get { return _fieldName; }
            set
            {
                if (_fieldName != value)
                {
                    _fieldName = value;
                    RaisePropertyChanged("FieldName");
                }
            }
        }

        /// <summary>
        /// Get-only and created once with the object, so callers fill or clear this same collection
        /// in place and bindings keep one instance.
        /// </summary>
        public ObservableCollection<FilterValue> Items
        {
            get { return _items; }
        }

        public FilterValue SelectedItem
        {
            get
            {
                // Lazily falls back to the first option whose Value is null. If no such option
                // exists yet, this stays null and the lookup runs again on the next get. Filling
                // in this default raises no change notification.
                if (_selectedItem == null)
                {
                    // default to the "no filter" entry
                    _selectedItem = _items.FirstOrDefault(x => x.Value == null);
                }

                return _selectedItem;
            }
            set
            {
                // Setting null clears the choice, so the next get falls back to the "no filter"
                // option again.
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    RaisePropertyChanged("SelectedItem");
                }
            }
        }
    }

    /// <summary>
    /// Summary for a presentation fragment. It ignores all filtering, so it matches every product,
    /// detail group and field query and is never a favorite.
    /// </summary>
    public class EmailClmPresentationFragmentSummary : TortenexObservableObject, IEmailFragmentSummary
    {
        private string _id = string.Empty;
        private string _name = string.Empty;
        private string _description;
        private bool _isSelected;
        /// <summary>
        /// Defaults to -1, the same starting value EmailFragmentSummary uses.
        /// </summary>
        private int _selectedOrder = -1;
        private string _product = string.Empty;
        private string _productID = string.Empty;
        private string _detailGroupId;
        private string _emailFragmentHTML = string.Empty;

        public string Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value, "Id"); }
        }

        public string FragmentName
        {
            get { return _name; }
            set { SetProperty(ref _name, value, "FragmentName"); }
        }

        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value, "Description"); }
        }

        public bool Selected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value, "Selected"); }
        }

        public int SelectedOrder
        {
            get { return _selectedOrder; }
            set { SetProperty(ref _selectedOrder, value, "SelectedOrder"); }
        }

        public string Product
        {
            get { return _product; }
            set { SetProperty(ref _product, value, "Product"); }
        }

        public string ProductID
        {
            get { return _productID; }
            set { SetProperty(ref _productID, value, "ProductID"); }
        }

        public string DetailGroupId
        {
            get { return _detailGroupId; }
            set { SetProperty(ref _detailGroupId, value, "DetailGroupId"); }
        }

        /// <summary>
        /// Builds a new set on each get from the product IDs of every key message in ShortLinkInfo,
        /// so changes to the set are not kept. It is empty when ShortLinkInfo or AllKeyMessages is
        /// null. Duplicates collapse: key messages with products {P1} and {P1, P2} give {P1, P2}.
        /// </summary>
        public HashSet<string> KeyMessageProductIDs
        {
            get
            {
                var productIds = new HashSet<string>();
                var keyMessages = ShortLinkInfo?.AllKeyMessages;

                if (keyMessages != null)
                {
                    foreach (var keyMessage in keyMessages)
                    {
                        // The foreach casts each UserProducts element to MProduct explicitly, so
                        // an element of another type throws InvalidCastException.
                        foreach (MProduct product in keyMessage.UserProducts)
                        {
                            productIds.Add(product.id);
                        }
                    }
                }

                return productIds;
            }
        }

        public string EmailFragmentHTML
        {
            get { return _emailFragmentHTML; }
            set { SetProperty(ref _emailFragmentHTML, value, "EmailFragmentHTML"); }
        }

        public EmailFragmentType FragmentType
        {
            get { return EmailFragmentType.ClmPresentation; }
        }

        public ShortLinkResult ShortLinkInfo { get; set; }

        /// <summary>
        /// Returns true for any input, including null, so product filters never hide this fragment.
        /// </summary>
        public bool IsMatchingProduct(string productId)
        {
            return true;
        }

        public bool IsMatchingProductAndDetailGroup(string productId, string detailGroupId)
        {
            return true;
        }

        public bool IsMatchingField(string fieldName, object fieldValue)
        {
            return true;
        }

        /// <summary>
        /// Always reads false; the setter discards the value, so marking this fragment as a
        /// favorite has no effect.
        /// </summary>
        public bool IsFavorite
        {
            get { return false; }
            set { }
        }

        public string FilterCriteriaEntry
        {
            get { return string.Empty; }
        }
    }

    /// <summary>
    /// Summary for an approved-document fragment, backed by Model for filter matching. Every setter
    /// raises its notification even when the value is unchanged.
    /// </summary>
    public class EmailFragmentSummary : TortenexObservableObject, IEmailFragmentSummary
    {
        private string _id;
        private string _name;
        /// <summary>
        /// New summaries start enabled.
        /// </summary>
        private bool _enabled = true;
        private string _description;
        private string _product;
        private string _productID;
        private string _detailGroupId;
        private string _language;
        private string _emailFragmentHTML;
        private string _body;
        private bool _isSelected;
        private int _selectedOrder = -1;
        private string _status;
        private bool _isFavorite;

        /// <summary>
        /// The filter methods and FilterCriteriaEntry read from Model, not from the ProductID and
        /// DetailGroupId properties. While it is null, they see null values.
        /// </summary>
        public MApprovedDocument Model { get; set; }

        public string Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("id");
            }
        }

        public string FragmentName
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("FragmentName");
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                RaisePropertyChanged("Enabled");
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                RaisePropertyChanged("Description");
            }
        }

        public string Product
        {
            get { return _product; }
            set
            {
                _product = value;
                RaisePropertyChanged("Product");
            }
        }

        public string ProductID
        {
            get { return _productID; }
            set
            {
                _productID = value;
                RaisePropertyChanged("ProductID");
            }
        }

        public string DetailGroupId
        {
            get { return _detailGroupId; }
            set
            {
                _detailGroupId = value;
                RaisePropertyChanged("DetailGroupId");
            }
        }

        public string Language
        {
            get { return _language; }
            set
            {
                _language = value;
                RaisePropertyChanged("Language");
            }
        }

        public string EmailFragmentHTML
        {
            get { return _emailFragmentHTML; }
            set
            {
                _emailFragmentHTML = value;
                RaisePropertyChanged("EmailFragmentHTML");
            }
        }

        public string Body
        {
            get { return _body; }
            set
            {
                _body = value;
                RaisePropertyChanged("Body");
            }
        }

        public bool Selected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("Selected");
            }
        }

        public int SelectedOrder
        {
            get { return _selectedOrder; }
            set
            {
                _selectedOrder = value;
                RaisePropertyChanged("SelectedOrder");
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        public EmailFragmentType FragmentType
        {
            get { return EmailFragmentType.ApprovedDocument; }
        }

        public bool IsFavorite
        {
            get { return _isFavorite; }
            set
            {
                _isFavorite = value;
                RaisePropertyChanged("IsFavorite");
            }
        }

        /// <summary>
        /// Joins the model's instance id, document id and ProductID with "__", and adds
        /// DetailGroupId only when it is non-empty. For example, "1", "42", "P" and "" give
        /// "1__42__P", while detail group "D" gives "1__42__P__D". A null Model leaves those parts
        /// empty, as in "____P".
        /// </summary>
        public string FilterCriteriaEntry
        {
            get
            {
                if (!string.IsNullOrEmpty(DetailGroupId))
                {
                    return $"{Model?.vault_instance_id__v}__{Model?.vault_document_id__v}__{ProductID}__{DetailGroupId}";
                }

                return $"{Model?.vault_instance_id__v}__{Model?.vault_document_id__v}__{ProductID}";
            }
        }

        /// <summary>
        /// Compares Model.product__v by ordinal string equality. With no Model the left side is
        /// null, so only a null productId matches.
        /// </summary>
        public bool IsMatchingProduct(string productId)
        {
            return Model?.product__v == productId;
        }

        public bool IsMatchingProductAndDetailGroup(string productId, string detailGroupId)
        {
            // The detail group is compared only after the product matches; a product mismatch
            // returns false whatever the detail groups are.
            if (Model?.product__v == productId)
            {
                return Model?.detail_group__v == detailGroupId;
            }

            return false;
        }

        public bool IsMatchingField(string fieldName, object fieldValue)
        {
            // A null result, from a missing Model or an unset field, never matches, even when
            // fieldValue is null.
            object value = Model?.GetValue(fieldName);
            // Uses the stored value's Equals, so types must agree: a boxed int 5 does not equal a
            // boxed long 5.
            return value != null && value.Equals(fieldValue);
        }
    }

    /// <summary>
    /// Page view model for composing, or editing a scheduled or draft, sent email.
    /// </summary>
    public class VMApprovedEmail : VMBase
    {
        public string ApprovedEmailPageTitle
        {
            get
            {
                // The English literal is passed as the default text for this catalog entry.
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_PAGE_TITLE, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Send Email", Array.Empty<string>());
            }
        }

        public string EditScheduledEmailPageTitle
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_EDIT_SCHEDULED_PAGE_TITLE, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL_V, "Edit Scheduled Email", Array.Empty<string>());
            }
        }

        public string EditDraftEmailPageTitle
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_EDIT_DRAFT__V, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL_V, "Edit Draft", Array.Empty<string>());
            }
        }

        /// <summary>
        /// A new email gets the send title. An edited MSentEmail gets a title by its status. Any
        /// other state, or a model that is not an MSentEmail, falls through to the base title.
        /// </summary>
        public override string GetTitle()
        {
            if (VMState == eObjectState.New)
            {
                return ApprovedEmailPageTitle;
            }

            if (VMState == eObjectState.Edit && Model is MSentEmail sentEmail)
            {
                switch (sentEmail.sent_email_status__v)
                {
                    case "scheduled__v":
                        return EditScheduledEmailPageTitle;
                    case "draft__v":
                        return EditDraftEmailPageTitle;
                    // Other statuses return an empty title, not the base one, so an edited sent
                    // email in any other status shows no title.
                    default:
                        return string.Empty;
                }
            }

            return base.GetTitle();
        }

        /// <summary>
        /// Runs the base setup first and then adds each field name from the sent_email__v describe
        /// result to SelectFields. When no describe result is found, nothing is added.
        /// </summary>
        protected override void InitDataService()
        {
            base.InitDataService();

            var describe = MetadataProvider.GetDescribeObjectResult("sent_email__v", null);

            if (describe != null)
            {
                foreach (var field in describe.Fields)
                {
                    DataSvc.SelectFields.Add(field.Name);
                }
            }
        }
    }
}
