/*
 * One row of an account result list, pairing display values with their AccountRow and the chosen
 * tsf and address sub-rows. Only IsSelected raises PropertyChanged. Each label property looks up
 * text from the message catalog on every read, passing a default text along. ViewHierarchyLabel is
 * static and shared by every row.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SeltaVo.Sync;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel
{
    public class ResultRow : INotifyPropertyChanged
    {
        private List<string> data;
        private AccountRow row;
        private SubRow tsfRow;
        private SubRow addrRow;
        private string accountId;
        private bool isSelected = false;
        private static string viewHierarchyLabel = "";

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when at least one handler is attached.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        public string RecordCall
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("RECORD_CALL", "TABLET", "Record a Call");
            }
        }

        public string ScheduleCalls
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("SCHEDULE_CALLS", "TABLET", "Schedule Calls");
            }
        }

        public string AddToList
        {
            get
            {
                // Unlike the other labels, this one reads the common catalog rather than "TABLET".
                return MessageManager.getMessageCatalogWithDefault("ADD_TO_LIST", MessageCatalogConstants.MSG_CAT_COMMON, "Add to List");
            }
        }

        public string RemoveFromList
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("REMOVE_FROM_LIST", "TABLET", "Remove from List");
            }
        }

        /// <summary>
        /// row must not be null, since its Id is read here. The id is copied once, so later changes
        /// to row.Id do not reach AccountId.
        /// </summary>
        public ResultRow(List<string> data, AccountRow row, SubRow tsfRow, SubRow addrRow)
        {
            this.data = data;
            this.row = row;
            this.tsfRow = tsfRow;
            this.addrRow = addrRow;
            this.accountId = row.Id;
        }

        public List<string> Data
        {
            get
            {
                return data;
            }
        }

        public string AccountId
        {
            get
            {
                return accountId;
            }
        }

        /// <summary>
        /// Setting this changes the label for all rows at once, as it is a static field.
        /// </summary>
        public static string ViewHierarchyLabel
        {
            get => viewHierarchyLabel; set => viewHierarchyLabel = value;
        }

        public AccountRow Row
        {
            get
            {
                return row;
            }
        }

        public SubRow TsfRow
        {
            get
            {
                return tsfRow;
            }
        }

        public SubRow AddrRow
        {
            get
            {
                return addrRow;
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }

            // Raises PropertyChanged even when the value did not change.
            set
            {
                isSelected = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsSelected"));
            }
        }

        public ResultRow This
        {
            get
            {
                return this;
            }
        }
    }
}
