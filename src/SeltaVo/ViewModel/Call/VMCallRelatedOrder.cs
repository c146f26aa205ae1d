/*
 * Holds the display values for one order related to a call. Each property raises its own change
 * notification through SetProperty. The four label setters also raise SubTitle, which is rebuilt
 * on every read from the object type label and the non-blank status, campaign and contract labels.
 * The ID, title, status and flag properties do not affect SubTitle.
 */
using SeltaVo.Model;
using SeltaVo.Settings;


namespace SeltaVo.ViewModel.Call
{
    public class VMCallRelatedOrder : TortenexObservableObject
    {
        private string _orderId;
        public string OrderId { 
            get => _orderId;
            set => SetProperty(ref _orderId, value);
        }

        private string _objectTypeId;
        public string ObjectTypeId { 
            get => _objectTypeId;
            set => SetProperty(ref _objectTypeId, value);
        }

        private string _objectTypeLabel;
        public string ObjectTypeLabel { 
            get => _objectTypeLabel;
            set{
                SetProperty(ref _objectTypeLabel, value);
                // SubTitle is raised even when SetProperty finds the value unchanged, because its
                // result is not checked.
                RaisePropertyChanged("SubTitle");
            }
        }

        private string _contractLabel;
        public string ContractLabel { 
            get => _contractLabel;
            set{
                SetProperty(ref _contractLabel, value);
                RaisePropertyChanged("SubTitle");
            }
        }

        private string _contractId;
        public string ContractId { 
            get => _contractId;
            set => SetProperty(ref _contractId, value);
        }

        private string _campaignLabel;
        public string CampaignLabel { 
            get => _campaignLabel;
            set{
                SetProperty(ref _campaignLabel, value);
                RaisePropertyChanged("SubTitle");
            }
        }

        private string _campaignId;
        public string CampaignId { 
            get => _campaignId;
            set => SetProperty(ref _campaignId, value); 
        }

        private string _title;
        public string Title {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private bool _isFirst;
        public bool IsFirst {
            get => _isFirst;
            set => SetProperty(ref _isFirst, value);
        }


        private bool _isLocked;
        public bool IsLocked {
            get => _isLocked;
            set => SetProperty(ref _isLocked, value);
        }

        private string _statusLabel;
        public string StatusLabel {
            get => _statusLabel;
            set{ 
                SetProperty(ref _statusLabel, value);
                RaisePropertyChanged("SubTitle");
            }
        }

        private string _status;
        public string Status {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public string SubTitle {
            get {
                // Parts are joined with " / " in a fixed order. For example, type "Sales", status
                // "Draft", a blank campaign and contract "C-1" give "Sales / Draft / C-1". A null
                // type label with status "Draft" gives " / Draft", since concatenation treats null
                // as empty.
                string result = ObjectTypeLabel;

                if (!string.IsNullOrWhiteSpace(StatusLabel)) {
                    result = result + " / " + StatusLabel;
                }

                if(!string.IsNullOrWhiteSpace(CampaignLabel)) {
                    result = result + " / " + CampaignLabel;
                }

                if(!string.IsNullOrWhiteSpace(ContractLabel)) {
                    result = result + " / " + ContractLabel;
                }

                return result;
            }
        }
    }
}
