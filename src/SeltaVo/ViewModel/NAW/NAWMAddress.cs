/*
 * Row view model for one address on the account detail page. It exposes the address, its selection
 * and primary flags, and a joined list of its type labels. Setting the selection passes this row
 * back to the owning detail view model so that view model can update the primary address.
 */
using System.Text;
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.View.Metadata.NAW;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.ViewModel.NAW
{
    public class NAWMAddress : TortenexObservableObject
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private bool _isSelected;
        private bool _isPrimary;
        public MAddress Address { get; set; }
        public string TitlePrimary { get; private set; }
        private VMNAWDetail _vmNAWDetail;

        public NAWMAddress(MAddress address, VMNAWDetail vmNAWDetail)
        {
            Address = address;
            _vmNAWDetail = vmNAWDetail;
            // The primary field's label comes from address__v metadata. TitlePrimary stays null
            // when that field is not defined.
            var primaryField = _metadataProvider.GetObjectField("primary_cda__v", "address__v", true);
            if (primaryField != null)
            {
                TitlePrimary = primaryField.Label;
            }
        }

        public bool IsSelected
        {
            get => _isSelected; set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
                // Every assignment, including false, notifies first and then tells the detail view
                // model about this row.
                if (_vmNAWDetail != null)
                {
                    _vmNAWDetail.SetPrimaryAddress(this);
                }
            }
        }

        public bool IsPrimary
        {
            get => _isPrimary;
            set => SetProperty(ref _isPrimary, value);
        }


        public bool IsSingleAddress { get; set; }

        public string AddressType
        {
            get
            {
                var sb = new StringBuilder();
                // Labels are joined with ", " in a fixed order: billing, business, home, mailing,
                // shipping. For example, business and mailing together give BusinessLabel, then ",
                // ", then MailingLabel. An address with no type flags gives an empty string, and
                // Address must not be null.
                if (Address.billing_cda__v)
                {
                    sb.Append(DescribeNAWDetailPage.BillingLabel);
                }
                if (Address.business_cda__v)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(DescribeNAWDetailPage.BusinessLabel);
                }
                if (Address.home_cda__v)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(DescribeNAWDetailPage.HomeLabel);
                }
                if (Address.mailing__v)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(DescribeNAWDetailPage.MailingLabel);
                }
                if (Address.shipping_cda__v)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(DescribeNAWDetailPage.ShippingLabel);
                }
                return sb.ToString();
            }
        }
    }
}
