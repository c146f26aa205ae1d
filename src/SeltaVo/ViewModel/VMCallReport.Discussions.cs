/*
 * Fills in and keeps in step the child collections of a call report: default samples taken from
 * the account, call and medical discussions, follow-up tasks and call objectives. The init methods
 * read child records through _call.GetChild, skip deleted ones, build view models through the
 * IViewModelBuilder from the service locator, and call Init(this) on each so it links back to this
 * report. The add methods build new view models in the Planned state and append them to the same
 * collections. processCallFollowups goes the other way and writes the follow-up view models back
 * into the call's child task list. Sample questions are handed to CallDataSamples.
 */
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Metadata;
using SeltaVo.Model;
namespace SeltaVo.ViewModel
{
	public partial class VMCallReport : VMBase, SeltaVo.ViewModel.Email.IEmailReceiptVM, SeltaVo.ViewModel.Call.ICallReportForRemoteMeeting, SeltaVo.ViewModel.Call.IModal, Tortenex.CrmDesktop.ValroNor.IHpcrVM
	{
		/// <summary>
		/// Seeds the sample and promotion lists from the account's sample_default__v. It runs only
		/// for an account call that is not group-unique and is planned, and only while all six
		/// sample and promotion collections are empty, so defaults never replace anything the user
		/// has already entered.
		/// </summary>
		private void addDefaultSamples()
		{
			if (!IsAccountCall())
			{
				return;
			}
			if (string.IsNullOrEmpty(Account.sample_default__v))
			{
				return;
			}
			if (IsGroupUnique)
			{
				return;
			}
			// The method goes on if either test passes: the view model is Planned, or the stored
			// call status is "planned__v". It returns only when both fail.
			if (VMState != eObjectState.Planned && _call.call2_status__v != "planned__v")
			{
				return;
			}
			if (_callBRCSamples.Count > 0 || _callSamples.Count > 0 || _callAltSamples.Count > 0 || _callPromotions.Count > 0 || _callHVPromotions.Count > 0 || _callOtherSamples.Count > 0)
			{
				return;
			}
			// Union removes duplicates and is evaluated lazily, so each Count and First call below
			// enumerates all six product lists again.
			System.Collections.Generic.IEnumerable<SeltaVo.ViewModel.Call.CallProduct> source = _BRCProducts.Union(_sampleProducts).Union(_altSampleProducts)
				.Union(_promoProducts)
				.Union(_hvPromoProducts)
				.Union(_otherProducts);
			System.Collections.Generic.Dictionary<string, SeltaVo.ViewModel.Call.CallSample> dictionary = new System.Collections.Generic.Dictionary<string, SeltaVo.ViewModel.Call.CallSample>();
			// The setting is a list of entries separated by ";;", each written as
			// "name::quantity". For example "A::2;;B::5" gives product A with quantity 2 and
			// product B with quantity 5. An entry without exactly one "::" is skipped.
			string[] array = Account.sample_default__v.Split(new string[1] { ";;" }, System.StringSplitOptions.None);
			foreach (string text in array)
			{
				string[] array2 = text.Split(new string[1] { "::" }, System.StringSplitOptions.None);
				if (array2.Length != 2)
				{
					continue;
				}
				string prod = array2[0].Trim();
				int qty;
				// An entry is skipped if its quantity is not an integer or its name matches no
				// product or more than one. A name shared by two products is treated as ambiguous
				// and ignored.
				if (!int.TryParse(array2[1].Trim(), out qty) || source.Count((SeltaVo.ViewModel.Call.CallProduct x) => x.Product.name__v == prod) != 1)
				{
					continue;
				}
				SeltaVo.ViewModel.Call.CallProduct cp = source.First((SeltaVo.ViewModel.Call.CallProduct x) => x.Product.name__v == prod);
				// A product bound to a non-empty quantity picklist takes the default only when the
				// quantity is one of the picklist values. Otherwise the entry is dropped.
				if (cp.Product.sample_quantity_bound__v && cp.Product.sample_quantity_picklist__v.IsSomething(true) && !cp.Product.SampleQuantityPicklist.Any((SeltaVo.Model.SampleQuantity x) => x.Quantity == qty))
				{
					continue;
				}
				// The same product named twice with different quantities zeroes both the stored
				// default and the sample's quantity__v. For example "A::2;;A::3" leaves A at 0,
				// while "A::2;;A::2" leaves it at 2. The dictionary only holds products whose
				// sample was actually created.
				if (dictionary.TryGetValue(prod, out var value))
				{
					if (value.Product.DefaultQuantity != qty)
					{
						value.Product.DefaultQuantity = 0;
						value.Sample.quantity__v = 0;
					}
					continue;
				}
				SeltaVo.Model.MCallSample mCallSample;
				SeltaVo.ViewModel.Call.CallSample callSample;
				// The product type picks the target collection, and each type is gated by its own
				// Samples_No* flag. Any type not listed here falls through to the other-samples
				// branch after the switch.
				switch (cp.Product.product_type__v)
				{
				case "sample__v":
					if (Samples_NoSamples)
					{
						continue;
					}
					cp.DefaultQuantity = qty;
					mCallSample = new SeltaVo.Model.MCallSample
					{
						product__v = cp.Product.id,
						quantity__v = qty
					};
					if (_sampleReceiver != null)
					{
						mCallSample.account__v = _sampleReceiver.Entity.id;
					}
					// A lot is filled in only when exactly one lot exists. With several lots the
					// choice is left open.
					if (cp.Lots.Count == 1)
					{
						mCallSample.lot__v = cp.Lots[0].name__v;
					}
					dictionary[prod] = callSample = CreateCallSample(mCallSample, cp);
					InsertCallSample(_callSamples, callSample);
					continue;
				case "brc__v":
					if (Samples_NoBRC)
					{
						continue;
					}
					cp.DefaultQuantity = qty;
					mCallSample = new SeltaVo.Model.MCallSample
					{
						product__v = cp.Product.id,
						quantity__v = qty
					};
					if (_sampleReceiver != null)
					{
						mCallSample.account__v = _sampleReceiver.Entity.id;
					}
					dictionary[prod] = callSample = CreateCallSample(mCallSample, cp);
					InsertCallSample(_callBRCSamples, callSample);
					continue;
				case "alternative_sample__v":
					if (Samples_NoAltSamples)
					{
						continue;
					}
					cp.DefaultQuantity = qty;
					mCallSample = new SeltaVo.Model.MCallSample
					{
						product__v = cp.Product.id,
						quantity__v = qty
					};
					if (_sampleReceiver != null)
					{
						mCallSample.account__v = _sampleReceiver.Entity.id;
					}
					dictionary[prod] = callSample = CreateCallSample(mCallSample, cp);
					InsertCallSample(_callAltSamples, callSample);
					continue;
				// Promotions are addressed to the call's account, and only when that account is
				// among AvailableReceivers. They do not use _sampleReceiver.
				case "promotional__v":
					if (Samples_NoPromotions)
					{
						continue;
					}
					cp.DefaultQuantity = qty;
					mCallSample = new SeltaVo.Model.MCallSample
					{
						product__v = cp.Product.id,
						quantity__v = qty
					};
					if (AvailableReceivers.Any((SeltaVo.ViewModel.Call.VMCallEntity x) => x.Entity.id == Account.id))
					{
						mCallSample.account__v = Account.id;
					}
					dictionary[prod] = callSample = CreateCallSample(mCallSample, cp);
					InsertCallSample(_callPromotions, callSample);
					continue;
				case "high_value_promotional__v":
					if (Samples_NoHighValuePromotions)
					{
						continue;
					}
					cp.DefaultQuantity = qty;
					mCallSample = new SeltaVo.Model.MCallSample
					{
						product__v = cp.Product.id,
						quantity__v = qty
					};
					if (_sampleReceiver != null)
					{
						mCallSample.account__v = _sampleReceiver.Entity.id;
					}
					dictionary[prod] = callSample = CreateCallSample(mCallSample, cp);
					InsertCallSample(_callHVPromotions, callSample);
					continue;
				}
				// Handles every product type not matched above. It addresses the account the same
				// way as promotions and adds to _callOtherSamples.
				if (Samples_NoOthers)
				{
					continue;
				}
				cp.DefaultQuantity = qty;
				mCallSample = new SeltaVo.Model.MCallSample
				{
					product__v = cp.Product.id,
					quantity__v = qty
				};
				if (AvailableReceivers.Any((SeltaVo.ViewModel.Call.VMCallEntity x) => x.Entity.id == Account.id))
				{
					mCallSample.account__v = Account.id;
				}
				dictionary[prod] = callSample = CreateCallSample(mCallSample, cp);
				InsertCallSample(_callOtherSamples, callSample);
			}
		}

		/// <summary>
		/// Recomputes sample limits and quantities whenever a watched entity changes SelectedQty,
		/// Sample or Product. Changes to any other property are ignored.
		/// </summary>
		private void EntityViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SelectedQty" || e.PropertyName == "Sample" || e.PropertyName == "Product")
			{
				SeltaVo.ViewModel.Call.VMCallUtils.UpdateSampleLimitsAndQuantities(this, null);
			}
		}

		internal bool HasControlledCallSample()
		{
			return CallDataSamples.HasControlledCallSample();
		}

		public bool NeedsAddressMatchOnSample()
		{
			return CallDataSamples.NeedsAddressMatchOnSample();
		}

		public bool HasControlledCallBRCSample()
		{
			return CallDataSamples.HasControlledCallBRCSample();
		}

		public bool HasNonControlledCallBRCSample(SeltaVo.Model.MAddress address)
		{
			return CallDataSamples.HasNonControlledCallBRCSample(address);
		}

		public bool NeedsAddressMatchOnBRCSample(SeltaVo.Model.MAddress address)
		{
			return CallDataSamples.NeedsAddressMatchOnBRCSample(address);
		}

		/// <summary>
		/// Returns true when CallDataSamples reports a controlled call sample and no non-controlled
		/// BRC is selected.
		/// </summary>
		public bool OnlyHasControlledCallBRCSample()
		{
			if (CallDataSamples.HasControlledCallSample() && !CallDataSamples.IsNonCtrlBRCselected())
			{
				return true;
			}
			return false;
		}

		internal bool HasCallSample()
		{
			return CallDataSamples.HasCallSample();
		}

		internal bool HasCallBRCSample()
		{
			return CallDataSamples.HasCallBRCSample();
		}

		/// <summary>
		/// Rebuilds _callDiscussions from the non-deleted "call2_discussion__vr" children. Each
		/// view model is created with the record's id, object type and the current VMState, and
		/// gets its Model set before Init(this). After loading, addDefaultDiscussion may add
		/// generated sections.
		/// </summary>
		private void initCallDiscussion()
		{
			_callDiscussions.Clear();
			System.Collections.Generic.List<SeltaVo.Model.SObject> child = _call.GetChild("call2_discussion__vr");
			foreach (SeltaVo.Model.SObject sObject in child)
			{
				if (!sObject.IsDeleted)
				{
					SeltaVo.ViewModel.Interfaces.IViewModelBuilder service = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>();
					SeltaVo.ViewModel.Call.VMCallDiscussion vMCallDiscussion = service.CreateInstance(sObject.id, "call2_discussion__v", sObject.object_type__v, VMState) as SeltaVo.ViewModel.Call.VMCallDiscussion;
					vMCallDiscussion.Model = sObject;
					vMCallDiscussion.Init(this);
					_callDiscussions.Add(vMCallDiscussion);
					UpdateCallDiscProdReadOnly();
				}
			}
			addDefaultDiscussion();
		}

		/// <summary>
		/// Adds discussion sections that the call's details require. A call not launched from CLM
		/// gets them only while it is planned and has no discussions yet. A call launched from CLM
		/// gets them only in edit mode, and only for details that still lack one.
		/// </summary>
		private void addDefaultDiscussion()
		{
			if (!IsCallLaunchedFromCLM)
			{
				// The method continues for Planned, or for New with status "planned__v". Any other
				// state, or any existing discussion, ends it here.
				if ((VMState != eObjectState.Planned && (VMState != eObjectState.New || Call.call2_status__v != "planned__v")) || _callDiscussions.Count != 0)
				{
					return;
				}
				// A single section is added for the one detail only when there is exactly one call
				// detail, DetailDiscussionSetting is 2, there is exactly one detail product of
				// type Detail, and exactly one product in IncludeNonFavoriteDetailProducts does
				// not have no_details__v set. In every other case, each detail whose
				// require_discussion__v is "yes__v" gets its own section.
				if (CallDetails.Count == 1 && DetailDiscussionSetting == 2 && _detailProducts.Count == 1 && _detailProducts[0].Product.eProductType == EnumProductType.Detail && IncludeNonFavoriteDetailProducts.Where((SeltaVo.ViewModel.Call.CallProduct x) => !x.Product.no_details__v).Count() == 1)
				{
					addNewCallDiscussionSection(CallDetails[0].Product.ProductKey);
					return;
				}
				{
					foreach (SeltaVo.ViewModel.Call.CallDetail callDetail in CallDetails)
					{
						if (callDetail.Product.require_discussion__v == "yes__v")
						{
							addNewCallDiscussionSection(callDetail.Product.ProductKey);
						}
					}
					return;
				}
			}
			// Reached only when the call was launched from CLM, because every non-CLM path above
			// returns.
			if (IsEditMode())
			{
				if (DetailDiscussionSetting == 2 && CallDetails.Count == 1 && _callDiscussions.Count == 0)
				{
					addNewCallDiscussionSection(CallDetails[0].Product.ProductKey);
					return;
				}
				foreach (SeltaVo.ViewModel.Call.CallDetail callDetail2 in CallDetails)
				{
					// RequireDiscussionExist stops a section from being added twice, so calling
					// this method again does not duplicate discussions.
					if ((DetailDiscussionSetting == 2 || callDetail2.Product.require_discussion__v == "yes__v") && !RequireDiscussionExist(callDetail2, _callDiscussions))
					{
						addNewCallDiscussionSection(callDetail2.Product.ProductKey);
					}
				}
			}
		}

		/// <summary>
		/// Appends a deep copy of the section and refreshes product read-only state. The medical
		/// clone below does no such refresh.
		/// </summary>
		public SeltaVo.ViewModel.Call.VMCallDiscussion CloneCallDiscussionSection(SeltaVo.ViewModel.Call.VMCallDiscussion vm)
		{
			SeltaVo.ViewModel.Call.VMCallDiscussion vMCallDiscussion = vm.DeepCopy();
			_callDiscussions.Add(vMCallDiscussion);
			UpdateCallDiscProdReadOnly();
			return vMCallDiscussion;
		}

		internal SeltaVo.ViewModel.Call.VMMedicalDiscussion CloneMedicalDiscussionSection(SeltaVo.ViewModel.Call.VMMedicalDiscussion vm)
		{
			SeltaVo.ViewModel.Call.VMMedicalDiscussion vMMedicalDiscussion = vm.DeepCopy();
			_medicalDiscussions.Add(vMMedicalDiscussion);
			return vMMedicalDiscussion;
		}

		/// <summary>
		/// Creates a new discussion section for a product. The call's object type is mapped by API
		/// name to the discussion object type of the same name. If that yields no id, or the type
		/// cannot be found under the RPRL filter, the default discussion type is used instead. The
		/// medical event and the default account tactic are passed as initial values when they are
		/// set.
		/// </summary>
		public SeltaVo.ViewModel.Call.VMCallDiscussion addNewCallDiscussionSection(string productKey)
		{
			string objectTypeApiNameById = MetadataProvider.GetObjectTypeApiNameById(_call.object_type__v, "call2__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.O);
			string text = MetadataProvider.GetObjectTypeIdByApi(objectTypeApiNameById, "call2_discussion__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.O);
			global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType objectTypeById = MetadataProvider.GetObjectTypeById(text, "call2_discussion__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.RPRL);
			if (string.IsNullOrWhiteSpace(text) || objectTypeById == null)
			{
				text = MetadataProvider.GetDefaultObjectTypeId("call2_discussion__v", true);
			}
			System.Collections.Generic.Dictionary<string, object> dictionary = new System.Collections.Generic.Dictionary<string, object>();
			if (!string.IsNullOrEmpty(_call.medical_event__v))
			{
				dictionary.Add("medical_event__v", Call.medical_event__v);
			}
			if (_callDiscussionDefaultAccountTactic.IsSomething(true))
			{
				dictionary.Add("account_tactic__v", _callDiscussionDefaultAccountTactic);
			}
			SeltaVo.ViewModel.Interfaces.IViewModelBuilder service = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>();
			SeltaVo.ViewModel.Call.VMCallDiscussion vMCallDiscussion = service.CreateInstance(null, "call2_discussion__v", text, eObjectState.Planned, dictionary) as SeltaVo.ViewModel.Call.VMCallDiscussion;
			// The product is set before Init(this), so initialisation sees it.
			vMCallDiscussion.InitProduct(productKey);
			vMCallDiscussion.Init(this);
			_callDiscussions.Add(vMCallDiscussion);
			UpdateCallDiscProdReadOnly();
			return vMCallDiscussion;
		}

		/// <summary>
		/// Rebuilds _medicalDiscussions from the non-deleted "medical_discussion__vr" children in
		/// the same way as call discussions. No default medical discussion is added.
		/// </summary>
		private void initMedicalDiscussion()
		{
			_medicalDiscussions.Clear();
			System.Collections.Generic.List<SeltaVo.Model.SObject> child = _call.GetChild("medical_discussion__vr");
			foreach (SeltaVo.Model.SObject sObject in child)
			{
				if (!sObject.IsDeleted)
				{
					SeltaVo.ViewModel.Interfaces.IViewModelBuilder service = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>();
					SeltaVo.ViewModel.Call.VMMedicalDiscussion vMMedicalDiscussion = service.CreateInstance(sObject.id, "medical_discussion__v", sObject.object_type__v, VMState) as SeltaVo.ViewModel.Call.VMMedicalDiscussion;
					vMMedicalDiscussion.Model = sObject;
					vMMedicalDiscussion.Init(this);
					_medicalDiscussions.Add(vMMedicalDiscussion);
				}
			}
		}

		/// <summary>
		/// Uses the caller's record type id as given, with no fallback. PostInitInstance runs
		/// before Init(this).
		/// </summary>
		public SeltaVo.ViewModel.Call.VMMedicalDiscussion addNewMedicalDiscussion(string recordTypeId)
		{
			System.Collections.Generic.Dictionary<string, object> dictionary = new System.Collections.Generic.Dictionary<string, object>();
			if (!string.IsNullOrEmpty(_call.medical_event__v))
			{
				dictionary.Add("medical_event__v", Call.medical_event__v);
			}
			SeltaVo.ViewModel.Interfaces.IViewModelBuilder service = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>();
			SeltaVo.ViewModel.Call.VMMedicalDiscussion vMMedicalDiscussion = service.CreateInstance(null, "medical_discussion__v", recordTypeId, eObjectState.Planned, dictionary) as SeltaVo.ViewModel.Call.VMMedicalDiscussion;
			vMMedicalDiscussion.PostInitInstance();
			vMMedicalDiscussion.Init(this);
			_medicalDiscussions.Add(vMMedicalDiscussion);
			return vMMedicalDiscussion;
		}

		/// <summary>
		/// Passes the whole key set to every call discussion. Medical discussions are not touched.
		/// </summary>
		public void RemoveProductFromDiscussions(System.Collections.Generic.ISet<string> productKeys)
		{
			foreach (SeltaVo.ViewModel.Call.VMCallDiscussion callDiscussion in _callDiscussions)
			{
				callDiscussion.RemoveProduct(productKeys);
			}
		}

		/// <summary>
		/// Loads follow-up tasks into CallFollowups. Each task is copied into a fresh template
		/// object, which becomes the view model's Model. The list is then sorted by AccountName and
		/// then by DueDate.
		/// </summary>
		private void initCallFollowups()
		{
			CallFollowups.Clear();
			System.Collections.Generic.List<SeltaVo.ViewModel.Call.CallFollowup.VMCallFollowup> list = new System.Collections.Generic.List<SeltaVo.ViewModel.Call.CallFollowup.VMCallFollowup>();
			System.Collections.Generic.List<SeltaVo.Model.SObject> child = _call.GetChild("call_followup_tasks__vr");
			foreach (SeltaVo.Model.SObject sObject in child)
			{
				// A task marked deleted is still loaded if its status is "active__v".
				if (!sObject.IsDeleted || sObject.status__v == "active__v")
				{
					SeltaVo.Model.MCallFollowupTask mCallFollowupTask = sObject as SeltaVo.Model.MCallFollowupTask;
					SeltaVo.Model.MCallFollowupTaskTemplate mCallFollowupTaskTemplate = SeltaVo.Model.SObjectBuilder.CreateNewInstance("call_followup_template__v") as SeltaVo.Model.MCallFollowupTaskTemplate;
					mCallFollowupTaskTemplate.Copy(mCallFollowupTask);
					System.Collections.Generic.Dictionary<string, object> dictionary = new System.Collections.Generic.Dictionary<string, object>();
					dictionary.Add("Model", mCallFollowupTaskTemplate);
					SeltaVo.ViewModel.Interfaces.IViewModelBuilder service = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>();
					SeltaVo.ViewModel.Call.CallFollowup.VMCallFollowup vMCallFollowup = service.CreateInstance(null, "call_followup_template__v", null, VMState, dictionary) as SeltaVo.ViewModel.Call.CallFollowup.VMCallFollowup;
					vMCallFollowup.PostInitInstance();
					vMCallFollowup.Init(this);
					list.Add(vMCallFollowup);
				}
			}
			foreach (SeltaVo.ViewModel.Call.CallFollowup.VMCallFollowup item in System.Linq.Enumerable.ThenBy<SeltaVo.ViewModel.Call.CallFollowup.VMCallFollowup, System.DateTime?>(System.Linq.Enumerable.OrderBy<SeltaVo.ViewModel.Call.CallFollowup.VMCallFollowup, string>(list, (SeltaVo.ViewModel.Call.CallFollowup.VMCallFollowup a) => a.AccountName), (SeltaVo.ViewModel.Call.CallFollowup.VMCallFollowup b) => b.DueDate))
			{
				CallFollowups.Add(item);
			}
		}

		public SeltaVo.ViewModel.Call.CallFollowup.VMCallFollowup AddNewCallFollowup()
		{
			// Uses the first template flagged default_task__v, copies it, and stamps it with the
			// current user id and the account id. With no default template the dictionary stays
			// empty and the builder creates the model itself.
			SeltaVo.Model.MCallFollowupTaskTemplate mCallFollowupTaskTemplate = SeltaVo.Repository.RepoCallReports.LoadCallFollowupTemplates().FirstOrDefault((SeltaVo.Model.MCallFollowupTaskTemplate t) => t.default_task__v);
			System.Collections.Generic.Dictionary<string, object> dictionary = new System.Collections.Generic.Dictionary<string, object>();
			if (mCallFollowupTaskTemplate != null)
			{
				SeltaVo.Model.MCallFollowupTaskTemplate mCallFollowupTaskTemplate2 = SeltaVo.Model.SObjectBuilder.CreateNewInstance("call_followup_template__v") as SeltaVo.Model.MCallFollowupTaskTemplate;
				mCallFollowupTaskTemplate2.Copy(mCallFollowupTaskTemplate);
				mCallFollowupTaskTemplate2.SetFieldDefaultValues(GetUserIdAndName().Value.Item1, Account.id);
				dictionary.Add("Model", mCallFollowupTaskTemplate2);
			}
			SeltaVo.ViewModel.Interfaces.IViewModelBuilder service = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>();
			SeltaVo.ViewModel.Call.CallFollowup.VMCallFollowup vMCallFollowup = service.CreateInstance(null, "call_followup_template__v", null, eObjectState.Planned, dictionary) as SeltaVo.ViewModel.Call.CallFollowup.VMCallFollowup;
			vMCallFollowup.PostInitInstance();
			vMCallFollowup.Init(this);
			CallFollowups.Add(vMCallFollowup);
			return vMCallFollowup;
		}

		public void UpdateCallFollowups()
		{
			// Iterates over a ToList snapshot, so a refresh cannot disturb the enumeration of
			// CallFollowups.
			CallFollowups.ToList().ForEach(delegate(SeltaVo.ViewModel.Call.CallFollowup.VMCallFollowup c)
			{
				c.RefreshAccounts();
			});
		}

		/// <summary>
		/// Writes CallFollowups back into the call's child task list. The first pass marks as
		/// deleted every task with no view model of the same id and sets its Parent_Id to the call.
		/// </summary>
		private void processCallFollowups()
		{
			System.Collections.Generic.List<SeltaVo.Model.SObject> followups = Call.GetChild("call_followup_tasks__vr");
			for (int i = 0; i < followups.Count; i++)
			{
				if (!CallFollowups.Any((SeltaVo.ViewModel.Call.CallFollowup.VMCallFollowup c) => c.Model.id == followups[i].id))
				{
					followups[i].IsDeleted = true;
					followups[i].Parent_Id = Call.id;
				}
			}
			// The second pass handles each view model. A matching task gets the template values
			// copied in, is undeleted and is flagged changed. With no match, a new task is created
			// that keeps the template's id and mobile_id, and it is appended to the list from
			// GetChild.
			foreach (SeltaVo.ViewModel.Call.CallFollowup.VMCallFollowup callFollowup in CallFollowups)
			{
				SeltaVo.Model.MCallFollowupTaskTemplate source = (SeltaVo.Model.MCallFollowupTaskTemplate)callFollowup.Model;
				SeltaVo.Model.MCallFollowupTask mCallFollowupTask = followups.Cast<SeltaVo.Model.MCallFollowupTask>().FirstOrDefault((SeltaVo.Model.MCallFollowupTask x) => x.id == source.id);
				if (mCallFollowupTask != null)
				{
					mCallFollowupTask.Copy(source);
					mCallFollowupTask.IsDeleted = false;
					mCallFollowupTask.IsChanged_vod = true;
					continue;
				}
				SeltaVo.Model.MCallFollowupTask mCallFollowupTask2 = SeltaVo.Model.SObjectBuilder.CreateNewInstance("call_followup_task__v") as SeltaVo.Model.MCallFollowupTask;
				mCallFollowupTask2.Copy(source);
				mCallFollowupTask2.id = source.id;
				mCallFollowupTask2.mobile_id__v = source.mobile_id__v;
				mCallFollowupTask2.IsChanged_vod = false;
				mCallFollowupTask2.IsDeleted = false;
				// A call not yet saved may have no id, so the task falls back to the call's mobile
				// id.
				mCallFollowupTask2.call__v = Call.id ?? Call.mobile_id__v;
				followups.Add(mCallFollowupTask2);
			}
		}

		/// <summary>
		/// Requires the follow-up section on the page layout and not being in child-call mode.
		/// Group, group-unique and person-with-location calls then always show it. Other calls show
		/// it only when Attendees_PersonAllowAttendee is true.
		/// </summary>
		public bool CanDisplayCallFollowup
		{
			get
			{
				if (IsCallFollowupOnPageLayout && !IsChildCallMode)
				{
					if (!IsPersonCallWithLocation && !IsGroupCall() && !IsGroupUnique)
					{
						return Attendees_PersonAllowAttendee;
					}
					return true;
				}
				return false;
			}
		}

		public bool IsCallFollowupOnPageLayout => MetadataProvider.IsControlSectionOnPageLayout("call2__v", RecordTypeId, global::Metadata.ControlSectionType.followup_section__v);

		public string PreSelectedCallObjectiveId { get; set; }

		public System.DateTime? PreSelectedCallObjectiveDateTime { get; set; }

		public SeltaVo.ViewModel.Call.VMCallObjectiveInCallReport CLMLaunchedByCallObjective { get; set; }

		/// <summary>
		/// Selects each CLM-type objective that matches one of the call's CLM key messages. It
		/// never clears a selection, and it does nothing when either collection is null or empty.
		/// </summary>
		public void MarkAssociatedCallObjectivesAsSelected()
		{
			if (CallObjectives == null || CallObjectives.Count == 0 || CallCLMKeyMessages == null || CallCLMKeyMessages.Count == 0)
			{
				return;
			}
			foreach (SeltaVo.ViewModel.Call.VMCallObjectiveInCallReport item in CallObjectives.Where((SeltaVo.ViewModel.Call.VMCallObjectiveInCallReport x) => x.IsPresentationIdAndRecordTypeCLM).ToList())
			{
				if (item.MatchPresentationMessageKey(CallCLMKeyMessages))
				{
					item.Selected = true;
				}
			}
		}

		/// <summary>
		/// Undoes the CLM link for an objective whose presentation was not completed. It clears
		/// both selection flags and the objective's call2__v, and removes it as the launching
		/// objective of its report. A null argument is ignored.
		/// </summary>
		public void CleanUpCLMWhenPresentationNotCompleted(SeltaVo.ViewModel.Call.VMCallObjectiveInCallReport obj)
		{
			if (obj != null)
			{
				SeltaVo.ViewModel.Call.VMCallObjectiveInCallReport o = obj;
				o.Selected = false;
				o.InitiallySelected = false;
				o.Objective.call2__v = string.Empty;
				if (o.CallReport != null)
				{
					o.CallReport.CLMLaunchedByCallObjective = null;
				}
			}
		}

		/// <summary>
		/// Reloads CallObjectives, then applies the CLM key-message selection first and the
		/// pre-selected objective second.
		/// </summary>
		private void loadCallObjectives()
		{
			CallObjectives.Clear();
			System.Collections.Generic.IEnumerable<SeltaVo.ViewModel.Call.VMCallObjectiveInCallReport> enumerable = getCallObjectives();
			foreach (SeltaVo.ViewModel.Call.VMCallObjectiveInCallReport callObjective in enumerable)
			{
				CallObjectives.Add(callObjective);
			}
			MarkAssociatedCallObjectivesAsSelected();
			MarkPreSelectedCallObjectiveAsSelected();
		}

		/// <summary>
		/// Selects the objective whose model id equals PreSelectedCallObjectiveId. Contract,
		/// contract-partner and CLM record types are excluded, so CLM objectives are selected only
		/// by MarkAssociatedCallObjectivesAsSelected.
		/// </summary>
		private void MarkPreSelectedCallObjectiveAsSelected()
		{
			if (!string.IsNullOrEmpty(PreSelectedCallObjectiveId))
			{
				SeltaVo.ViewModel.Call.VMCallObjectiveInCallReport vMCallObjectiveInCallReport = CallObjectives.FirstOrDefault((SeltaVo.ViewModel.Call.VMCallObjectiveInCallReport x) => x != null && x.Model != null && x.Model.id == PreSelectedCallObjectiveId);
				if (vMCallObjectiveInCallReport != null && !SeltaVo.Utils.CallObjectiveUtils.IsCallObjectiveRecordTypeContract(vMCallObjectiveInCallReport.Objective) && !SeltaVo.Utils.CallObjectiveUtils.IsCallObjectiveRecordTypeContractPartner(vMCallObjectiveInCallReport.Objective) && !SeltaVo.Utils.CallObjectiveUtils.IsCallObjectiveRecordTypeCLM(vMCallObjectiveInCallReport.Objective))
				{
					vMCallObjectiveInCallReport.Selected = true;
				}
			}
		}
	}
}
