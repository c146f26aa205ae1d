/*
 * Backs the form for a commercial insight record and keeps a product selector in step with the
 * record's product__v and detail_group__v fields. It narrows product-dependent picklists to the
 * values a product map allows. PostInitInstance loads the product list, selects the entry matching
 * the record and then subscribes to record changes; each product change rewrites the two fields
 * and rebuilds the dependent picklists. Stored values outside the map can be kept as legacy
 * entries in a per-field set, which are pruned once the user deselects them. InitFromCall links
 * the insight to a call and fills defaults from it, and Cleanup removes the subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DynamicData;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.CommercialInsight;

namespace SeltaVo.ViewModel
{
	public class VMCommercialInsight : VMBase
	{
		public VMCommercialInsight()
		{
		}

		public MCommercialInsight? CommercialInsight => Model as MCommercialInsight;

		public ObservableCollection<MProduct> Products { get; } = new ObservableCollection<MProduct>();

		private int _selectedProductIndex;

		/// <summary>
		/// Setting this index is the only way to change SelectedProduct from outside. An index
		/// outside Products falls back to the first entry, which is the placeholder added by
		/// LoadProducts.
		/// </summary>
		public int SelectedProductIndex
		{
			get => _selectedProductIndex;
			set
			{
				// The selection is recomputed only when SetProperty reports a changed value.
				if (SetProperty(ref _selectedProductIndex, value, nameof(SelectedProductIndex)))
				{
					if (_selectedProductIndex >= 0 && _selectedProductIndex < Products.Count)
					{
						SelectedProduct = Products[_selectedProductIndex];
					}
					else
					{
						SelectedProduct = Products.FirstOrDefault();
					}
				}
			}
		}

		private MProduct? _selectedProduct;

		public MProduct? SelectedProduct
		{
			get => _selectedProduct;
			// Every assignment, even of the same product, rewrites the record fields and rebuilds
			// the dependent picklists.
			private set
			{
				_selectedProduct = value;

				OnPropertyChanged(nameof(SelectedProduct));
				OnSelectedProductChanged();
			}
		}

		/// <summary>
		/// Stays null until InitFromCall runs, and PostInitInstance checks for that null.
		/// </summary>
		public VMCallReport CallReport { get; private set; } = default!;

		public string? MessageDependentInfo => CommonMessageManager.FormatDependentInfoMessage(
			MetadataProvider.GetObjectFieldLabel("product__v", "commercial_insight__v", "Product")
		);

		public bool IsFirstItem { get; set; }

		internal override void PostInitInstance()
		{
			base.PostInitInstance();

			IsSubmitEnabled = IsEditMode();
			// Products must be filled before LoadSelectedProduct searches it for the record's
			// product.
			LoadProducts();
			LoadSelectedProduct();

			// The handlers are attached after the selection is loaded, so the field writes made
			// while loading do not trigger legacy-entry pruning.
			if (CommercialInsight != null)
			{
				CommercialInsight.PropertyChanged += CommercialInsight_PropertyChanged;
				CommercialInsight.CustomFields.PropertyChanged += CustomFields_PropertyChanged;
			}

			// Set Date on Insight for new Calls, not for Clone
			if (VMState == eObjectState.New && CommercialInsight != null && CallReport == null)
			{
				bool? dateFieldEditable = MetadataProvider.GetFieldDefn("commercial_insight__v", "date__v")?.Editable;
				// The date default applies only when the field is editable and is on the layout
				// for this record's object type.
				if (dateFieldEditable == true && MetadataProvider.IsFieldOnLayout("commercial_insight__v", Model.object_type__v, "date__v"))
				{
					CommercialInsight.date__v = DateTime.Today.Date;
				}
			}
		}

		internal override void SetVMFields(System.Collections.Generic.IDictionary<string, VMField> fields, bool keepErrors = false)
		{
			base.SetVMFields(fields, keepErrors);

			// The fields were just replaced, so the dependent picklists are rebuilt, this time
			// keeping stored values the product map no longer allows as legacy entries.
			UpdateProductDependentPicklistEntries(true);
		}

		protected override void InitDataService()
		{
			base.InitDataService();

			// The detail group column is queried only when the object defines it;
			// LoadSelectedProduct matches on it.
			if (MetadataProvider.DoesFieldExist(SObjectName, "detail_group__v"))
			{
				DataSvc.SelectFields.Add("detail_group__v");
			}

			SeltaVo.Model.AgenticCallStamping.SelectAgenticCallEnabledField(DataSvc.SelectFields, "commercial_insight__v");
		}

		public override bool DoSave(bool allowAutoSend = true)
		{
			if (CommercialInsight != null)
			{
				// Save and Submit set the status, and any other command keeps the current status.
				CommercialInsight.commercial_insight_status__v = CommandName switch
				{
					KnownCommand.Save => "saved__v",
					KnownCommand.Submit => "submitted__v",
					_ => CommercialInsight.commercial_insight_status__v
				};

				if (SeltaVo.Model.AgenticCallStamping.QualifiesToStamp(CommercialInsight, SeltaVo.Model.AgenticCallStamping.IsAgenticCallEnabled()))
				{
					SeltaVo.Model.AgenticCallStamping.StampAgenticCallEnabled(CommercialInsight);
				}
			}

			return base.DoSave(allowAutoSend);
		}

		private void LoadProducts()
		{
			Products.Clear();
			// Index 0 always holds a placeholder, with a different one in view mode than in edit
			// mode, so the selector is never empty.
			Products.Add(IsViewMode() ? MProduct.ProductEmpty : MProduct.ProductNone);

			// Products that share a name are ordered by group name and then by id, which keeps the
			// list order stable.
			var detailProducts = RepoProducts.GetDetailProductsFromMySetupsShallow()
				.OrderBy(i => i.name__v)
				.ThenBy(i => i.ProductGroup?.name__v)
				.ThenBy(i => i.id);

			Products.AddRange(detailProducts);
		}

		private void LoadSelectedProduct()
		{
			if (CommercialInsight == null)
			{
				return;
			}

			// A null group id counts as empty on both sides. For example, a record with product
			// "P1" and a null detail_group__v matches the entry whose id is "P1" and whose
			// ProductGroupId is null.
			var selectedDetailGroupId = CommercialInsight.detail_group__v ?? string.Empty;
			var selectedProductId = CommercialInsight.product__v;

			for (var index = 0; index < Products.Count; index++)
			{
				var product = Products[index];
				if (product.id == selectedProductId && (product.ProductGroupId ?? string.Empty) == selectedDetailGroupId)
				{
					SelectedProductIndex = index;
					return;
				}
			}

			// When nothing matches, the placeholder at index 0 is selected.
			SelectedProductIndex = 0;
		}

		private void OnSelectedProductChanged()
		{
			if (CommercialInsight == null)
			{
				return;
			}

			if (SelectedProduct == null)
			{
				CommercialInsight.product__v = null;
				CommercialInsight.detail_group__v = null;
			}
			else
			{
				CommercialInsight.product__v = SelectedProduct.id;
				CommercialInsight.detail_group__v = SelectedProduct.ProductGroup?.id;
			}

			// This is called without legacy items, so values outside the new product's map drop
			// out of the list.
			UpdateProductDependentPicklistEntries();
		}

		private void UpdateProductDependentPicklistEntries(bool allowLegacyItems = false)
		{
			// View mode leaves the picklists and stored values untouched.
			if (IsViewMode())
			{
				return;
			}

			foreach (var vmField in VMFields.Values)
			{
				// Only fields described as product dependent are narrowed; all other fields keep
				// their metadata picklist.
				if (vmField.DescribeControl is DescribeCommercialInsightField describeCommercialInsightField && describeCommercialInsightField.IsProductDependent)
				{
					UpdateProductDependentPicklistEntries(vmField, allowLegacyItems);
				}
			}
		}

		private void UpdateProductDependentPicklistEntries(VMField vmField, bool allowLegacyItems)
		{
			Field field = vmField.DescribeControl.DefnField;
			// Fields without a bound picklist collection are skipped.
			if (!PickListDictionary.TryGetValue(field.Name, out System.Collections.ObjectModel.ObservableCollection<Tortenex.CrmDesktop.Common.Models.Visuals.TortenexPicklistEntry>? picklistEntries))
			{
				return;
			}

			// No product is selected, so clear the entries and empty the field
			if (SelectedProduct == null || string.IsNullOrEmpty(SelectedProduct.id))
			{
				picklistEntries.Clear();
				vmField.IsEnabled = false;
				SetValue(field.Name, string.Empty);
				return;
			}

			// A null map means this product and group have no map. A map with no values means the
			// product allows none.
			MProductMap productMap = RepoProductMaps.GetProductMapForField("commercial_insight__v", field.Name, SelectedProduct.id, SelectedProduct.ProductGroupId);
			// fieldEntries is the full set of values metadata allows for this field and object
			// type; both the map filter and the legacy lookups draw from it.
			var fieldEntries = MetadataProvider.GetTortenexPicklistEntries(vmField.DescribeControl.DefnField, "commercial_insight__v", CommercialInsight?.object_type__v, "", vmField.DescribeControl.DisableControllingField);
			string? currentValuesString = GetValue(field.Name) as string;
			// Multi-value fields store their selections joined by semicolons, so "a;b" becomes
			// ["a", "b"].
			var currentValues = string.IsNullOrEmpty(currentValuesString)
				? System.Array.Empty<string>()
				: currentValuesString.Split(";");

			// No product map has been set for this product field
			if (productMap == null)
			{
				// If there are product maps for this field but not one found for the product, then the product
				// should have no such values since the product map filters available options.
				if (RepoProductMaps.HasProductMapForField("commercial_insight__v", field.Name))
				{
					ResetPicklistEntries(picklistEntries, vmField);

					vmField.IsEnabled = true;
					SetValue(field.Name, string.Empty);
				}
				// Otherwise, this field has no product maps, and all fields should be allowed.
				else
				{
					ResetPicklistEntries(picklistEntries, vmField);
					picklistEntries.AddRange(fieldEntries);
					vmField.IsEnabled = true;

					TryRestoreSelectedValues(picklistEntries, currentValues, field.Name);
				}

				return;
			}

			var availableEntryValues = productMap.AvailablePicklistValues;
			// No values are allowed for this field/product combination
			if (!availableEntryValues.Any())
			{
				ResetPicklistEntries(picklistEntries, vmField);
				vmField.IsEnabled = true;

				SetValue(field.Name, string.Empty);
				return;
			}

			ResetPicklistEntries(picklistEntries, vmField);

			// Product/field map has values.  Show them.
			_productDependentFieldLegacyValues.Remove(field.Name);

			// In list view, product field may have a value that is not allowed based on the current
			// product selection.  In this case, we need to allow the current value to be selected.
			if (allowLegacyItems)
			{
				// Example: stored "a;b" with map values {a}. The value b is looked up in
				// fieldEntries, added ahead of the mapped entries and recorded as legacy, so the
				// restore below still finds both values and keeps "a;b".
				foreach (var currentValueString in currentValues)
				{
					if (!availableEntryValues.Contains(currentValueString))
					{
						Tortenex.CrmDesktop.Common.Models.Visuals.TortenexPicklistEntry? legacyPicklistEntry = fieldEntries.FirstOrDefault(i => i.Value == currentValueString);
						// A stored value unknown to metadata gets no entry, so the restore below
						// clears the field.
						if (legacyPicklistEntry != null)
						{
							picklistEntries.Add(legacyPicklistEntry);
							if (_productDependentFieldLegacyValues.TryGetValue(field.Name, out var legacyValues))
							{
								legacyValues.Add(currentValueString);
							}
							else
							{
								_productDependentFieldLegacyValues[field.Name] = new System.Collections.Generic.HashSet<string> { currentValueString };
							}
						}
					}
				}
			}

			foreach (var picklistEntry in fieldEntries)
			{
				if (availableEntryValues.Contains(picklistEntry.Value))
				{
					picklistEntries.Add(picklistEntry);
				}
			}

			// It's also possible a value got removed if the product changed, or even
			// if a non-dependent field changed.  Try to restore the selected values.
			TryRestoreSelectedValues(picklistEntries, currentValues, field.Name);
			// The field is disabled when no entries remain, including the none entry.
			vmField.IsEnabled = picklistEntries.Any();
		}

		/// <summary>
		/// Works all-or-nothing: the stored selection is written back only if every value is still
		/// in the list. For example, stored "a;c" with entries {a, b} clears the field, and an
		/// empty selection writes an empty string.
		/// </summary>
		private void TryRestoreSelectedValues(
			System.Collections.Generic.IReadOnlyList<Tortenex.CrmDesktop.Common.Models.Visuals.TortenexPicklistEntry> entries,
			System.Collections.Generic.IReadOnlyList<string> currentValues,
			string fieldName)
		{
			var entryValues = entries.Select(i => i.Value).ToHashSet();
			if (currentValues.All(value => entryValues.Contains(value)))
			{
				SetValue(fieldName, string.Join(";", currentValues));
			}
			else
			{
				SetValue(fieldName, string.Empty);
			}
		}

		/// <summary>
		/// Optional single-value fields get a leading none entry with an empty value; required and
		/// multi-value fields start with an empty list.
		/// </summary>
		private void ResetPicklistEntries(
			System.Collections.ObjectModel.ObservableCollection<Tortenex.CrmDesktop.Common.Models.Visuals.TortenexPicklistEntry> picklistEntries,
			VMField? field)
		{
			picklistEntries.Clear();

			if (field != null && !field.IsRequired)
			{
				var describeControl = field.DescribeControl;
				if (describeControl != null)
				{
					var defnField = describeControl.DefnField;
					if (defnField != null && !defnField.Multivalue)
					{
						picklistEntries.Add(new Tortenex.CrmDesktop.Common.Models.Visuals.TortenexPicklistEntry(CommonMessageManager.NoneMessage, string.Empty, false));
					}
				}
			}
		}

		/// <summary>
		/// Maps each field name to the stored values that are shown only because allowLegacyItems
		/// kept them outside the product map.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.HashSet<string>> _productDependentFieldLegacyValues = new();

		private void CommercialInsight_PropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			var fieldName = e.PropertyName;
			// Any change to a record property may have deselected a legacy value.
			RemoveProductDependentFieldLegacyPicklistEntry(fieldName);
		}

		private void CustomFields_PropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			var propertyName = e.PropertyName;
			if (!string.IsNullOrEmpty(propertyName) && propertyName.StartsWith("Item[") && propertyName.EndsWith("]"))
			{
				// Changes in CustomFields are reported as "Item[FIELD_NAME]"
				var fieldName = propertyName.Substring(5, propertyName.Length - 6);
				RemoveProductDependentFieldLegacyPicklistEntry(fieldName);
			}
		}

		private void RemoveProductDependentFieldLegacyPicklistEntry(string fieldName)
		{
			// Returns early for an empty name, a field with no legacy values or a field without a
			// picklist.
			if (string.IsNullOrEmpty(fieldName) ||
				!_productDependentFieldLegacyValues.TryGetValue(fieldName, out var legacyValues) ||
				!PickListDictionary.TryGetValue(fieldName, out var picklistEntries))
			{
				return;
			}

			// Find legacy values that should not remain
			var currentString = GetValue(fieldName) as string;
			var currentValues = string.IsNullOrEmpty(currentString)
				? new System.Collections.Generic.HashSet<string>()
				: currentString.Split(";").ToHashSet();

			// The index advances only when an entry stays, because RemoveAt shifts the next entry
			// into the current slot.
			for (var index = 0; index < picklistEntries.Count;)
			{
				var itemValue = picklistEntries[index].Value;
				if (currentValues.Contains(itemValue))
				{
					// Do not remove items being selected
					index++;
				}
				else if (!legacyValues.Contains(itemValue))
				{
					// Item is not a legacy value -- keep it
					index++;
				}
				else
				{
					// Item is in legacy list but is not selected -- remove it
					legacyValues.Remove(itemValue);
					picklistEntries.RemoveAt(index);
				}
			}

			// The field's set is dropped once it is empty, so later changes to the field return
			// early above.
			if (!legacyValues.Any())
			{
				_productDependentFieldLegacyValues.Remove(fieldName);
			}
		}

		public void InitFromCall(VMCallReport callReport)
		{
			// The call is kept even when the model is not a commercial insight.
			CallReport = callReport;
			if (CommercialInsight == null)
			{
				return;
			}

			if (VMState == eObjectState.New)
			{
				// Only new records are linked to the call and given a source and account; the date
				// below is copied for existing records too.
				CommercialInsight.call2__v = callReport.Call.id;

				if (MetadataProvider.IsFieldOnLayout("commercial_insight__v", Model.object_type__v, "source__v"))
				{
					bool? sourceFieldEditable = MetadataProvider.GetFieldDefn("commercial_insight__v", "source__v")?.Editable;
					if (sourceFieldEditable == true)
					{
						CommercialInsight.source__v = "call__v";
					}
				}

				// Set Account if it exists on Call.  The "Select" value will be at index 0
				if (CallReport.CommercialInsightAccountPicklistEntries.Count == 2)
				{
					// When there is exactly one account besides the "Select" entry, it is filled
					// in; with more accounts, the user picks one.
					CommercialInsight.account__v = CallReport.CommercialInsightAccountPicklistEntries[1].Value;
				}
			}

			// The call's date replaces the insight's date for new and existing records alike.
			CommercialInsight.date__v = callReport.Call.call_date__v;
		}

		public override void Cleanup()
		{
			// Detaches the handlers attached in PostInitInstance before the base cleanup runs.
			if (CommercialInsight != null)
			{
				CommercialInsight.PropertyChanged -= CommercialInsight_PropertyChanged;
				CommercialInsight.CustomFields.PropertyChanged -= CustomFields_PropertyChanged;
			}

			base.Cleanup();
		}
	}
}
