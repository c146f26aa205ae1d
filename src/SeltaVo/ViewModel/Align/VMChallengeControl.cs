/*
 * Backs the popup where a user picks reasons for challenging a territory assignment or another
 * challengeable item. On construction it loads the reason picklist from the territory detail,
 * moves the other__aln entry to the end, and preselects the reasons already stored on the
 * challenged object. A second popup collects free text for other__aln, and its save copies that
 * text onto the other__aln reason. Saving the challenge writes the selected reasons back onto the
 * challenged object, marks it dirty and asks the detail to recount challenges.
 */
using SeltaVo.Model.Align;
using SeltaVo.Settings;
using SeltaVo.Sync.Align;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;

namespace SeltaVo.ViewModel.Align
{
    public class VMChallengeControl : TortenexObservableObject
    {
        private bool _displayChallengePopup;
        public bool DisplayChallengePopup
        {
            get => _displayChallengePopup;
            set { _displayChallengePopup = value; RaisePropertyChanged("DisplayChallengePopup"); }
        }

        private string _title;
        public string Title => _title;

        private string _titleSubText1;
        public string TitleSubText1 => _titleSubText1;

        private string _otherHelpMessage;
        public string OtherHelpMessage => _otherHelpMessage;

        private bool _displayPopupOther;
        public bool DisplayPopupOther
        {
            get
            {
                return _displayPopupOther;
            }

            set
            {
                _displayPopupOther = value;
                RaisePropertyChanged("DisplayPopupOther");
            }
        }

        private string _otherComments;

        public string OtherComments
        {
            get => _otherComments;
            set
            {
                _otherComments = value; RaisePropertyChanged("OtherComments");
            }
        }

        private string _otherTitle;
        public string OtherTitle => _otherTitle;

        private ObservableCollection<ChallengeReason> _requestReasons;

        public ObservableCollection<ChallengeReason> RequestReasons
        {
            get
            {
                if (_requestReasons == null)
                {
                    _requestReasons = new ObservableCollection<ChallengeReason>();

                }
                return _requestReasons;
            }
        }

        private ObservableCollection<ChallengeReason> _selectedReasons = new ObservableCollection<ChallengeReason>();
        public ObservableCollection<ChallengeReason> SelectedReasons => _selectedReasons;
        private VMTerritoryDetail _vmTerritoryDetail;
        private IChallengableObject _challengedObj;

        public VMChallengeControl()
        {

        }
        /// <summary>
        /// The title names the entity and the current territory. Add and Override ask for removal,
        /// Drop asks to keep, and any other type leaves the title null. detail must not be null,
        /// since its reason list is always read in InitChangeReasons.
        /// </summary>
        public VMChallengeControl(VMTerritoryDetail detail, IChallengableObject challengeObj)
        {
            if (challengeObj != null)
            {
                if (challengeObj.CLType == ChallengeType.Add || challengeObj.CLType == ChallengeType.Override)
                {
                    _title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_CHALLENGE_ADD,
                      MessageCatalogConstants.MSG_CAT_ALIGN, "Request to remove {0} from territory {1}", challengeObj.EntityName, detail.CurrentTerritory.name__v);

                }
                else if (challengeObj.CLType == ChallengeType.Drop)
                {
                    _title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_CHALLENGE_DROP,
                      MessageCatalogConstants.MSG_CAT_ALIGN, "Request to keep {0} in territory {1}", challengeObj.EntityName, detail.CurrentTerritory.name__v);
                }
                _titleSubText1 = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_CHALLENGE_HELP,
                      MessageCatalogConstants.MSG_CAT_ALIGN, "Please provide at least one reason for challenging this assignment. This request may be subject to management approval.");
                // This must be set before InitChangeReasons runs, because it is passed to
                // GetReasons there.
                _isAssignment = challengeObj is MTerritoryAssignment;
            }

            _otherHelpMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_CHALLENGE_OTHER_HELP,
                                                  MessageCatalogConstants.MSG_CAT_ALIGN, "Please describe the reason for challenging this assignment");
            _vmTerritoryDetail = detail;
            _challengedObj = challengeObj;
            InitChangeReasons();
        }

        private bool _isAssignment;
        /// <summary>
        /// Example: picklist a, other__aln, b, with b already on the object, gives RequestReasons
        /// a, b, other__aln and SelectedReasons b. Selected items are the newly built reasons from
        /// this loop, matched to the stored ones by Name.
        /// </summary>
        private void InitChangeReasons()
        {
            RequestReasons.Clear();
            SelectedReasons.Clear();

            var challengeReasons = _vmTerritoryDetail.GetReasons(_isAssignment);
            // A null picklist leaves both lists empty.
            if (challengeReasons == null)
                return;

            ChallengeReason otherReason = null;

            foreach (PicklistEntry entry in challengeReasons)
            {
                var challengeReason = new ChallengeReason(entry.name, entry.label, "");
                if (challengeReason.Name == "other__aln")
                {
                    otherReason = challengeReason;
                    _otherTitle = otherReason.Label;
                }
                else
                    RequestReasons.Add(challengeReason);


                // With a null challenged object nothing is preselected.
                var selectedReason = _challengedObj?.ChallengeReasons.FirstOrDefault(x => x.Name == entry.name);
                if (selectedReason != null)
                {
                    if (challengeReason.Name == "other__aln")
                    {
                        // The stored free text goes both onto the new reason and into
                        // OtherComments, so the other popup opens showing the earlier text.
                        challengeReason.OtherComments = selectedReason.OtherComments;
                        OtherComments = selectedReason.OtherComments;
                    }
                    SelectedReasons.Add(challengeReason);
                }
            }

            if (otherReason != null)
                RequestReasons.Add(otherReason);
        }

        /// <summary>
        /// Picking other__aln opens the free-text popup; any other selection does nothing here.
        /// </summary>
        internal void ListSelectionChanged(ChallengeReason reason)
        {
            if (reason.Name == "other__aln")
                DisplayPopupOther = true;
        }

        public void Close()
        {
            DisplayChallengePopup = false;
        }
        private RelayCommand _cancelCommand;
        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(OnCancelBtnTapped));
            }
        }

        private RelayCommand _saveCommand;

        public RelayCommand SaveCommand
        {
            get
            {
                return _saveCommand ?? (_saveCommand = new RelayCommand(OnSaveBtnTapped));
            }
        }

        /// <summary>
        /// Once feedback for the current territory is complete, the challenge can no longer be
        /// saved. The value is computed on each read and raises no change notification.
        /// </summary>
        public bool CanSaveChallenge => !_vmTerritoryDetail.CurrentTerritory.IsFeedbackComplete;

        private void OnCancelBtnTapped()
        {

            Close();
        }

        /// <summary>
        /// The object's reasons are replaced, not merged, and Challenged follows whether any reason
        /// is selected. IsDirty is set even when the selection did not change.
        /// </summary>
        private void OnSaveBtnTapped()
        {
            //update the model object with the reason
            _challengedObj.IsDirty = true;
            _challengedObj.ChallengeReasons.Clear();
            if (SelectedReasons.Count > 0)
            {
                _challengedObj.Challenged = true;
                foreach (ChallengeReason item in SelectedReasons)
                {
                    _challengedObj.ChallengeReasons.Add(item);
                }
            }
            else
                _challengedObj.Challenged = false;

            // The detail recounts only after the object's reasons and Challenged flag are updated.
            _vmTerritoryDetail.UpdateChallengedCount();

            Close();

        }

        private RelayCommand _othercancelCommand;
        /// <summary>
        /// Closing the other popup keeps the typed text in OtherComments but does not copy it onto
        /// the reason.
        /// </summary>
        public RelayCommand OtherCancelCommand => _othercancelCommand ?? (_othercancelCommand = new RelayCommand(() =>
        {
            DisplayPopupOther = false;
        }));

        private RelayCommand _otherSaveCommand;
        public RelayCommand OtherSaveCommand => _otherSaveCommand ?? (_otherSaveCommand = new RelayCommand(() =>
        {
            DisplayPopupOther = false;
            saveComments();
        }));

        /// <summary>
        /// Copies OtherComments onto the other__aln entry in RequestReasons. With no such entry,
        /// the text stays only in OtherComments.
        /// </summary>
        private void saveComments()
        {
            var otherCommenttObj = RequestReasons.FirstOrDefault(x => x.Name == "other__aln");
            if (otherCommenttObj != null)
                otherCommenttObj.OtherComments = OtherComments;
        }
    }
}
