/*
 * Prepares page view models, and in some cases their views, before navigation, and tears them down
 * on the way back. InitializationGateway picks a per-page IPageInitializer, first by the target
 * type's name and later by the PageType of the result it produced, and hands the call on. Each
 * initializer's NavigateToPage wraps the parameter in a typed result object after initialising it.
 * Its NavigateFromPage later receives that same result to reset flags or call Cleanup.
 * Initializers are created fresh on every call, so whatever must survive from arrival to departure
 * travels only inside the result object.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using SeltaVo.View;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.View.OrderManagement;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Account.KOLProfile;
using SeltaVo.ViewModel.ConsentCapture;
using SeltaVo.View.ConsentCapture;
using SeltaVo.ViewModel.HomePage;
using SeltaVo.ViewModel.OrderManagement;
using Windows.Foundation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using SeltaVo.ViewModel.Account.Overview;
using SeltaVo.ViewModel.CommercialInsights;

namespace SeltaVo.Service.InitializationHelpers
{
    //This provides a one place to interpret the defaults that are provided to the GoTo navigation methods
    //It then look at the initializing an object to be navigated to and generating the needed Description pages before navigation
    public class InitializationGateway : IPageInitializer
    {
        /// <summary>
        /// Maps the destination type to an initializer and returns that initializer's result. A
        /// type with no case yields null, and the caller must tolerate that.
        /// </summary>
        public async Task<BaseInitializationResult> NavigateToPage(Type pageType, object parameter)
        {
            IPageInitializer initializer = null;
            // Matching is by the simple type name, not by the type itself, so two classes with the
            // same name in different namespaces take the same branch.
            switch (pageType.Name)
            {
                case nameof(VHomePage):
                    initializer = new HomepageInitializer();
                    break;
                case nameof(MyAccounts):
                    initializer = new VAccountListInitializer(null);
                    break;
                // These cases are written as literal names rather than nameof, so they match by
                // name alone and share an initializer with the case that follows.
                case "MasterDetailSectionPage":
                case nameof(HorizontalSectionPage):
                    initializer = new HorizontalSectionPageInitializer();
                    break;
                case nameof(VerticalSectionPage):
                    initializer = new VerticalSectionPageInitializer();
                    break;
                case nameof(TimelinePage):
                    initializer = new AccountOverviewInitializer();
                    break;
                case nameof(KOLProfile):
                    initializer = new KOLProfileInitializer();
                    break;
                case nameof(VConsentCapture):
                    initializer = new ConsentCaptureInitializationHelper.ConsentCaptureInitializer();
                    break;
                case nameof(DeliverySplitPage):
                    initializer = new DeliverySplitPageInitializer();
                    break;
                case nameof(OrderSignaturePage):
                    initializer = new OrderSignaturePageInitializer();
                    break;
                // Both names get a CallSignaturePageResult, whose page type is CallSignaturePage
                // on the return trip.
                case "RemoteSignaturePage":
                case "SignaturePage":
                    initializer = new CallSignaturePageInitializer();
                    break;
                default:
                    break;
            }

            // Only a matched initializer is awaited; the parameter is passed through untouched.
            if (initializer != null)
                return await initializer.NavigateToPage(pageType, parameter);

            return null;
        }

        /// <summary>
        /// Chooses the teardown initializer from the enum carried by the result, not from a type
        /// name. The result must be non-null because its PageType is read before any check.
        /// </summary>
        public async Task NavigateFromPage(BaseInitializationResult result)
        {
            IPageInitializer initializer = null;
            // This switch and the one in NavigateToPage cover different sets:
            // VSampleInventoryListPage appears only here, and an enum value with no case simply
            // does nothing.
            switch (result.PageType)
            {
                case PageTypeEnum.HorizontalSectionPage:
                    initializer = new HorizontalSectionPageInitializer();
                    break;
                case PageTypeEnum.MyAccounts:
                    initializer = new VAccountListInitializer(null);
                    break;
                case PageTypeEnum.VerticalSectionPage:
                    initializer = new VAccountListInitializer(null);
                    break;
                case PageTypeEnum.VHomePage:
                    initializer = new HomepageInitializer();
                    break;
                case PageTypeEnum.OrderSignaturePage:
                    initializer = new OrderSignaturePageInitializer();
                    break;
                case PageTypeEnum.AccountOverview:
                    initializer = new AccountOverviewInitializer();
                    break;
                case PageTypeEnum.KOLProfile:
                    initializer = new KOLProfileInitializer();
                    break;
                case PageTypeEnum.VConsentCapture:
                    initializer = new ConsentCaptureInitializationHelper.ConsentCaptureInitializer();
                    break;
                case PageTypeEnum.VSampleInventoryListPage:
                    initializer = new SampleInvListPageInitializer();
                    break;
                case PageTypeEnum.DeliverySplitPage:
                    initializer = new DeliverySplitPageInitializer();
                    break;
                case PageTypeEnum.CallSignaturePage:
                    initializer = new CallSignaturePageInitializer();
                    break;
            }

            if (initializer != null)
                await initializer.NavigateFromPage(result);
        }
    }

    /// <summary>
    /// Prepares an order view model for the delivery split page and resets its split UI state when
    /// the user leaves.
    /// </summary>
    public class DeliverySplitPageInitializer : IPageInitializer
    {
        public async Task NavigateFromPage(BaseInitializationResult result)
        {
            // The PageType check guards the cast below. Any other or missing result is ignored.
            if (result == null || result.PageType != PageTypeEnum.DeliverySplitPage)
            {
                return;
            }
            // An as-cast, so initResult is null if a different class reports DeliverySplitPage.
            var initResult = (result as DeliverySplitPageResult);
            if (initResult.VMOrder != null)
            {
                // Hides the split-dates control and clears the selected line, so the order view
                // model shows no split state the next time it is used.
                initResult.VMOrder.ShowSplitDatesControl = false;
                initResult.VMOrder.SelectedLine = null;
            }
        }

        /// <summary>
        /// A parameter that is not a VMOrder still returns a result, with VMOrder left null, so
        /// teardown later skips it.
        /// </summary>
        public async Task<BaseInitializationResult> NavigateToPage(Type pageType, object parameter)
        {
            var result = new DeliverySplitPageResult();
            result.VMOrder = parameter as SeltaVo.ViewModel.OrderManagement.VMOrder;
            if (result.VMOrder == null)
                return result;

            // Post-initialisation runs before the delivery details are built, and InOldSplit is
            // set only after both.
            result.VMOrder.PostInitInstance();
            result.VMOrder.InitializeDeliveryDetails();
            result.VMOrder.InOldSplit = true;

            return result;
        }
    }

    /// <summary>
    /// Groups the consent capture result and its initializer as nested types. The gateway reaches
    /// the initializer through this outer class.
    /// </summary>
    public class ConsentCaptureInitializationHelper
    {
        public class ConsentCaptureResult : BaseInitializationResult
        {
            public override PageTypeEnum PageType
            {
                get
                {
                    return PageTypeEnum.VConsentCapture;
                }
            }

            public VMConsentCapture VMConsentCapture { get; set; }
        }

        public class ConsentCaptureInitializer : IPageInitializer
        {
            /// <summary>
            /// Each guard returns quietly: a null result, a result of another type, or one with no
            /// view model leads to no cleanup.
            /// </summary>
            public async Task NavigateFromPage(BaseInitializationResult result)
            {
                if (result == null)
                {
                    return;
                }

                if (!(result is ConsentCaptureResult))
                {
                    return;
                }

                var initResult = result as ConsentCaptureResult;

                if (initResult.VMConsentCapture == null)
                {
                    return;
                }
                
                // Cleanup is the only teardown step for consent capture.
                initResult.VMConsentCapture.Cleanup();
            }

            /// <summary>
            /// Initialize runs only when the parameter really is a VMConsentCapture. Otherwise an
            /// empty result is returned.
            /// </summary>
            public async Task<BaseInitializationResult> NavigateToPage(System.Type pageType, object parameter)
            {
                var result = new ConsentCaptureResult();
                result.VMConsentCapture = parameter as VMConsentCapture;

                if (result.VMConsentCapture == null)
                {
                    return result;
                }

                result.VMConsentCapture.Initialize();
                return result;
            }
        }
    }

    /// <summary>
    /// Puts an order into signing mode and builds its order page from the describe configuration.
    /// Leaving reverses the two flags.
    /// </summary>
    public class OrderSignaturePageInitializer : IPageInitializer
    {
        /// <summary>
        /// The result is used without a null or type check, so it must be an
        /// OrderSignaturePageResult with a VMOrder.
        /// </summary>
        public async Task NavigateFromPage(BaseInitializationResult result)
        {
            var initResult = result as OrderSignaturePageResult;
            initResult.VMOrder.DisableLink = false;
            initResult.VMOrder.ForSign = false;
        }

        /// <summary>
        /// The parameter must be a VMOrder, because its members are used directly after the
        /// as-cast.
        /// </summary>
        public async Task<BaseInitializationResult> NavigateToPage(System.Type pageType, object parameter)
        {
            var result = new OrderSignaturePageResult();
            result.VMOrder = parameter as VMOrder;
            // DisableLink and ForSign stay true for as long as the signature page is shown.
            // NavigateFromPage sets both back to false.
            result.VMOrder.DisableLink = true;
            result.VMOrder.ForSign = true;

            result.VMOrder.InitSignatureVM();
            // Records the order status as it stands on arrival, before any signing step can change
            // it.
            result.VMOrder.OriginalStatus = result.VMOrder.Order.order_status__v;

            // The page configuration is keyed by the object name, the order's record type and its
            // view-model state.
            var vDescribeOrder = DescribePageBuilder.CreatePageConfig("order__v", result.VMOrder.RecordTypeId,
                result.VMOrder.VMState);
            // CreateTortenexPage's product is cast with as, so VOrderPage is null whenever it
            // builds another page class.
            result.VOrderPage = vDescribeOrder.CreateTortenexPage(null) as VOrderPage;
            // The page binds to the same VMOrder whose flags were just set, and is sized to the
            // vertical page width.
            result.VOrderPage.DataContext = result.VMOrder;
            result.VOrderPage.PageWidth = ViewUtils.GetVerticalPageWidth();
            return result;
        }
    }

    public partial class HomepageInitializer : IPageInitializer
    {
        /// <summary>
        /// Builds the home page view model as VHomePage does on a forward navigation: a new,
        /// initialised VMHomePage that takes the navigation context's parameters.
        /// </summary>
        public Task<BaseInitializationResult> NavigateToPage(Type pageType, object parameter)
        {
            var vm = new VMHomePage();
            vm.Initialize();
            // Navigation parameters are copied only when the parameter is a
            // TortenexNavigationContext. Any other parameter leaves NavParam unset.
            if (parameter is TortenexNavigationContext navContext)
            {
                vm.NavParam = navContext.Parameters;
            }

            return Task.FromResult<BaseInitializationResult>(new HomepageResult { VMHomePage = vm });
        }

        /// <summary>
        /// The home page needs no teardown.
        /// </summary>
        public Task NavigateFromPage(BaseInitializationResult result)
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Builds a section page for any VMBase, links its visible field view models to the view model
    /// by field name, and initialises related lists. Leaving cleans up both page and view model.
    /// </summary>
    public class HorizontalSectionPageInitializer : IPageInitializer
    {
        /// <summary>
        /// Page cleanup runs before view-model cleanup. Each runs only if it is present.
        /// </summary>
        public async Task NavigateFromPage(BaseInitializationResult result)
        {
            if (result == null)
            {
                return;
            }
            
            if (!(result is HorizontalSectionPageResult))
            {
                return;
            }

            var initResult = (HorizontalSectionPageResult)result;
            if (initResult.TortenexPage != null)
            {
                initResult.TortenexPage.Cleanup();
            }

            if (initResult.VMBase != null)
            {
                initResult.VMBase.Cleanup();
            }
            
        }

        /// <summary>
        /// The parameter is expected to be a VMBase. The builder receives it even when the as-cast
        /// has produced null.
        /// </summary>
        public async Task<BaseInitializationResult> NavigateToPage(Type pageType, object parameter)
        {
            var result = new HorizontalSectionPageResult();
            result.VMBase = parameter as VMBase;

            result.TortenexPage = TortenexPageBuilder.CreateTortenexPage(result.VMBase);

            // When no page can be built, the result carries the view model but no field map is set
            // and no related lists are initialised.
            if (result.TortenexPage == null)
            {
                return result;
            }


            // The subtitle is computed only when the view model has a model behind it.
            if (result.VMBase.Model != null)
            {
                result.VMBase.GetSubTitle();
            }

            // Keyed by the definition field name. Later entries overwrite earlier ones, so the
            // last field seen for a name wins.
            Dictionary<string, VMField> dicVMFields = new Dictionary<string, VMField>();
            foreach (TortenexSection vSection in result.TortenexPage.VSections)
            {
                // Fields in collapsed sections never reach the map, so the view model does not
                // receive them.
                if (vSection.ToRender() != Visibility.Collapsed)
                {
                    foreach (TortenexBasePageField basePageField in vSection.PageFields)
                    {
                        var vmFields = basePageField.GetVMFields();
                        if (vmFields != null)
                        {
                            foreach (VMField vmField in vmFields)
                            {
                                // when there are two columns with the same name, the second one will replace the previous one,
                                // so only the second one will be bound to View, no impact on data latter unless multiple binding exists
                                dicVMFields[vmField.DescribeControl.DefnField.Name] = vmField;
                            }
                        }
                    }

                    // Added fields are stored after the section's page fields, so they override a
                    // page field of the same name. For example, a page field and an added field
                    // both named "status" leave only the added one in the map.
                    foreach (VMField vmField in vSection.AddedVMFields)
                    {
                        dicVMFields[vmField.DescribeControl.DefnField.Name] = vmField;
                    }
                }
            }

            // The field map is handed over before related lists are initialised, so lists see a
            // view model whose fields are already set.
            result.VMBase.SetVMFields(dicVMFields);

            // Each related list is given the whole page during initialisation.
            foreach (TortenexRelatedList relatedList in result.TortenexPage.VRelatedLists)
            {
                relatedList.Init(result.TortenexPage);
            }

            return result;
        }
    }

    /// <summary>
    /// Initialises the account overview view model on arrival and arms AllowCleanUp, so that
    /// teardown runs only while the flag is set.
    /// </summary>
    public class AccountOverviewInitializer : IPageInitializer
    {
        public async Task NavigateFromPage(BaseInitializationResult result)
        {
            if (result == null)
            {
                return;
            }
          
            if (!(result is AccountOverviewResult))
            {
                return;
            }

            var initResult = result as AccountOverviewResult;
            
            if (initResult.VMAccountOverview == null)
            {
                return;
            }

            // The view model can clear AllowCleanUp itself to keep its state when navigation
            // leaves the page.
            if (initResult.VMAccountOverview.AllowCleanUp)
            {
                initResult.VMAccountOverview.Cleanup();
            }
        }

        public async Task<BaseInitializationResult> NavigateToPage(Type pageType, object parameter)
        {
            var result = new AccountOverviewResult();
            result.VMAccountOverview = parameter as VMAccountOverview;

            if (result.VMAccountOverview == null)
            {
                return result;
            }

            result.VMAccountOverview.Initialize();
            // Set after Initialize, so a failure inside Initialize leaves cleanup disarmed.
            result.VMAccountOverview.AllowCleanUp = true;

            return result;
        }
    }

    /// <summary>
    /// Initialises a KOL profile view model and rebuilds its section list in the configured order.
    /// Teardown follows the same AllowCleanUp rule as the account overview.
    /// </summary>
    public class KOLProfileInitializer : IPageInitializer
    {
        public async Task NavigateFromPage(BaseInitializationResult result)
        {
            if (result == null)
            {
                return;
            }

            if (!(result is KOLProfileResult))
            {
                return;
            }

            var initResult = result as KOLProfileResult;

            if (initResult.VMKOLProfile == null)
            {
                return;
            }
            // Cleanup is skipped when AllowCleanUp has been cleared, which keeps the profile state
            // intact.
            if (initResult.VMKOLProfile.AllowCleanUp)
            {
                initResult.VMKOLProfile.Cleanup();
            }
        }

        /// <summary>
        /// A parameter that is not a VMKOLProfile yields an empty result with no initialisation.
        /// </summary>
        public async Task<BaseInitializationResult> NavigateToPage(Type pageType, object parameter)
        {
            var result = new KOLProfileResult();
            result.VMKOLProfile = parameter as VMKOLProfile;

            if (result.VMKOLProfile == null)
            {
                return result;
            }
            result.VMKOLProfile.Initialize();
            result.VMKOLProfile.AllowCleanUp = true;
            // The sections are rebuilt only when an order list with at least one entry exists.
            // Otherwise KOLSections is left as Initialize produced it.
            if (result.VMKOLProfile != null && result.VMKOLProfile.KOLProfileSectionListInOrder != null && result.VMKOLProfile.KOLProfileSectionListInOrder.Count > 0)
            {
                // One converter supplies each section's colour brush from its object name.
                ModuleNameToColor moduleNameToColor = new ModuleNameToColor();
                // Clearing first means a repeat navigation does not add the sections twice.
                result.VMKOLProfile.KOLSections.Clear();
                // The sections are added in list order. Each key names a related list and account
                // field, maps to one section property, and is skipped when its section is not
                // defined. For example, a list holding focus_area__v.account__v then
                // position__v.account__v, with positions undefined, leaves only FocusAreas in
                // KOLSections.
                foreach (string name in result.VMKOLProfile.KOLProfileSectionListInOrder)
                {
                    switch (name)
                    {
                        // The related list name differs from the object name here, so the section
                        // is built on publication__v while it reads stakeholder_publication__v.
                        case "stakeholder_publication__v.account_id__v":
                            if (!result.VMKOLProfile.IsPublicationSectionDefined) break;
                            result.VMKOLProfile.Publications = new VMKOLProfileSection(result.VMKOLProfile, "publication__v", (moduleNameToColor.Convert("publication__v", typeof(SolidColorBrush), null, null)) as SolidColorBrush, result.VMKOLProfile.AccountId);
                            result.VMKOLProfile.Publications.RelatedListName = "stakeholder_publication__v";
                            result.VMKOLProfile.KOLSections.Add(result.VMKOLProfile.Publications);
                            break;
                        case "event_attendee__v.account__v":
                            if (!result.VMKOLProfile.IsEventAttendeeSectionDefined) break;
                            result.VMKOLProfile.EventAttendees = new VMKOLProfileSection(result.VMKOLProfile, "event_attendee__v", (moduleNameToColor.Convert("event_attendee__v", typeof(SolidColorBrush), null, null)) as SolidColorBrush, result.VMKOLProfile.AccountId);
                            result.VMKOLProfile.EventAttendees.RelatedListName = "event_attendee__v";
                            result.VMKOLProfile.KOLSections.Add(result.VMKOLProfile.EventAttendees);
                            break;
                        case "stakeholder_clinical_trial__v.account_id__v":
                            if (!result.VMKOLProfile.IsStakeholderClinicalTrialSectionDefined) break;
                            result.VMKOLProfile.ClinicalTrials = new VMKOLProfileSection(result.VMKOLProfile, "clinical_trial__v", (moduleNameToColor.Convert("clinical_trial__v", typeof(SolidColorBrush), null, null)) as SolidColorBrush, result.VMKOLProfile.AccountId);
                            result.VMKOLProfile.ClinicalTrials.RelatedListName = "stakeholder_clinical_trial__v";
                            result.VMKOLProfile.KOLSections.Add(result.VMKOLProfile.ClinicalTrials);
                            break;
                        case "focus_area__v.account__v":
                            if (!result.VMKOLProfile.IsFocusAreaSectionDefined) break;
                            result.VMKOLProfile.FocusAreas = new VMKOLProfileSection(result.VMKOLProfile, "focus_area__v", (moduleNameToColor.Convert("focus_area__v", typeof(SolidColorBrush), null, null)) as SolidColorBrush, result.VMKOLProfile.AccountId);
                            result.VMKOLProfile.FocusAreas.RelatedListName = "focus_area__v";
                            result.VMKOLProfile.KOLSections.Add(result.VMKOLProfile.FocusAreas);
                            break;
                        case "position__v.account__v":
                            if (!result.VMKOLProfile.IsPositionSectionDefined) break;
                            result.VMKOLProfile.Position = new VMKOLProfileSection(result.VMKOLProfile, "position__v", (moduleNameToColor.Convert("position__v", typeof(SolidColorBrush), null, null)) as SolidColorBrush, result.VMKOLProfile.AccountId);
                            result.VMKOLProfile.Position.RelatedListName = "position__v";
                            result.VMKOLProfile.KOLSections.Add(result.VMKOLProfile.Position);
                            break;
                        case "company_collaboration__v.account__v":
                            if (!result.VMKOLProfile.IsCompanyCollaborationSectionDefined) continue;
                            result.VMKOLProfile.CompanyCollaboration = new VMKOLProfileSection(result.VMKOLProfile, "company_collaboration__v", (moduleNameToColor.Convert("company_collaboration__v", typeof(SolidColorBrush), null, null)) as SolidColorBrush, result.VMKOLProfile.AccountId);
                            result.VMKOLProfile.CompanyCollaboration.RelatedListName = "company_collaboration__v";
                            result.VMKOLProfile.KOLSections.Add(result.VMKOLProfile.CompanyCollaboration);
                            break;
                        // Keys with no case are ignored and add no section.
                        default:
                            break;
                    }
                }
            }

            
            return result;
        }
    }
   

    /// <summary>
    /// The call signature page has no teardown. Arrival only wraps the parameter.
    /// </summary>
    public class CallSignaturePageInitializer : IPageInitializer
    {
        public async Task NavigateFromPage(BaseInitializationResult result)
        {
           
        }

        public async Task<BaseInitializationResult> NavigateToPage(Type pageType, object parameter)
        {
            // A parameter of another type gives a result whose VMSignaturePage is null.
            return new CallSignaturePageResult { VMSignaturePage = parameter as SeltaVo.ViewModel.Call.VMSignaturePage };
        }
    }

    /// <summary>
    /// Always makes a new, empty list view model and needs no teardown. The parameter is ignored.
    /// </summary>
    public class CommercialInsightListPageInitializer : IPageInitializer
    {
        public Task NavigateFromPage(BaseInitializationResult result)
        {
            return Task.CompletedTask;
        }

        public Task<BaseInitializationResult> NavigateToPage(Type pageType, object parameter)
        {
            return Task.FromResult<BaseInitializationResult>(new CommercialInsightListPageResult
            {
                VM = new VMCommercialInsightListPage()
            });
        }
    }

    public partial class MedicalInsConfigurableListPageInitializer : IPageInitializer
    {
        /// <summary>
        /// Ignores both arguments and returns a new configurable list view model each time.
        /// </summary>
        public async Task<BaseInitializationResult> NavigateToPage(Type pageType, object parameter)
        {
            var result = new MedicalInsConfigurableListPageResult();
            result.VMMedicalInsConfigurableList = new ViewModel.MedicalInsights.VMMedicalInsightsConfigurableList();

            return result;
        }

        public Task NavigateFromPage(BaseInitializationResult result)
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The only change from the generic result is the PageType reported, which routes teardown to
    /// HorizontalSectionPageInitializer.
    /// </summary>
    public class HorizontalSectionPageResult : GenericSectionPageResult
    {
        public override PageTypeEnum PageType
        {
            get
            {
                return PageTypeEnum.HorizontalSectionPage;
            }
        }
    }

    /// <summary>
    /// Holds the view model and built page shared by section pages. It reports None, which no
    /// teardown case handles.
    /// </summary>
    public class GenericSectionPageResult : BaseInitializationResult
    {
        public override PageTypeEnum PageType
        {
            get
            {
                return PageTypeEnum.None;
            }
        }

        public VMBase VMBase { get; set; }

        public TortenexPage TortenexPage { get; set; }
    }

    /// <summary>
    /// Holds the home page view model built on arrival.
    /// </summary>
    public class HomepageResult : BaseInitializationResult
    {
        private VMHomePage _vm;

        public override PageTypeEnum PageType
        {
            get
            {
                return PageTypeEnum.VHomePage;
            }
        }

        public VMHomePage VMHomePage
        {
            get
            {
                return _vm;
            }
            set
            {
                _vm = value;
            }
        }
    }

    /// <summary>
    /// Carries the order and the order page built for signing. Both are needed on return to reset
    /// the order's flags.
    /// </summary>
    public class OrderSignaturePageResult : BaseInitializationResult
    {
        public override PageTypeEnum PageType
        {
            get
            {
                return PageTypeEnum.OrderSignaturePage;
            }
        }

        public VMOrder VMOrder { get; set; }
        public VOrderPage VOrderPage { get; set; }
    }

    /// <summary>
    /// Carries the order whose split UI state is reset on return.
    /// </summary>
    public class DeliverySplitPageResult : BaseInitializationResult
    {
        public override PageTypeEnum PageType
        {
            get
            {
                return PageTypeEnum.DeliverySplitPage;
            }
        }

        public VMOrder VMOrder { get; set; }
    }

    /// <summary>
    /// Carries the overview view model, whose AllowCleanUp flag decides whether teardown cleans it.
    /// </summary>
    public class AccountOverviewResult : BaseInitializationResult
    {
        public override PageTypeEnum PageType
        {
            get
            {
                return PageTypeEnum.AccountOverview;
            }
        }

        public VMAccountOverview VMAccountOverview { get; set; }
    }

    /// <summary>
    /// Carries the profile view model whose sections were rebuilt on arrival.
    /// </summary>
    public class KOLProfileResult : BaseInitializationResult
    {
        public override PageTypeEnum PageType
        {
            get
            {
                return PageTypeEnum.KOLProfile;
            }
        }

        public VMKOLProfile VMKOLProfile { get; set; }
    }
    
    /// <summary>
    /// Reports MedicalInsightsConfigurableListPage, a type the gateway's teardown switch has no
    /// case for.
    /// </summary>
    public class MedicalInsConfigurableListPageResult : BaseInitializationResult
    {
        public override PageTypeEnum PageType
        {
            get
            {
                return PageTypeEnum.MedicalInsightsConfigurableListPage;
            }
        }

        public ViewModel.MedicalInsights.VMMedicalInsightsConfigurableList VMMedicalInsConfigurableList { get; set; }
    }

}
