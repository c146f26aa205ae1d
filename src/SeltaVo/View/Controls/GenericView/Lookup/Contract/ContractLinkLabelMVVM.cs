/*
 * Builds the lookup for contract references. When the record being edited is a contract, contract
 * line or contract partner, candidates are limited to contracts not flagged as template or
 * agreement. They are also limited to the contract object type whose API name matches the parent
 * record's own object type. GetVMLookup owns the single VMLookup instance: it cleans up the
 * previous one, creates a new one, builds the where clause and then initializes it with the
 * columns from GetLookupItems. GetLookupItems reads the new instance's object name, so it may run
 * only after `_lookupVM` is assigned.
 */
using CommonServiceLocator;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.View.Controls.GenericView.Lookup.Contract
{
    public class ContractLinkLabelMVVM : TortenexLinkLabelMVVM
    {
        /// <summary>
        /// Resolved from the service locator once per instance, when the instance is created.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        public ContractLinkLabelMVVM(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        protected override VMLookup GetVMLookup(string sobjName, string initialFilter = null)
        {
            // The previous lookup view model is cleaned up before it is replaced, so each call
            // leaves only one live instance held by this label.
            if (_lookupVM != null)
            {
                _lookupVM.Cleanup();
            }

            var vm = GetDataContext();

            // Assigned before Initialize below, because GetLookupItems reads
            // `_lookupVM.SObjectName` to pick the status column.
            _lookupVM = new VMLookup(sobjName, vm.Model, VMField.DescribeControl.GetFieldName(), GetControllingFieldPredicate(sobjName));

            // Starts from this class's WhereClause (the template/agreement filter or the base
            // clause); the object-type predicate is added to it.
            var whereClause = WhereClause();
            if (vm.Model.SObjName == "contract__v" || vm.Model.SObjName == "contract_line__v" || vm.Model.SObjName == "contract_partner__v")
            {
                SObject objectType;
                // TryGetValue leaves objectType null when the parent has no object-type reference,
                // which skips the object-type filter.
                vm.Model.References.TryGetValue(Model.MContract.Names.object_type, out objectType);

                if (objectType != null)
                {
                    // Two-step mapping: the parent's object-type id becomes an API name on the
                    // parent object, and that API name becomes the id of the contract__v object
                    // type. For example, a contract line whose type API name is "X" only offers
                    // contracts of type "X".
                    string objectTypeName = _metadataProvider.GetObjectTypeApiNameById(objectType.id, vm.Model.SObjName, ObjectTypeFilter.None);

                    // `?.Id` yields null when no contract object type matches, and the empty check
                    // below then leaves the where clause unchanged.
                    string contractObjectTypeId = _metadataProvider.GetObjectTypeByApiName(objectTypeName ?? string.Empty, "contract__v", ObjectTypeFilter.None)?.Id;
                    if (!string.IsNullOrEmpty(contractObjectTypeId))
                    {
                        if (string.IsNullOrEmpty(whereClause))
                        {
                            // Single quotes in the id are doubled so the value stays inside the
                            // quoted literal; an id a'b becomes 'a''b'.
                            whereClause = string.Format("object_type__v = '{0}'", contractObjectTypeId.Replace("'", "''"));
                        }
                        else
                        {
                            // With an existing clause C the result is "C AND object_type__v =
                            // '<id>'".
                            whereClause += string.Format(" AND object_type__v = '{0}'", contractObjectTypeId.Replace("'", "''"));
                        }
                    }
                }
            }

            _lookupVM.Initialize(GetLookupItems(), whereClause, initialFilter);

            return _lookupVM;
        }

        /// <summary>
        /// For contract-family parents, excludes records flagged as template or agreement. Only
        /// flags whose fields exist on contract__v in metadata are tested, and the result replaces
        /// the base clause rather than being combined with it.
        /// </summary>
        protected override string WhereClause()
        {
            var vm = GetDataContext();
            if (vm == null)
            {
                return base.WhereClause();
            }

            if (vm.Model.SObjName == "contract__v" || vm.Model.SObjName == "contract_line__v" || vm.Model.SObjName == "contract_partner__v")
            {
                var templateField = _metadataProvider.GetObjectField(Model.MContract.Names.template, "contract__v", true);
                var agreementField = _metadataProvider.GetObjectField(Model.MContract.Names.agreement, "contract__v", true);

                if (templateField != null && agreementField != null)
                {
                    // Both flag fields exist, so both must be false.
                    return $"{Model.MContract.Names.template} = 'false' AND {Model.MContract.Names.agreement} = 'false'";
                }
                else if (templateField != null)
                {
                    return $"{Model.MContract.Names.template} = 'false'";
                }
                else if (agreementField != null)
                {
                    return $"{Model.MContract.Names.agreement} = 'false'";
                }
            }
            // Reached when there is no matching parent object, or when neither flag field exists
            // on contract__v.
            return base.WhereClause();
        }

        protected override List<LookupItem> GetLookupItems()
        {
            // Columns in order: name as a hyperlink, start date, end date, then status.
            var lookupItems = new List<LookupItem>();

            lookupItems.Add(new LookupItem
            {
                LookupItemType = LookupItemType.HyperLink,
                FieldName = "name__v",
                ControlWidth = 300
            });

            lookupItems.Add(new LookupItem
            {
                LookupItemType = LookupItemType.Field,
                FieldName = "start_date__v",
                ControlWidth = 300
            });

            lookupItems.Add(new LookupItem
            {
                LookupItemType = LookupItemType.Field,
                FieldName = "end_date__v",
                ControlWidth = 300
            });

            // The status column name is derived from the lookup's object name, so this line needs
            // GetVMLookup to have assigned `_lookupVM` first.
            lookupItems.Add(new LookupItem
            {
                LookupItemType = LookupItemType.Field,
                FieldName = SObject.GetAssociatedStatusName(_lookupVM.SObjectName, true),
                ControlWidth = 300
            });

            AddSearchLayoutLookupItems(lookupItems);

            return lookupItems;
        }
    }
}
