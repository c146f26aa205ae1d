/*
 * Builds order-entry choices and keeps them consistent with the chosen wholesaler and account. It
 * fills the custom billing address from the order's billing fields and builds the payment option
 * list from a semicolon-separated setting. CheckForWholesalerPriceBook queries the account partner
 * records for a wholesaler once and caches them in _wholesalerPriceBooks. UpdatePriceBookEntries
 * then merges that cache with the account's own price book partners, removes duplicate names, and
 * picks or corrects PriceBook. It also handles signature page language selection and the older
 * split-delivery-dates mode, which copies DeliveryDates into the working list
 * _oldSplitDeliveryDates each time the split dates control is shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.OrderManagement;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using SeltaVo.ViewModel.OrderManagement.OrderProductEntry;
using SeltaVo.View.Metadata.OrderManagement;

namespace SeltaVo.ViewModel.OrderManagement
{
	public partial class VMOrder : VMBase, IEmailReceiptVM
	{
		/// <summary>
		/// Copies the order's billing fields into CustomBillingAddress; Text is recomputed last so
		/// the formatted address includes every field just set.
		/// </summary>
		internal void PopulateCustomBillAddress()
		{
			CustomBillingAddress.name__v = Order.billing_address_line_1__v;
			CustomBillingAddress.street_address_2_cda__v = Order.billing_address_line_2__v;
			CustomBillingAddress.city_cda__v = Order.billing_city__v;
			CustomBillingAddress.state_province__v = Order.billing_state__v;
			CustomBillingAddress.postal_code_cda__v = Order.billing_postal_code__v;
			CustomBillingAddress.zip_4__v = Order.billing_postal_code_4__v;
			CustomBillingAddress.country__v = Order.billing_country__v;
			CustomBillingAddress.Text = CustomBillingAddress.getFullAddressWithCountry();
		}

		/// <summary>
		/// Values are trimmed, blanks are dropped and duplicates collapse in the set, so " Cash;
		/// ;Check;Cash" yields Cash and Check; when the setting is empty nothing is added and
		/// PaymentOptions starts empty.
		/// </summary>
		private void InitTortenexPaymentValues()
		{
			var hs = new HashSet<string>();
			string paymentValues = TortenexSettings.GetSetting("payment_values__v", "tortenex_settings__v");
			if (!String.IsNullOrEmpty(paymentValues))
			{
				foreach (string paymentValue in paymentValues.Split(';'))
				{
					if (paymentValue.Trim() != "")
					{
						hs.Add(paymentValue.Trim());
					}
				}
			}

			if (hs.Count > 0)
			{
				// The blank-id "none" entry is added only when at least one real value exists, and
				// it comes before the values.
				TortenexPaymentValues.Add(new PaymentOption(String.Empty, MessageManager.StringNone));
				foreach (string paymentValue in hs.ToList())
				{
					TortenexPaymentValues.Add(new PaymentOption(paymentValue, paymentValue));
				}
			}

			// PaymentOptions is a separate collection built from TortenexPaymentValues, so the
			// handler below reacts only to edits made to PaymentOptions.
			PaymentOptions = new ObservableCollection<PaymentOption>(TortenexPaymentValues);
			PaymentOptions.CollectionChanged += (s, arg) =>
			{
				this.RaisePropertyChanged("ShowPaymentOptions");
				this.RaisePropertyChanged("AllowPaymentTextEdit");
			};
		}

		internal OrderContractsKey GetOrderContractsKey()
		{
			return new OrderContractsKey { Value = Order.order_date__v, Currency = _order.local_currency__sys };
		}

		/// <summary>
		/// A non-empty apId marks a wholesaler change and lets the top-priority wholesaler record
		/// be chosen; forceSetToAll with no apId resets the selection to the first entry.
		/// </summary>
		private void UpdatePriceBookEntries(string apId = null, bool forceSetToAll = false)
		{
			// Snapshot of the previous entries, compared against the rebuilt list further down to
			// detect a change in membership.
			var currentPriceBooks = ActivePriceBooks.ToList();
			ActivePriceBooks.Clear();
			var isRequired = false;
			if (VMFields.ContainsKey("price_book__v"))
			{
				var fld = VMFields["price_book__v"];
				if (fld != null)
				{
					isRequired = fld.IsRequired;
				}
			}
			// This placeholder sits at index 0 and is the entry that ActivePriceBooks[0] refers to
			// below: None when the price book field is required, All otherwise.
			ActivePriceBooks.Add(isRequired ? MAccountPartner.AccountNone : MAccountPartner.AccountAll);
			var pbList = new List<MAccountPartner>();
			var apwfiltered = new List<MAccountPartner>();
			var priorityError = false;
			// Wholesaler records are added before the account's, so when both have a price book
			// with the same name, the wholesaler record is kept.
			if (AccountPartnerWholesaler != null && _wholesalerPriceBooks.ContainsKey(AccountPartnerWholesaler.id))
			{
				var price_books = _wholesalerPriceBooks[AccountPartnerWholesaler.id];
				if (price_books != null)
				{
					foreach (MAccountPartner pb in price_books)
					{
						if (pb == null) 
							continue;
						// A record with no order type applies to every order type.
						if (String.IsNullOrEmpty(pb.order_type__v) || pb.order_type__v == OrderType.Api_Name__v)
						{
							var pb1 = pb;
							// Keeps only the first record for each name; apwfiltered keeps the
							// wholesaler records in cache order, which puts records with a
							// priority first, in ascending order.
							if (pbList.All(x => x.name__v != pb1.name__v))
							{
								pbList.Add(pb);
								apwfiltered.Add(pb);
							}
						}
					}
				}
			}

			if (Account != null)
			{
				foreach (var pb in Account.PriceBookPartners)
				{
					if (String.IsNullOrEmpty(pb.order_type__v) || pb.order_type__v == OrderType.Api_Name__v)
					{
						if (pbList.All(x => x.name__v != pb.name__v))
						{
							pbList.Add(pb);    
						}
					}
				}
			}

			// This means AP list has items, so order the pbs roll up when changing wholesaler
			if (!string.IsNullOrEmpty(apId) && apwfiltered.Count > 0)
			{
				// The first wholesaler record is chosen unless the first two have equal
				// priorities. For example, 1 and 2 selects the first, while 3 and 3 (or two
				// missing priorities) sets priorityError.
				if (apwfiltered.Count > 1)
				{
					var priorityValue1 = apwfiltered[0].priority__v;
					var priorityValue2 = apwfiltered[1].priority__v;
					if (priorityValue1 == priorityValue2)
					{
						priorityError = true;
					}
					else
					{
						PriceBook = apwfiltered[0];
					}
				}
				else
				{
					PriceBook = apwfiltered[0];
				}
			}

			// Entries after the placeholder are sorted by name.
			foreach (var pb in pbList.OrderBy(x => x.name__v))
			{
				ActivePriceBooks.Add(pb);
			}

			if (!ActivePriceBooks.Contains(PriceBook))
			{
				// putting this in case OTL assigns a price book that is not valid for the AP
				// it will try to choose one from the valid ones
				if (ActivePriceBooks.Any(x=>x.name__v ==PriceBook.name__v))
				{
					// A same-named entry is assigned through the backing field, so the PriceBook
					// setter does not run; the order's price_book__v is updated directly.
					_priceBook = ActivePriceBooks.FirstOrDefault(x => x.name__v == PriceBook.name__v);
					Order.price_book__v = _priceBook.id;
				}
				else
				{
					priorityError = true;
				}
			}

			// A count of one means only the placeholder is present, so it is replaced by None.
			// Without an apId this is set silently through the backing field; with one, it goes
			// through the setter.
			if (ActivePriceBooks.Count == 1)
			{
				ActivePriceBooks.RemoveAt(0);
				ActivePriceBooks.Add(MAccountPartner.AccountNone);
				if (apId == null)
				{
					_priceBook = MAccountPartner.AccountNone;
					Order.price_book__v = _priceBook.id;
				}
				else
				{
					PriceBook = MAccountPartner.AccountNone;
				}
			}
			//if priorities are the same, must pick one
			else if (priorityError || !ActivePriceBooks.Contains(PriceBook) ||
			         (string.IsNullOrEmpty(apId) && forceSetToAll))
			{
				// Falls back to the placeholder when priorities tie, no valid match exists, or a
				// reset was requested without an apId.
				this.PriceBook = ActivePriceBooks[0];
			}
				//see if it has changed
			else if ((object)PriceBook == (object)ActivePriceBooks[0]
			         && currentPriceBooks.Count > 0
			         && currentPriceBooks.Intersect(ActivePriceBooks).Count() != ActivePriceBooks.Count
			)
			{
				// Runs when the selection is still the placeholder and at least one rebuilt entry
				// was not in the previous non-empty list.
				this.PriceBookSmartEdit();
			}

			// Raised in every case because the backing-field assignments above skip the setter's
			// notification.
			RaisePropertyChanged("PriceBook");
		}

		/// <summary>
		/// Runs once per apId. The empty list is stored before the metadata checks, so later calls
		/// skip the query even when those checks return early.
		/// </summary>
		private void CheckForWholesalerPriceBook(string apId)
		{
			if (!String.IsNullOrEmpty(apId) && !_wholesalerPriceBooks.ContainsKey(apId))
			{
				_wholesalerPriceBooks[apId] = new List<MAccountPartner>();

				if (MetadataProvider.GetObjectField("wholesaler__v", "account_partner__v", true) == null) return;
				if (MetadataProvider.GetObjectField("price_book__v", "order__v", true) == null) return;

				var objectType = MetadataProvider.GetObjectTypeByApiName("price_book__v", "account_partner__v");

				var apSelect = DataServiceFactory.GetInstance();
				apSelect.ObjectName = "account_partner__v";
				var selectFields = new HashSet<String>();
				var apDesc = MetadataProvider.GetDescribeObjectResult("account_partner__v");
				if (apDesc != null)
				{
					foreach (var fld in apDesc.Fields)
					{
						selectFields.Add(fld.Name);
					}
				}

				apSelect.SelectFields = selectFields;
				// Matches records with a blank account (any account) or this account's id, plus
				// its mobile id when one is set; the bind variables must match the ? placeholders
				// in count and order.
				if (String.IsNullOrEmpty(Account.Account.mobile_id__v))
				{
					apSelect.WhereClause = "wholesaler__v = ? AND object_type__v = ? AND (account__v = '' OR account__v = ?)";
					apSelect.SetBindVariables(new List<object>
					{
						AccountPartnerWholesaler.name__v,
						objectType.id,
						Account.Account.id
					});

				}
				else
				{
					apSelect.WhereClause = "wholesaler__v = ? AND object_type__v = ? AND (account__v = '' OR account__v = ? OR account__v = ?)";
					apSelect.SetBindVariables(new List<object>
					{
						AccountPartnerWholesaler.name__v,
						objectType.id,
						Account.Account.id,
						Account.Account.mobile_id__v
					});
				}

				if (MetadataProvider.GetObjectField("priority__v", "account_partner__v", true) != null)
				{
					// Priority ordering is used only when the field exists in metadata.
					apSelect.OrderByClause = " ORDER BY priority__v ASC";
				}
				apSelect.Execute(true);
				var wholesalerApl = apSelect.GetSObjects().Cast<MAccountPartner>().ToList();

				// Records with a priority are added before those without one, keeping query order
				// within each group, so UpdatePriceBookEntries compares the two highest-priority
				// records.
				foreach (var apw in wholesalerApl.Where(x=>x.priority__v.HasValue))
				{
					_wholesalerPriceBooks[apId].Add(apw);
				}

				foreach (var apw in wholesalerApl.Where(x => !x.priority__v.HasValue))
				{
					_wholesalerPriceBooks[apId].Add(apw);
				}

			}
		}

		public bool languageIconVisibility
		{
			get
			{
				// Reading Languages here triggers its one-time load.
				return MetadataProvider.GetDescribeObjectResult("signature_page__v") != null 
					&& Languages.Count > 0;
			}
		}
		public List<SignaturePageLanguage> Languages
		{
			get
			{
				// The loaded list, including an empty one, is cached for later reads.
				return _languages ?? (_languages = _languageDisclaimer.GetLanguages());
			}
		}
		public SignaturePageLanguage SelectedLanguage
		{
			get { return _selectedLanguage; }
			set
			{
				// Compares by reference. Disclaimer is notified as well because it is raised
				// together with the selected language.
				if ((object)_selectedLanguage != (object)value)
				{
					_selectedLanguage = value;
					RaisePropertyChanged("SelectedLanguage");
					RaisePropertyChanged("Disclaimer");
				}

			}
		}
		public string SignatureLanguageMessage
		{
			get
			{
				return MessageManager.getMessageCatalogWithDefault(
						MessageCatalogConstants.MSG_APPROVEDEMAIL_LANGUAGE_FILTER,
						MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Language");
			}
		}

		public bool ReloadEntryButtons
		{
			get
			{
				return _reloadEntryButtons;
			}
			set
			{
				if (_reloadEntryButtons != value)
				{
					_reloadEntryButtons = value;
					RaisePropertyChanged("ReloadEntryButtons");
				}
			}
		}

		public bool DisplayProductEntryPanel
		{
			get
			{
				return _displayProductEntryPanel;
			}
			set
			{
				if (_displayProductEntryPanel != value)
				{
					_displayProductEntryPanel = value;
					// Toggling the panel clears the current line selection.
					SelectedLine = null;
					RaisePropertyChanged("DisplayProductEntryPanel");
				}
			}
		}

		public RelayCommand OldSplitDatesCancelCommand
		{
			get
			{
				// Each command is created on first access, and the same instance is returned
				// afterwards.
				if (_oldSplitDatesCancelCommand == null)
				{
					_oldSplitDatesCancelCommand = new RelayCommand(OldSplitDatesCancel);
				}

				return _oldSplitDatesCancelCommand;
			}
		}

		public RelayCommand OldSplitDatesSaveCommand
		{
			get
			{
				if (_oldSplitDatesSaveCommand == null)
				{
					_oldSplitDatesSaveCommand = new RelayCommand(OldSplitDatesSave);
				}

				return _oldSplitDatesSaveCommand;
			}
		}


		public bool ShowSplitDatesControl
		{
			get
			{
				return _showSplitDatesControl;
			}
			set
			{
				if (_showSplitDatesControl != value)
				{
					_showSplitDatesControl = value;
					RaisePropertyChanged("ShowSplitDatesControl");
					// Opening the control rebuilds the working date list; closing it does not
					// touch the list.
					if (_showSplitDatesControl)
					{
						InitOldSplitModeDates();
					}

				}
			}
		}

		public RelayCommand OldSplitAddDateCommand
		{
			get
			{
				if (_addOldSplitDateCommand == null)
				{
					_addOldSplitDateCommand = new RelayCommand(AddOldSplitDate);
				}

				return _addOldSplitDateCommand;
			}
		}

		public string OldSplitLabelDate
		{
			get
			{
				return _labelDate;
			}
		}

		public RelayCommand OldSplitShowSplitDatesCommand
		{
			get
			{
				if (_oldSplitShowSplitDatesCommand == null)
				{
					_oldSplitShowSplitDatesCommand = new RelayCommand(ShowSplitDatesPopup);
				}

				return _oldSplitShowSplitDatesCommand;
			}
		}

		public bool OldSplitAddDateEnabled
		{
			get
			{
				// The limit comes from MOrder.GetMaxDeliveryDates, which is loaded in
				// InitOldSplitModeDates.
				return _oldSplitDeliveryDates.Count < _numberOfDeliveries;
			}
		}

		public RelayCommand<DeliveryDate> OldSplitRemoveDateCommand
		{
			get
			{
				if (_oldSplitRemoveDateCommand == null)
				{
					_oldSplitRemoveDateCommand = new RelayCommand<DeliveryDate>(RemoveOldSplitDate);
				}

				return _oldSplitRemoveDateCommand;
			}
		}

		public RelayCommand DateFlyoutClosed {
			get {
				if (_dateFlyoutClosed == null)
				{
					_dateFlyoutClosed = new RelayCommand(OldSplitFlyoutClosed);
				}

				return _dateFlyoutClosed;
			}
		}

		public RelayCommand OldSplitPageCancelCommand
		{
			get
			{
				if (_oldSplitPageCancelCommand == null)
				{
					_oldSplitPageCancelCommand = new RelayCommand(OldSplitPageCancel);
				}

				return _oldSplitPageCancelCommand;
			}
		}

		internal bool OldSplitHasDeliveryRules
		{
			get { return _orderDeliveryMinWindowRule != null || _orderDeliveryWindowRule != null; }
		}

		internal bool OldSplitShowErrorsFirst
		{
			// True when any delivery window rule has limit_bound__v set.
			get { return _orderDeliveryWindowRule.Any(x => x.limit_bound__v); }
		}

		public string OldSplitLabelShipTo
		{
			get { return _labelShipTo; }
		}

		private void OldSplitPageCancel()
		{
			SelectedLine = null;
			// Leaves the page by building a fresh order view model for the same record id and
			// record type.
			NavigationService.Navigate("order__v", ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>().CreateInstance(Order.id, "order__v", RecordTypeId));
		}

		private void ShowSplitDatesPopup()
		{
			ShowSplitDatesControl = true;
		}

		/// <summary>
		/// Resets each delivery date's payer and wholesaler to the order's values. For lines with
		/// split quantities, assigning line[0] to itself with DeliveryChangeFromCalc set re-runs
		/// the indexer as a calculated change. Lines without splits get zero for every date.
		/// OldSplitDatesFinished is then called.
		/// </summary>
		private void OldSplitDatesCancel()
		{
			foreach (var date in DeliveryDates)
			{
				date.Payer = AccountPartnerPayer;
				date.WholeSaler = WholeSalers.FirstOrDefault(x => x.id == Order.wholesaler__v);
			}

			foreach (VMOrderLine line in SafeOrderLines)
			{
				if (line.SplitQuantity.Count > 0)
				{
					line.DeliveryChangeFromCalc = true;
					line[0] = line[0];
					line.DeliveryChangeFromCalc = false;
				}
				else
				{
					for (int i = 0; i < DeliveryDates.Count; i++)
					{
						line.DeliveryChangeFromCalc = true;
						line[i] = 0;
						line.DeliveryChangeFromCalc = false;
					}
				}
			}
			OldSplitDatesFinished();
		}

		private void InitOldSplitModeDates()
		{
			// The maximum delivery count, the window rules and the field labels are reloaded each
			// time the control opens.
			_numberOfDeliveries = MOrder.GetMaxDeliveryDates();
			_orderDeliveryWindowRule = Rules.GetOrderDeliveryWindow();
			_orderDeliveryMinWindowRule = Rules.GetOrderMinimumWindow();

			_labelDate = MetadataProvider.GetFieldDefn("order__v", "delivery_date__v", true).Label;
			// The ship-to label is read only when the page config has a delivery address control.
			if ((DescrPageControl as DescribeOrderPageConfig).HasDeliveryAddressControl)
			{
				_labelShipTo = MetadataProvider.GetFieldDefn("order__v", "ship_to_address__v", true).Label;
			}

			ClearOldSplitDates();

			for (int i = 0; i < DeliveryDates.Count; i++)
			{
				var date = DeliveryDates[i];
				// OriginalIndex records the position in DeliveryDates, so each working copy can be
				// traced back to its source entry.
				_oldSplitDeliveryDates.Add(new DeliveryDate()
				{
					Date = date.Date,
					Address = date.Address,
					Payer = AccountPartnerPayer,
					OriginalIndex = i,
					Locked = date.Locked,
					WholeSaler = WholeSalers.FirstOrDefault(x => x.id == Order.wholesaler__v)
				});
			}

			// With no existing dates, one is seeded from the order's delivery date, or else the
			// order date plus one day (an order date of the 10th gives the 11th); if neither is
			// set, Date stays null.
			if (_oldSplitDeliveryDates.Count == 0)
			{
				var date = new DeliveryDate()
				{
					Address = ShipAddress,
					Payer = AccountPartnerPayer,
					WholeSaler = WholeSalers.FirstOrDefault(x => x.id == Order.wholesaler__v)
				};
				if (Order.delivery_date__v != null)
				{
					date.Date = Order.delivery_date__v;
				}
				else
				{
					date.Date = Order.order_date__v;
					if (date.Date.HasValue)
					{
						date.Date = date.Date.Value.AddDays(1);
					}
				}

				// Records whether the first date was seeded rather than copied, exposed through
				// OldSplitAddedFirstDate.
				_oldSplitAddedFirstDate = true;
				_oldSplitDeliveryDates.Add(date);
			}
			else
			{
				_oldSplitAddedFirstDate = false;
			}
		}

		internal bool OldSplitAddedFirstDate
		{
			get { return _oldSplitAddedFirstDate; }

		}

		private void OldSplitFlyoutClosed()
		{
			// Closing the date flyout revalidates every working date.
			UpdateAllDateErrors();
		}

		private void RemoveOldSplitDate(DeliveryDate dt)
		{
			// A date that is not in the working list is ignored.
			if (_oldSplitDeliveryDates.Contains(dt))
			{
				_oldSplitDeliveryDates.Remove(dt);
			}
		}

		private void UpdateAllDateErrors()
		{
			foreach (var dt in _oldSplitDeliveryDates)
			{
				GetErrorsForDate(dt);
			}
		}
	}
}
