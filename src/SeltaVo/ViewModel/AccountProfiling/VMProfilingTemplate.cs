/*
 * Wraps one profiling template model and turns its fields into localized, bindable strings and
 * flags. The constructor resolves the country name and the status labels once. Every other
 * property computes from ProfilingTemplate on each read, so it reflects changes such as a newly
 * added sheet. GetOrCreateProfilingSheet returns the current user's sheet, or creates and saves
 * one through a VMProfilingSheet built with this template.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.Common;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model.AccountProfiling;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Interfaces;
using ServiceLocator = CommonServiceLocator.ServiceLocator;

namespace SeltaVo.ViewModel.AccountProfiling
{
    public class VMProfilingTemplate : TortenexObservableObject
    {
        private const int NumberOfDaysForDueDateWarning = 7;
        public VMProfilingTemplate(MProfilingTemplate model)
        {
            ProfilingTemplate = model;
            // Looks up the country__v record by the template's country id and reads name__v; if
            // any step yields nothing, the result is an empty string.
            Country = DataServiceUtils.GetObjectFromId(
                "country__v",
                ProfilingTemplate?.country__v!,
                ["name__v"])?
                .GetValue("name__v") as string ?? string.Empty;
            var coreMessages = ServiceLocator.Current.GetInstance<IMessageService>();
            NotStartedMessage = coreMessages.GetMessageText("not_started__v", MessageCatalogConstants.MSG_CAT_CORE2, "Not Started");
            Field? profilingSheetStatusField = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetFieldDefn("profiling_sheet__v", "profiling_sheet_status__v");
            // The label of the active in_progress__v status value, which is the stage new sheets
            // get below; "In Progress" is used when the field or value is absent.
            PicklistEntry? inProgressStatus = profilingSheetStatusField?.ActivePicklistValues.Where(pe => pe.Name == "in_progress__v").FirstOrDefault();
            InProgressMessage = inProgressStatus?.Label ?? "In Progress";
        }
        
        public MProfilingTemplate? ProfilingTemplate { get; init; }
        public string Country { get; init; }
        public string NotStartedMessage { get; init; }
        public string InProgressMessage { get; init; }
        
        public string Description => ProfilingTemplate?.description__v ?? string.Empty;
        public string Name => ProfilingTemplate?.DisplayName ?? string.Empty;
        /// <summary>
        /// A missing due date, or a missing template, becomes DateTime.MaxValue, so DueDate always
        /// has a value and never triggers the warning.
        /// </summary>
        public DateTime? DueDate => ProfilingTemplate?.due_date__v ?? DateTime.MaxValue;
        public DateTime? LastEditedDate => ProfilingTemplate?.modified_date__v;
        
        public string DueDateString =>
            !DueDate.HasValue
                ? string.Empty
                : MessageManager.ReplaceVaultTokensInMessage(
                    ServiceLocator.Current.GetInstance<IMessageService>().GetMessageText("due__v", MessageCatalogConstants.MSG_CAT_CORE2, "Due ${due_date}"), 
                    new Dictionary<string, string?> { { 
                        "due_date", 
                        LocalizationUtils.DateToString(DueDate.Value, LocalizationUtils.LONGDATEFORMATWITHOUTDAYOFTHEWEEK) 
                    } });
        
        public string DueDateShortString => !DueDate.HasValue ? string.Empty : $"{LocalizationUtils.DateToString(DueDate.Value, LocalizationUtils.DATEFORMATWITHDAY)}";
        
        public string LastEditedString =>
            !LastEditedDate.HasValue
                ? string.Empty
                : MessageManager.ReplaceVaultTokensInMessage(
                    ServiceLocator.Current.GetInstance<IMessageService>().GetMessageText("last_edited__v", MessageCatalogConstants.MSG_CAT_CORE2, "Last edited on ${last_modified_date}"), 
                    new Dictionary<string, string?> { { 
                        "last_modified_date", 
                        LocalizationUtils.DateToString(LastEditedDate.Value, LocalizationUtils.LONGDATEFORMATWITHOUTDAYOFTHEWEEK) 
                    } });

        public string StatusString => !HasProfilingSheetForThisUser ? NotStartedMessage : InProgressMessage;
        /// <summary>
        /// Product "P" with detail group "G" shows "P | G"; without a group it shows just "P", or
        /// an empty string when there is no product name.
        /// </summary>
        public string ProductString => ProfilingTemplate?.DetailGroupName.IsSomething() == true ? $"{ProfilingTemplate?.ProductName} | {ProfilingTemplate.DetailGroupName}" : ProfilingTemplate?.ProductName ?? "";
        public string InstructionsString => ProfilingTemplate?.instructions__v ?? string.Empty;
        /// <summary>
        /// True when the due date is under 7 days past today's midnight: due in 3 days gives true,
        /// exactly 7 days ahead gives false, and past dates are negative spans and so give true.
        /// </summary>
        public bool DisplaysDueDateWarning => (DueDate - DateTime.Today.Date) < TimeSpan.FromDays(NumberOfDaysForDueDateWarning);
        public bool HasLastEditedDate => LastEditedDate.HasValue;
        /// <summary>
        /// Ownership is decided per sheet by IsOwnedByCurrentUser; when several sheets match,
        /// ProfilingSheetForThisUser takes the first.
        /// </summary>
        public bool HasProfilingSheetForThisUser => ProfilingTemplate?.Sheets?.Where(sheet => sheet.IsOwnedByCurrentUser)?.Any() == true;
        public MProfilingSheet? ProfilingSheetForThisUser => ProfilingTemplate?.Sheets?.Where(sheet => sheet.IsOwnedByCurrentUser)?.FirstOrDefault();
        public bool ShowProductString => ProductString.IsSomething();

        public MProfilingSheet GetOrCreateProfilingSheet()
        {
            if (HasProfilingSheetForThisUser)
            {
                return ProfilingSheetForThisUser!;
            }
            
            // The new sheet belongs to the logged-in user, starts in the in_progress__v stage,
            // links to this template and is flagged as new.
            var newSheet = new MProfilingSheet {
                ownerid__v = MUser.LoginUser?.id,
                stage__sys = "in_progress__v",
                profiling_template__v = ProfilingTemplate!.id,
                IsNew_vod = true
            };

            // Setup for creating new Profiling Sheet.
            Dictionary<string, object> initParams =
                new Dictionary<string, object> { { "Model", newSheet },
                    { nameof(VMProfilingTemplate), this } };
            // Uses the init keys VMProfilingSheet.InitInstance reads. SaveModel saves at once and
            // triggers an automatic send.
            ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance<VMProfilingSheet>(eObjectState.New, newSheet.id, null, initParams).SaveModel();

            // Added to Sheets so the Sheets-based properties include it on later reads.
            ProfilingTemplate!.Sheets.Add(newSheet);
            return newSheet;
        }
    }
}
