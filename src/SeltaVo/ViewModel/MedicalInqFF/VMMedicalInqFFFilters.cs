/*
 * Backs the fulfillment list's filter dropdown: it offers localized "Open" and "All" entries,
 * tracks the selected entry and passes Apply through to the list's CommandApply.
 */
using System.Collections.Generic;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.MedicalInqFF
{
    public class VMMedicalInqFFFilters : TortenexObservableObject
    {
        private VMMedicalInqFFList _vmMedicalInqFFList;

        public System.Windows.Input.ICommand ApplyCommand
        {
            // VmMedicalInqFFList must be assigned before this getter is read.
            get { return this.VmMedicalInqFFList.CommandApply; }
        }

        private List<string> _availableConditions;

        public VMMedicalInqFFList VmMedicalInqFFList
        {
            get { return _vmMedicalInqFFList; }
            set { _vmMedicalInqFFList = value; }
        }
        public List<string> AvailableConditions
        {
            get { return (_availableConditions); }
        }

        private string _selectedFilter;

        private string _messageMIFOpen = MessageManager.getMessageCatalogWithDefault("MI_FULFILLMENT_FILTER_OPEN", MessageCatalogConstants.MSG_CAT_MEDICALINQUIRY, "Open");
        private string _messageMIFAll = MessageManager.getMessageCatalogWithDefault("MI_FULFILLMENT_FILTER_ALL", MessageCatalogConstants.MSG_CAT_MEDICALINQUIRY, "All");

        public VMMedicalInqFFFilters()
        {
            // The entries are added in a fixed order, Open first and then All. Each text comes
            // from the message catalog and falls back to the English default.
            _availableConditions = new List<string>();
            //sets values of the message in the dropdown
            _availableConditions.Add(_messageMIFOpen);
            _availableConditions.Add(_messageMIFAll);
        }
        public string SelectedFilter
        {
            get
            {
                return _selectedFilter;
            }
            set
            {
                // Change notification is raised only for a different value. SelectedFilter starts
                // as null until a value is set.
                if (_selectedFilter != value)
                {
                    _selectedFilter = value;
                    RaisePropertyChanged("SelectedFilter");
                }
            }
        }
    }
}
