/*
 * Declares the page layout engine for events. Most queries take a PLECriteria, which the
 * CreatePLECriteria overloads build from an event, an event object, or the raw values of an event
 * not yet created. Callers therefore build a criteria object first, then pass it to the layout,
 * layout-source, fallback and button-visibility methods.
 */
using System.Collections.Generic;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Model;
using SeltaVo.Model.EM;

namespace SeltaVo.ViewModel.EM.PLE {
    /// <summary>
    /// The page layout engine of events: picks the layout, fields and buttons of an event's record
    /// from the event's configuration, country, status and the user's team role.
    /// </summary>
    public interface IPageLayoutEngine {
        bool IsButtonVisible(PLEButton button, PLECriteria criteria);

        Dictionary<string, List<PageLayoutFieldData>> GetLayoutFieldDataByObjectTypeId(MEMEvent emEvent, string objectName, HashSet<string> objectTypeIds);

        DescribeLayout GetVLayout(PLECriteria criteria);

        PLELayoutSource GetLayoutSource(PLECriteria criteria);

        string GetHelpTextHtml(MEMEvent emEvent, bool isNewEvent);

        string GetExpenseRelatedSectionFields(MEMEvent emEvent);

        bool ShouldUseFallbackLayout(PLECriteria criteria);

        bool HasBasicPLEPermissions { get; }

        bool HasExtendedPLEPermissions { get; }

        MEMEventLayout GetEMEventLayout(PLECriteria criteria);

        string GetTeamMemberRole(string eventId, string eventMobileId, string userId);

        PLECriteria CreatePLECriteria(MEMEvent emEvent, PLEObjectType pleObjectType, string objectTypeId, string teamMemberRole = null);

        PLECriteria.FLSStatus CheckFLS(PLEObjectType pleObjectType);

        /// <summary>
        /// Unlike the other overloads, this one may return null, so check the result before passing
        /// it to the layout methods.
        /// </summary>
        PLECriteria? CreatePLECriteria(MEMObject pleObject);

        PLECriteria CreatePLECriteria(MEMEvent emEvent);

        /// <summary>
        /// Takes plain configuration, country and status values rather than an MEMEvent.
        /// </summary>
        PLECriteria CreatePLECriteriaForNewEvent(string eventConfigurationId, string countryId, string status, string objectTypeId);

        string GetPageLayoutId(MEMEventLayout eventLayout, PLECriteria criteria);
    }
}
