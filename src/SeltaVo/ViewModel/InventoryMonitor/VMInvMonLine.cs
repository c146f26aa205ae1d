/*
 * View model for one inventory monitoring line. It wraps the model line and its product, holds UI
 * state such as section visibility, related-list selection and the delete button, and points back
 * to the parent VMInvMon whose InvMonLines list it sits in. Setting IsRLSelected to true pushes
 * the line into the parent's RLSelectedLine. The clone and delete commands edit the parent's
 * InvMonLines and its per-product line ranks. InitContractLine chooses a matching contract line,
 * and each change of that link or its timeframe flag rebuilds LineInformation. CompareTo orders
 * lines by the parent's active related-list sort, otherwise by the model line, otherwise by
 * product.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using Tortenex.CrmDesktop.Universal;

namespace SeltaVo.ViewModel.InventoryMonitor
{
    public class VMInvMonLine : VMBase, IComparable<VMInvMonLine>
    {
        public ObservableCollection<LineInfo> LineInformation { get; } = new ObservableCollection<LineInfo>();

        private bool _cloned;
        private Model.MContractLine _contractLine;
        private bool _hasInvalidContractTimeframe;
        private bool _IsSectionOpen = true;
        private double _BackGroundOpacity = 1;
        private RelayCommand _rlItemSelectedCommand;
        private bool _isInManipulation;
        private bool _isRLSelected;
        private bool _showDelete;
        private RelayCommand _cmdClone;
        private RelayCommand _cmdDelete;
        public VMInvMonLine() : base()
        {
            SObjectName = "inventory_monitoring_line__v";
        }

        /// <summary>
        /// Parent must be set before the model line is attached. The product comes from the line's
        /// product__vr reference, and the model's inventory_monitoring__vr reference is pointed at
        /// the parent's monitoring record.
        /// </summary>
        public VMInvMonLine(VMInvMon inv, Model.MInventoryMonitoringLine line) : base()
        {
            SObjectName = "inventory_monitoring_line__v";
            Parent = inv;
            VMState = inv.VMState;
            Product = line.GetParent("product__vr") as Model.MProduct;
            Model = line;
            InvMonLine = line;
            RecordTypeId = line.object_type__v;
            LoadPicklistValues();
            Model.References["inventory_monitoring__vr"] = inv.InvMon;
        }

        public VMInvMon Parent { get; set; }

        public Model.MInventoryMonitoringLine InvMonLine { get; set; }
        public Model.MProduct Product { get; set; }


        public bool Cloned
        {
            get { return _cloned; }
            set
            {
                if (_cloned != value)
                {
                    _cloned = value;
                    RaisePropertyChanged("Cloned");
                }
            }
        }

        /// <summary>
        /// No equality check: every assignment rebuilds LineInformation, and no property change is
        /// raised for ContractLine itself.
        /// </summary>
        public Model.MContractLine ContractLine
        {
            get
            {
                return _contractLine;
            }

            set
            {
                _contractLine = value;
                UpdateLineInfo();
            }
        }
        /// <summary>
        /// Shown only when a contract line is linked and its timeframe isn't flagged as invalid.
        /// ShowContractColor applies the same test.
        /// </summary>
        public bool ShowContractIcon => ContractLine != null && !HasInvalidContractTimeframe;
        /// <summary>
        /// Every assignment rebuilds LineInformation, because the contract entry depends on this
        /// flag.
        /// </summary>
        public bool HasInvalidContractTimeframe
        {
            get { return _hasInvalidContractTimeframe; }
            set
            {
                _hasInvalidContractTimeframe = value;
                UpdateLineInfo();
                RaisePropertyChanged("HasInvalidContractTimeframe");
            }
        }

        /// <summary>
        /// Prefixes validation messages with the product name and a colon, for example "Widget: ",
        /// and falls back to the base label when there is no product.
        /// </summary>
        protected override string ValidationErrorMsgLabel => Product is not null ? $"{Product.name__v}: " : base.ValidationErrorMsgLabel;

        public bool IsSectionOpen
        {
            get
            {
                return _IsSectionOpen;
            }

            set
            {
                if (_IsSectionOpen != value)
                {
                    _IsSectionOpen = value;
                    RaisePropertyChanged("IsSectionOpen");
                }
            }
        }

        public double BackGroundOpacity
        {
            get
            {
                return _BackGroundOpacity;
            }

            set
            {
                if (_BackGroundOpacity != value)
                {
                    _BackGroundOpacity = value;
                    RaisePropertyChanged("BackGroundOpacity");
                }
            }
        }

        public override RelayCommand RLItemSelectedCommand
        {
            get
            {
                if (_rlItemSelectedCommand == null)
                {
                    // The command can run only while the line isn't being manipulated.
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
                    RaisePropertyChanged("IsInManipulation");
                }

            }
        }
        /// <summary>
        /// Only a change to true writes the line into Parent.RLSelectedLine, so Parent must be set
        /// by then. A change to false leaves the parent's selection as it is. Both directions hide
        /// the delete button.
        /// </summary>
        public override bool IsRLSelected
        {
            get
            {
                return _isRLSelected;
            }
            set
            {
                if (_isRLSelected != value)
                {
                    _isRLSelected = value;
                    if (_isRLSelected)
                    {
                        Parent.RLSelectedLine = this;
                    }
                    ShowDelete = false;
                    RaisePropertyChanged("IsRLSelected");
                }
            }
        }

        public bool ShowDelete
        {
            get { return _showDelete; }
            set
            {
                if (_showDelete != value)
                {
                    _showDelete = value;
                    RaisePropertyChanged("ShowDelete");
                }
            }
        }

        public bool ShowContractColor
        {
            get
            {
                return ContractLine != null && !HasInvalidContractTimeframe;
            }
        }

        /// <summary>
        /// Builds a new line through the view model builder in the New state, copies the product
        /// data, and takes the next per-product line rank from the parent before PostInitInstance.
        /// The copy is inserted by sort order when a sort is active. Otherwise it goes right after
        /// this line, so a line at index 2 gets its copy at 3.
        /// </summary>
        public RelayCommand Commandclone__v
        {
            get
            {
                if (_cmdClone == null)
                {
                    _cmdClone = new RelayCommand(
                        () =>
                        {
                            VMInvMonLine v = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "inventory_monitoring_line__v", RecordTypeId, Metadata.eObjectState.New) as VMInvMonLine;
                            v.Cloned = true;
                            v.Parent = Parent;
                            if (Product != null)
                            {
                                v.Product = Product;
                                v.InvMonLine.References["product__vr"] = Product;
                                v.InvMonLine.product__v = Product.id;
                                v.InvMonLine.product_identifier__v = Product.product_identifier__v;

                                v.InvMonLine.inventory_monitoring__v = InvMonLine.inventory_monitoring__v;
                                v.InvMonLine.u_m__v = Product.sample_u_m__v;
                                v.InvMonLine.line_rank__v = Parent.GetNextLineCounter(Product.id);
                            }
                            v.PostInitInstance();
                            if (Parent.RelatedlistSortCmdParam != null)
                            {
                                // Equivalent to: the sort targets another object, or it has a
                                // non-empty sort field. CompareTo uses the same test.
                                if (Parent.RelatedlistSortCmdParam.SObjectName != "inventory_monitoring_line__v"
                                    || (Parent.RelatedlistSortCmdParam.SObjectName == "inventory_monitoring_line__v" && !String.IsNullOrEmpty(Parent.RelatedlistSortCmdParam.SortFieldName)))
                                {
                                    var item = v;
                                    Parent.InvMonLines.InsertByOrder(item);
                                    return;
                                }
                            }
                            Parent.InvMonLines.Insert(Parent.InvMonLines.IndexOf(this) + 1, v);
                        });
                }
                return _cmdClone;
            }
        }

        public RelayCommand CommandDelete
        {
            get
            {
                if (_cmdDelete == null)
                {
                    _cmdDelete = new RelayCommand(
                        () =>
                        {
                            // The model is flagged as deleted and given the parent id before the
                            // line leaves the list. If this line isn't a clone and the next line
                            // is a clone of the same product, that clone loses its Cloned flag.
                            // For example, deleting A from [A, A'] turns A' into a normal line.
                            // Ranks for the product are rebuilt, and the product search hits are
                            // then refreshed.
                            Model.IsDeleted = true;
                            Model.Parent_Id = Parent.Model.id;
                            if (!Cloned)
                            {
                                int id = Parent.InvMonLines.IndexOf(this);
                                if (id + 1 < Parent.InvMonLines.Count && Parent.InvMonLines[id + 1].Product?.id == Product?.id && Parent.InvMonLines[id + 1].Cloned)
                                {
                                    Parent.InvMonLines[id + 1].Cloned = false;
                                }
                            }
                            Parent.InvMonLines.Remove(this);
                            if (Product != null)
                            {
                                Parent.RebuildLineRank(Product.id, true);
                            }

                            Parent.ProductSearch.UpdateHits();
                        });
                }
                return _cmdDelete;
            }
        }

        /// <summary>
        /// Leaves LineInformation empty unless the contract icon applies. In that case it holds a
        /// single Contract entry that shows the parent contract's name.
        /// </summary>
        private void UpdateLineInfo()
        {
            LineInformation.Clear();

            if (ShowContractIcon)
            {
                LineInformation.Add(new LineInfo
                {
                    LineInfoType = LineInfoType.Contract,
                    Message = Parent.Contract.name__v
                });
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

        /// <summary>
        /// Keeps the model's product id, unit, identifier and product reference in step with
        /// Product. The contract link isn't re-evaluated here.
        /// </summary>
        public void UpdateProduct(Model.MProduct product)
        {
            InvMonLine.product__v = product.id;
            InvMonLine.u_m__v = product.sample_u_m__v;
            InvMonLine.product_identifier__v = product.product_identifier__v;
            InvMonLine.References["product__vr"] = product;
            Product = product;
        }

        /// <summary>
        /// With an active sort, a RelatedListComparer is built for each call using the parent's
        /// sort field, direction and reference field. Without one, the model lines' own ordering
        /// decides. Product order is the last fallback.
        /// </summary>
        public int CompareTo(VMInvMonLine other)
        {
            if (Parent.RelatedlistSortCmdParam != null)
            {
                if (Parent.RelatedlistSortCmdParam.SObjectName != "inventory_monitoring_line__v"
                    || (Parent.RelatedlistSortCmdParam.SObjectName == "inventory_monitoring_line__v" && !String.IsNullOrEmpty(Parent.RelatedlistSortCmdParam.SortFieldName)))
                {
                    return new View.Controls.RelatedListComparer(
                        SeltaVo.Model.SObjectBuilder.GetModelType(Parent.RelatedlistSortCmdParam.SObjectName),
                        Parent.RelatedlistSortCmdParam.SortFieldName,
                        Parent.RelatedlistSortCmdParam.Ascending,
                        Parent.RelatedlistSortCmdParam.RefFieldName)
                        .Compare(Model, other.Model);
                }
            }
            if (Model != null && Model is SeltaVo.Model.MInventoryMonitoringLine)
            {
                return (Model as Model.MInventoryMonitoringLine).CompareTo((other.Model as Model.MInventoryMonitoringLine));
            }
            return (Product.CompareTo(other.Product));
        }

        /// <summary>
        /// After base initialisation, InvMonLine follows Model. It is left unchanged when Model is
        /// null, and the as-cast makes it null when Model is another type.
        /// </summary>
        internal override void InitInstance(Dictionary<string, object> initParams)
        {
            base.InitInstance(initParams);

            if (Model != null)
            {
                InvMonLine = (Model as Model.MInventoryMonitoringLine);
            }
        }

        /// <summary>
        /// Only the sign of offset matters: 0 or any positive value gives the next line, and any
        /// negative value gives the previous one. For example, offset 5 from index 2 returns index
        /// 3. The result is null with no parent, with fewer than two lines, when this line isn't in
        /// the list, or at either end.
        /// </summary>
        public VMInvMonLine GetLineOffset(int offset)
        {
            VMInvMonLine nextLine = null;
            var inv = Parent;
            if (inv != null)
            {
                var count = inv.InvMonLines.Count();
                if (count > 1)
                {
                    var currentIndex = inv.InvMonLines.IndexOf(this);
                    if (currentIndex >= 0)
                    {
                        if (offset >= 0)
                        {
                            if (currentIndex < count - 1)
                            {
                                nextLine = inv.InvMonLines[currentIndex + 1];
                            }
                        }
                        else
                        {
                            if (currentIndex > 0)
                            {
                                nextLine = inv.InvMonLines[currentIndex - 1];
                            }
                        }
                    }
                }
            }
            return nextLine;
        }

        /// <summary>
        /// Clears the link first, so no earlier contract line survives a failed match. Among the
        /// contract lines that apply to this line, it takes the first with a product and a valid
        /// timeframe for the monitoring date. Failing that, it takes the first with any valid
        /// timeframe, and failing that, the first that applies.
        /// </summary>
        internal void InitContractLine()
        {
            ContractLine = null;

            if (Parent == null || Parent.Contract == SeltaVo.Model.MContract.ContractNone)
                return;

            var contractLines = Parent.Contract.GetChild("contract_lines__vr").Cast<Model.MContractLine>().ToList()
                .Where(x => SeltaVo.Model.MContractExtensions.ApplyToInventoryLine(x, this)).ToList();

            if (contractLines.Count() == 0)
                return;

            var contractLine1 = contractLines.FirstOrDefault(x =>
                !String.IsNullOrEmpty(x.product__v) && Repository.RepoContract.HasValidContractLineTimeframe(x, this.Parent.Contract, this.Parent.InvMon.inventory_monitoring_date__v));

            if (contractLine1 is not null)
            {
                ContractLine = contractLine1;
                return;
            }

            var contractLine2 = contractLines.FirstOrDefault(x => Repository.RepoContract.HasValidContractLineTimeframe(x, this.Parent.Contract, this.Parent.InvMon.inventory_monitoring_date__v));

            if (contractLine2 is not null)
            {
                ContractLine = contractLine2;
                return;
            }

            ContractLine = contractLines[0];
        }

        /// <summary>
        /// Gives no background brush of its own for this line type.
        /// </summary>
        internal override Microsoft.UI.Xaml.Media.Brush GetBackgroundColor()
        {
            return null;
        }
    }
}
