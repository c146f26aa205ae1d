/*
 * Loads one account's stakeholder preference records of one object type and turns them into rows
 * for a five-cell rating display. The two-argument constructor stores the account and object type
 * ids and runs Initialize at once. Initialize queries stakeholder_preference__v, keeps rows with a
 * non-zero value sorted by title, and sets BlockTitle to the object type's label. The
 * parameterless constructor leaves everything empty. Each StakeHolderRowData row paints its first
 * N cells with the ColorV brush, where N is the row's value, and the rest with ColorDefault.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using SeltaVo.ViewModel;
using SeltaVo.Repository;
using SeltaVo.Utils;
using SeltaVo.Model;
using Microsoft.UI.Xaml.Media;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using CommonServiceLocator;

namespace SeltaVo.ViewModel.Suggestions
{
    public class VMStakeHolderPreferences : TortenexObservableObject
    {
        /// <summary>
        /// Resolved while the fields initialize, before either constructor body runs, so the
        /// service locator must be ready before any instance is created.
        /// </summary>
        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private ObservableCollection<StakeHolderRowData> _rowData = new ObservableCollection<StakeHolderRowData>();
        public ObservableCollection<StakeHolderRowData> RowData
        {
            get { return _rowData; }
            set
            {
                _rowData = value;
                RaisePropertyChanged("RowData");
            }
        }

        private string _accountId;
        private string _recordTypeId;

        private string _blockTitle;
        public string BlockTitle
        {
            get { return _blockTitle; }
            set
            {
                _blockTitle = value;
                RaisePropertyChanged("BlockTitle");
            }
        }

        public VMStakeHolderPreferences(string accountId, string recordTypeId)
        {
            _accountId = accountId;
            _recordTypeId = recordTypeId;
            Initialize();
        }

        public VMStakeHolderPreferences()
        {

        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped. Reversing the order would double the
        /// backslash just added in front of each quote. Example: O'Neil becomes O\'Neil. A null
        /// input stays null.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        private void Initialize()
        {

            var repo = DataServiceFactory.GetInstance();
            repo.ObjectName = "stakeholder_preference__v";
            repo.SelectFields = _metadataProvider.GetQueryFields("stakeholder_preference__v");
            // Both ids go inside single quotes after escaping, which limits the query to this
            // account and this object type.
            repo.WhereClause = $"account__v ='{EscapeQueryValue(_accountId)}' and object_type__v = '{EscapeQueryValue(_recordTypeId)}'";
            repo.Execute(true);

            var stakeHolderValues = new ObservableCollection<StakeHolderRowData>();
            foreach (var sObject in repo.GetSObjects())
            {
                var stakeHolderPreferences = (MStakeholderPreference)sObject;
                // Zero values are dropped. Any other value is kept, and one below 1 would light no
                // cell.
                if (stakeHolderPreferences.value__v != 0)
                {
                    var stakeHolderSetValue = new StakeHolderRowData();
                    stakeHolderSetValue.StakeHolderTitle = stakeHolderPreferences.title__v;
                    stakeHolderSetValue.StakeHolderValue = stakeHolderPreferences.value__v;
                    stakeHolderValues.Add(stakeHolderSetValue);
                }
            }

            // With no non-zero rows, RowData stays empty, BlockTitle is not set and the metadata
            // lookup is skipped.
            if (stakeHolderValues.Count == 0)
            {
                return;
            }


            // Rows are added to the existing bound collection in title order, using the default
            // string comparer.
            foreach (var item in stakeHolderValues.OrderBy(x => x.StakeHolderTitle))
            {
                RowData.Add(item);
            }

            // The block heading is the label of the object type looked up by the id used in the
            // query.
            var recordType = _metadataProvider.GetObjectTypeById(_recordTypeId, "stakeholder_preference__v", ObjectTypeFilter.Get);
            BlockTitle = recordType.Label;
        }

        /// <summary>
        /// One preference row: a title, an integer value, and five cell brushes whose colors follow
        /// from that value.
        /// </summary>
        public class StakeHolderRowData : TortenexObservableObject
        {
            private string _stakeHolderTitle;
            public string StakeHolderTitle
            {
                get { return _stakeHolderTitle; }
                set
                {
                    _stakeHolderTitle = value;
                    RaisePropertyChanged("StakeHolderTitle");
                }
            }

            private int _stakeHolderValue;
            public int StakeHolderValue
            {
                get { return _stakeHolderValue; }
                set
                {
                    _stakeHolderValue = value;
                    RaisePropertyChanged("StakeHolderValue");
                }
            }

            /// <summary>
            /// Cell size starts at 40 by 8, and nothing in this file changes it.
            /// </summary>
            private double _cellWidth = 40;
            public double CellWidth
            {
                get { return _cellWidth; }
                set
                {
                    _cellWidth = value;
                    RaisePropertyChanged("CellWidth");
                }
            }

            private double _cellHeight = 8;
            public double CellHeight
            {
                get { return _cellHeight; }
                set
                {
                    _cellHeight = value;
                    RaisePropertyChanged("CellHeight");
                }
            }

            private SolidColorBrush _cellColor1 = Microsoft.UI.Xaml.Application.Current.Resources["ColorDefault"] as SolidColorBrush;
            public SolidColorBrush CellColor1
            {
                get
                {
                    // Each getter looks the brush up in application resources when it is read; the
                    // as cast gives null if the resource is not a SolidColorBrush. This cell is
                    // lit for values of 1 or more. Example: a value of 3 lights cells 1 to 3, and
                    // cells 4 and 5 keep ColorDefault.
                    if (1 <= this.StakeHolderValue)

                        return Microsoft.UI.Xaml.Application.Current.Resources["ColorV"] as SolidColorBrush;

                    return Microsoft.UI.Xaml.Application.Current.Resources["ColorDefault"] as SolidColorBrush;
                }
                set
                {
                    _cellColor1 = value;
                    RaisePropertyChanged("CellColor1");
                }
            }

            private SolidColorBrush _cellColor2 = Microsoft.UI.Xaml.Application.Current.Resources["ColorDefault"] as SolidColorBrush;
            public SolidColorBrush CellColor2
            {
                get
                {
                    // Lit for values of 2 or more.
                    if (2 <= this.StakeHolderValue)

                        return Microsoft.UI.Xaml.Application.Current.Resources["ColorV"] as SolidColorBrush;

                    return Microsoft.UI.Xaml.Application.Current.Resources["ColorDefault"] as SolidColorBrush;
                }
                set
                {
                    _cellColor2 = value;
                    RaisePropertyChanged("CellColor2");
                }
            }

            private SolidColorBrush _cellColor3 = Microsoft.UI.Xaml.Application.Current.Resources["ColorDefault"] as SolidColorBrush;
            public SolidColorBrush CellColor3
            {
                get
                {
                    // Lit for values of 3 or more.
                    if (3 <= this.StakeHolderValue)
                        return Microsoft.UI.Xaml.Application.Current.Resources["ColorV"] as SolidColorBrush;

                    return Microsoft.UI.Xaml.Application.Current.Resources["ColorDefault"] as SolidColorBrush;
                }
                set
                {
                    _cellColor3 = value;
                    RaisePropertyChanged("CellColor3");
                }
            }

            private SolidColorBrush _cellColor4 = Microsoft.UI.Xaml.Application.Current.Resources["ColorDefault"] as SolidColorBrush;
            public SolidColorBrush CellColor4
            {
                get
                {
                    // Lit for values of 4 or more.
                    if (4 <= this.StakeHolderValue)
                        return Microsoft.UI.Xaml.Application.Current.Resources["ColorV"] as SolidColorBrush;

                    return Microsoft.UI.Xaml.Application.Current.Resources["ColorDefault"] as SolidColorBrush;
                }
                set
                {
                    _cellColor4 = value;
                    RaisePropertyChanged("CellColor4");
                }
            }

            private SolidColorBrush _cellColor5 = Microsoft.UI.Xaml.Application.Current.Resources["ColorDefault"] as SolidColorBrush;
            public SolidColorBrush CellColor5
            {
                get
                {
                    // Lit only for values of 5 or more, so this is the last cell to turn on.
                    if (5 <= this.StakeHolderValue)
                        return Microsoft.UI.Xaml.Application.Current.Resources["ColorV"] as SolidColorBrush;

                    return Microsoft.UI.Xaml.Application.Current.Resources["ColorDefault"] as SolidColorBrush;
                }
                set
                {
                    _cellColor5 = value;
                    RaisePropertyChanged("CellColor5");
                }
            }
        }
    }
}
