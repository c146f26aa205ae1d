/*
 * Wraps one contract line record and its product for display inside a parent VMContract. The
 * constructor ties the line to its contract and product, while InitInstance and InitContractLine
 * fill ContractLine for lines built in other ways. Row selection reports back to the parent
 * through RLSelectedLine, and the clone and delete commands edit the parent's ContractLines
 * directly, with delete also refreshing the parent's product search. GetLineOffset returns the
 * neighbouring line in that same list.
 */
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Manager;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Navigation.NavigationTree;
using SeltaVo.RecordLevelSecurity;
using SeltaVo.Settings;
using SeltaVo.SeltaVoData;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.Search;

namespace SeltaVo.ViewModel.Contracts
{
    public class VMContractLine : VMBase, IComparable<VMContractLine>
    {
        private bool _hasInvalidContractTimeframe;
        
        private RelayCommand _rlItemSelectedCommand;
        private bool _isInManipulation;
        private bool _isRLSelected;
        private bool _showDelete;
        private RelayCommand _cmdClone;
        private RelayCommand _cmdDelete;

        public VMContractLine()
        {
            SObjectName = "contract_line__v";
        }

        /// <summary>
        /// Model and ContractLine are the same record; Product comes from the "product__vr" parent
        /// reference and is null when that reference is missing or not an MProduct. Picklists load
        /// last, once record type and model are set.
        /// </summary>
        public VMContractLine(VMContract contract, MContractLine line)
            :base()
        {
            SObjectName = "contract_line__v";
            Parent = contract;
            VMState = contract.VMState;
            Product = line.GetParent("product__vr") as MProduct;
            Model = line;
            ContractLine = line;
            RecordTypeId = line.object_type__v;
            LoadPicklistValues();            
        }

        public VMContract Parent { get; set; }

        public MProduct Product { get; set; }

        public bool Cloned { get; set; }

        public MContractLine ContractLine { get; set; }

        public string TemplateLineReferenceId { get; set; }

        public bool HasInvalidContractTimeframe
        {
            get => _hasInvalidContractTimeframe;
            set
            {
                _hasInvalidContractTimeframe = value;
                // Raises the change notification on every assignment, even when the value is
                // unchanged.
                RaisePropertyChanged();
            }
        }

        protected override string ValidationErrorMsgLabel
        {
            get
            {
                // Prefixes validation messages with the product name, e.g. "Aspirin: ", and falls
                // back to the base label without a product.
                if (Product != null)
                    return Product.name__v + ": ";
                else
                    return base.ValidationErrorMsgLabel;
            }
        }


        #region IMasterDetailSlave Support

        public override CommunityToolkit.Mvvm.Input.RelayCommand RLItemSelectedCommand
        {
            get
            {
                if (_rlItemSelectedCommand == null)
                {
                    // The command can run only while IsInManipulation is false.
                    _rlItemSelectedCommand = new RelayCommand(SetRLSelected, CanSetRLSelected);
                }
                return _rlItemSelectedCommand;
            }
        }

        public bool IsInManipulation
        {
            get
            {
                return _isInManipulation;
            }

            set
            {
                if (_isInManipulation != value)
                {
                    _isInManipulation = value;
                    RaisePropertyChanged(nameof(IsInManipulation));
                }
            }
        }

        public override bool IsRLSelected
        {
            get
            {
                return _isRLSelected;
            }

            set
            {
                // Becoming selected registers this line as the parent's RLSelectedLine;
                // deselecting leaves the parent's reference as it is. Either change hides the
                // delete option.
                if (_isRLSelected != value)
                {
                    _isRLSelected = value;
                    if (_isRLSelected)
                    {
                        Parent.RLSelectedLine = this;
                    }
                    ShowDelete = false;
                    RaisePropertyChanged(nameof(IsRLSelected));
                }
            }
        }

        public bool ShowDelete
        {
            get
            {
                return _showDelete;
            }

            set
            {
                if(_showDelete != value)
                {
                    _showDelete = value;
                    RaisePropertyChanged(nameof(ShowDelete));
                }
            }
        }

        /// <summary>
        /// Clone Item command
        /// </summary>
        public RelayCommand Commandclone__v
        {
            get
            {
                if (_cmdClone == null)
                {
                    _cmdClone = new RelayCommand(() =>
                        {
                            // Creates a line of the same record type in the New state, copies the
                            // product reference, id and identifier into its record and inserts it
                            // right after this line; if this line is not in the list, IndexOf
                            // gives -1 and the clone goes first. The new line's ContractLine must
                            // already be set, as InitInstance does from Model.
                            VMContractLine newLine = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "contract_line__v", RecordTypeId, eObjectState.New) as VMContractLine;
                            newLine.Cloned = true;
                            newLine.Parent = Parent;
                            if (Product != null)
                            {
                                newLine.Product = Product;
                                newLine.ContractLine.References["product__vr"] = Product;
                                newLine.ContractLine.product__v = Product.id;
                                newLine.ContractLine.product_identifier__v = Product.product_identifier__v;
                            }
                            newLine.PostInitInstance();
                            Parent.ContractLines.Insert(Parent.ContractLines.IndexOf(this) + 1, newLine);
                        }
                    );
                }

                return _cmdClone;
            }
        }

        /// <summary>
        /// Delete Line command
        /// </summary>
        public RelayCommand CommandDelete
        {
            get
            {
                if (_cmdDelete == null)
                {
                    _cmdDelete = new RelayCommand(() =>
                        {
                            // The record is marked deleted and given the parent id rather than
                            // dropped, then removed from the list; refreshing the search lets the
                            // agreement line matched by its TemplateLineReferenceId appear as a
                            // hit again.
                            Model.IsDeleted = true;
                            Model.Parent_Id = Parent.Model.id;
                            Parent.ContractLines.Remove(this);
                            Parent.ProductSearch.UpdateHits();
                        }
                    );
                }
                return _cmdDelete;
            }
        }

        private void SetRLSelected()
        {
            IsRLSelected = true;
        }

        private bool CanSetRLSelected()
        {
            return !IsInManipulation;
        }
        #endregion // IMasterDetailSlave Support

        /// <summary>
        /// Compares this line to another by product.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(VMContractLine other)
        {
            // Ordering is delegated to the products, so this line's Product must be non-null.
            return Product.CompareTo(other.Product);
        }

        internal override void InitInstance(Dictionary<string, object> initParams)
        {
            base.InitInstance(initParams);
            if (Model != null)
            {
                // ContractLine becomes null when Model is not an MContractLine.
                ContractLine = Model as MContractLine;
            }
        }

        /// <summary>
        /// Only the sign of offset counts: zero or positive gives the next line, negative the
        /// previous, e.g. with three lines and this at index 1, offset -5 returns index 0. Returns
        /// null without a parent, with fewer than two lines, when this line is not in the list, or
        /// at either end.
        /// </summary>
        public VMContractLine GetLineOffset(int offset)
        {
            VMContractLine line = null;
            VMContract contract = Parent;
            if(contract != null)
            {
                int count = contract.ContractLines.Count();
                if(count > 1)
                {
                    int index = contract.ContractLines.IndexOf(this);
                    if (index >= 0)
                    {
                        if(offset >= 0)
                        {
                            if (index < count - 1)
                            {
                                line = contract.ContractLines[index + 1];
                            }
                        }
                        else
                        {
                            if(index > 0)
                            {
                                line = contract.ContractLines[index - 1];
                            }
                        }
                    }
                }
            }
            return line;
        }

        internal void InitContractLine()
        {
            // Starting from null means ContractLine stays null when there is no parent, the
            // contract is ContractNone, or no child of "contract_lines__vr" matches; otherwise the
            // first child accepted by ApplyToContractLine is used.
            ContractLine = null;
            if ((Parent == null) || (Parent.Contract == MContract.ContractNone))
                return;

            foreach (var item in Parent.Contract.GetChild("contract_lines__vr"))
            {
                var line = item as MContractLine;
                if (MContractExtensions.ApplyToContractLine(line, this))
                {
                    ContractLine = line;
                    break;
                }
            }
        }
    }
}
