/*
 * Binds one flat JSON object to typed properties through Json.NET, pairing each key named in a
 * JsonProperty attribute with one property. Almost every value is kept as text. Only
 * CLOUD_RECORDING, CHAT and ENTER_EXIT_CHIME are read as nullable booleans. There is no logic,
 * validation or shared state. A key missing from the input leaves its property null, and under
 * Json.NET's default settings keys not listed here are ignored. When no exact match exists,
 * Json.NET falls back to a case-insensitive key match, so mixed-case keys such as Edit and Warning
 * also bind from an upper-case spelling.
 */
using Newtonsoft.Json;

namespace DataModelsShared.RemoteMeeting
{
    /// <summary>
    /// No property has a default, so a new instance has every property null until deserialization
    /// or a caller fills it. Because every type is nullable, a caller can tell an absent key from a
    /// present one. For the three booleans, null means the key was not sent, while false means it
    /// was sent as false.
    /// </summary>
    public class EngageMetadataMessages
    {
        [JsonProperty("GROUP_TYPE")]
        public string GroupType { get; set; }
        /// <summary>
        /// Edit keeps mixed case, unlike its neighbours. On serialization it is written exactly as
        /// Edit, so a consumer that matches keys case-sensitively sees Edit, not EDIT.
        /// </summary>
        [JsonProperty("Edit")]
        public string Edit { get; set; }
        /// <summary>
        /// EDIT_GROUP and EDIT_MEETING_GROUP are separate keys bound to separate properties, and
        /// filling one does not fill the other.
        /// </summary>
        [JsonProperty("EDIT_GROUP")]
        public string EditGroup { get; set; }
        [JsonProperty("ENGAGE_USER_NAME")]
        public string EngageUserName { get; set; }
        [JsonProperty("ATTENDEE_HOLD")]
        public string AttendeeHold { get; set; }
        [JsonProperty("MEETING_WEBINAR_ADMINISTRATION")]
        public string MeetingWebinarAdministration { get; set; }
        [JsonProperty("SAVE_CONFIRMED")]
        public string SaveConfirmed { get; set; }
        [JsonProperty("MEETING_GROUP")]
        public string MeetingGroup { get; set; }
        [JsonProperty("ERROR")]
        public string Error { get; set; }
        [JsonProperty("ENGAGE_HOST_APP_DOWNLOAD_URL")]
        public string EngageHostAppDownloadUrl { get; set; }
        [JsonProperty("SEARCH")]
        public string Search { get; set; }
        [JsonProperty("SEARCH_BY_USER")]
        public string SearchByUser { get; set; }
        /// <summary>
        /// A JSON true or false sets this value, and a null or absent key leaves it null. A value
        /// Json.NET cannot convert to a boolean makes the whole deserialization fail.
        /// </summary>
        [JsonProperty("CLOUD_RECORDING")]
        public bool? CloudRecording { get; set; }
        [JsonProperty("REQUIRE_PWD")]
        public string RequirePwd { get; set; }
        [JsonProperty("PROCESSING_DELETE_PLEASE_WAIT")]
        public string ProcessingDeletePleaseWait { get; set; }
        [JsonProperty("CONFIRM_DELETE_GROUP")]
        public string ConfirmDeleteGroup { get; set; }
        [JsonProperty("PRIVATE_CHAT")]
        public string PrivateChat { get; set; }
        [JsonProperty("SAVE_GROUP_CONFIRMATION")]
        public string SaveGroupConfirmation { get; set; }
        [JsonProperty("USERS")]
        public string Users { get; set; }
        [JsonProperty("TOO_MANY_SELECTED")]
        public string TooManySelected { get; set; }
        [JsonProperty("ENGAGE_HOST_APP_DESCRIPTION")]
        public string EngageHostAppDescription { get; set; }
        /// <summary>
        /// Like Edit and Del, Warning keeps a mixed-case key and is written back in that exact
        /// casing.
        /// </summary>
        [JsonProperty("Warning")]
        public string Warning { get; set; }
        [JsonProperty("NO_REMOTE_MEETINGS_LICENSES")]
        public string NoRemoteMeetingsLicenses { get; set; }
        [JsonProperty("EDIT_MEETING_GROUP")]
        public string EditMeetingGroup { get; set; }
        [JsonProperty("ADD_TO_GROUP")]
        public string AddToGroup { get; set; }
        [JsonProperty("VIEW_MEDIA_LIBRARY")]
        public string ViewMediaLibrary { get; set; }
        [JsonProperty("SERVER_CONNECTION_FAILURE")]
        public string ServerConnectionFailure { get; set; }
        /// <summary>
        /// A second nullable boolean; null, absent and unconvertible values behave as they do for
        /// CLOUD_RECORDING.
        /// </summary>
        [JsonProperty("CHAT")]
        public bool? Chat { get; set; }
        [JsonProperty("PREVIOUS")]
        public string Previous { get; set; }
        [JsonProperty("ARE_YOU_SURE")]
        public string AreYouSure { get; set; }
        [JsonProperty("GROUP")]
        public string Group { get; set; }
        [JsonProperty("ADD_REMOVE_USERS")]
        public string AddRemoveUsers { get; set; }
        [JsonProperty("DESCRIPTION")]
        public string Description { get; set; }
        [JsonProperty("ACTIONS")]
        public string Actions { get; set; }
        [JsonProperty("REMOVE")]
        public string Remove { get; set; }
        [JsonProperty("SAVE")]
        public string Save { get; set; }
        [JsonProperty("HELP")]
        public string Help { get; set; }
        [JsonProperty("GENERAL_SETTINGS")]
        public string GeneralSettings { get; set; }
        [JsonProperty("UNIQUE_GROUP_NAME")]
        public string UniqueGroupName { get; set; }
        [JsonProperty("CRM_ONLINE_MEDIA_PAGE_DESCRIPTION")]
        public string CrmOnlineMediaPageDescription { get; set; }
        [JsonProperty("CONTINUE")]
        public string Continue { get; set; }
        [JsonProperty("GROUP_NAME")]
        public string GroupName { get; set; }
        [JsonProperty("NO_LICENSES_ADDITIONAL_INFO")]
        public string NoLicensesAdditionalInfo { get; set; }
        /// <summary>
        /// DISPLAY_COUNTER is typed as string. If the payload sends a number, Json.NET stores its
        /// text form, and callers must parse it themselves.
        /// </summary>
        [JsonProperty("DISPLAY_COUNTER")]
        public string DisplayCounter { get; set; }
        [JsonProperty("IPAD_ALLOW_SHARING_SCREEN")]
        public string IpadAllowSharingScreen { get; set; }
        [JsonProperty("ENGAGE_HOST_APP_INSTALL_STEPS_HEADER")]
        public string EngageHostAppInstallStepsHeader { get; set; }
        [JsonProperty("CANCEL")]
        public string Cancel { get; set; }
        [JsonProperty("SEARCH_BY_PROFILE")]
        public string SearchByProfile { get; set; }
        [JsonProperty("NEW_OBJECT")]
        public string NewObject { get; set; }
        [JsonProperty("PERMISSIONS")]
        public string Permissions { get; set; }
        /// <summary>
        /// TOTAL_LICENSES, MEETING_LICENSES_TOTAL, USED_LICENSES, MEETING_LICENSES_USED,
        /// REMAINING_LICENSES and MEETING_LICENSES_REMAINING are six independent keys. None is
        /// derived from another, and nothing here checks that a total equals used plus remaining.
        /// </summary>
        [JsonProperty("TOTAL_LICENSES")]
        public string TotalLicenses { get; set; }
        [JsonProperty("SYSTEM_ERROR")]
        public string SystemError { get; set; }
        [JsonProperty("GROUP_DETAILS")]
        public string GroupDetails { get; set; }
        [JsonProperty("BAD_PERMISSIONS")]
        public string BadPermissions { get; set; }
        [JsonProperty("WEBINAR")]
        public string Webinar { get; set; }
        [JsonProperty("MEETING_LICENSES_REMAINING")]
        public string MeetingLicensesRemaining { get; set; }
        [JsonProperty("RECORDING_DISCLAIMER")]
        public string RecordingDisclaimer { get; set; }
        [JsonProperty("SELECTED_ITEMS")]
        public string SelectedItems { get; set; }
        [JsonProperty("HIDE_VIDEO_TILE_ATTENDEE_SHARE_SCREEN")]
        public string HideVideoTileAttendeeShareScreen { get; set; }
        [JsonProperty("ALLOW_ATTENDEES_TO_SHARE")]
        public string AllowAttendeesToShare { get; set; }
        [JsonProperty("LICENSE_TYPE")]
        public string LicenseType { get; set; }
        [JsonProperty("UNSAVED_WARNING")]
        public string UnsavedWarning { get; set; }
        [JsonProperty("EVENT_MEETINGS")]
        public string EventMeetings { get; set; }
        [JsonProperty("STATUS_SAVING")]
        public string StatusSaving { get; set; }
        [JsonProperty("CALL_MEETINGS")]
        public string CallMeetings { get; set; }
        [JsonProperty("ANNOTATE")]
        public string Annotate { get; set; }
        [JsonProperty("NO_PERMISSION")]
        public string NoPermission { get; set; }
        [JsonProperty("NEW_MEETING_GROUP")]
        public string NewMeetingGroup { get; set; }
        [JsonProperty("DISABLE_DESKTOP_SHARING_ENGAGE")]
        public string DisableDesktopSharingEngage { get; set; }
        [JsonProperty("PAGE")]
        public string Page { get; set; }
        [JsonProperty("NO_FLS_USER_FIELDS")]
        public string NoFlsUserFields { get; set; }
        /// <summary>
        /// The third and last nullable boolean, with the same null and absent-key behaviour as
        /// CLOUD_RECORDING.
        /// </summary>
        [JsonProperty("ENTER_EXIT_CHIME")]
        public bool? EnterExitChime { get; set; }
        [JsonProperty("NAME")]
        public string Name { get; set; }
        /// <summary>
        /// ONLINE_ALLOW_ATTENDEES_SHARE_ENGAGE and IPAD_ALLOW_ATTENDEES_SHARE_ENGAGE are distinct
        /// keys, as are ALLOW_ATTENDEES_TO_SHARE and IPAD_ALLOW_SHARING_SCREEN. Each binds only its
        /// own property.
        /// </summary>
        [JsonProperty("ONLINE_ALLOW_ATTENDEES_SHARE_ENGAGE")]
        public string OnlineAllowAttendeesShareEngage { get; set; }
        [JsonProperty("BOOL_YES")]
        public string BoolYes { get; set; }
        [JsonProperty("LICENSE_DETAILS")]
        public string LicenseDetails { get; set; }
        [JsonProperty("NO_REMOTE_MEETING_LICENSE_ERROR")]
        public string NoRemoteMeetingLicenseError { get; set; }
        [JsonProperty("REMAINING_LICENSES")]
        public string RemainingLicenses { get; set; }
        /// <summary>
        /// Also text, so any numeric meaning has to be parsed by the caller.
        /// </summary>
        [JsonProperty("DISPLAY_RECORDS_PER_PAGE")]
        public string DisplayRecordsPerPage { get; set; }
        [JsonProperty("REQUEST_ERROR")]
        public string RequestError { get; set; }
        [JsonProperty("VIEW_USERS")]
        public string ViewUsers { get; set; }
        [JsonProperty("USERS_IN_GROUP")]
        public string UsersInGroup { get; set; }
        [JsonProperty("IPAD_ALLOW_ATTENDEES_SHARE_ENGAGE")]
        public string IpadAllowAttendeesShareEngage { get; set; }
        [JsonProperty("MEETING_LICENSES_TOTAL")]
        public string MeetingLicensesTotal { get; set; }
        [JsonProperty("BASIC")]
        public string Basic { get; set; }
        [JsonProperty("PDA_FAILED_TO_CONNECT_TO_SERVER_TRY_AGAIN")]
        public string PdaFailedToConnectToServerTryAgain { get; set; }
        [JsonProperty("NEXT")]
        public string Next { get; set; }
        [JsonProperty("CRM_ONLINE_MEDIA_PAGE_HEADER")]
        public string CrmOnlineMediaPageHeader { get; set; }
        [JsonProperty("INSTALL_NOW")]
        public string InstallNow { get; set; }
        [JsonProperty("OK")]
        public string Ok { get; set; }
        /// <summary>
        /// SEARCH, SEARCH_BY_USER, SEARCH_BY_PROFILE, SEARCH_BY_USER_GROUP and BASIC_SEARCH are
        /// five separate keys with no fallback between them.
        /// </summary>
        [JsonProperty("SEARCH_BY_USER_GROUP")]
        public string SearchByUserGroup { get; set; }
        [JsonProperty("BASIC_SEARCH")]
        public string BasicSearch { get; set; }
        [JsonProperty("DELETE_GROUP")]
        public string DeleteGroup { get; set; }
        [JsonProperty("SETTING_EXPERIENCE_RATING")]
        public string SettingExperienceRating { get; set; }
        /// <summary>
        /// Del is another mixed-case key, written back as Del.
        /// </summary>
        [JsonProperty("Del")]
        public string Del { get; set; }
        [JsonProperty("MEETING")]
        public string Meeting { get; set; }
        [JsonProperty("TRY_AGAIN")]
        public string TryAgain { get; set; }
        [JsonProperty("PDA_GEN_GROUP")]
        public string PdaGenGroup { get; set; }
        [JsonProperty("SAVE_GROUP_BUTTON")]
        public string SaveGroupButton { get; set; }
        [JsonProperty("MEETING_LICENSES_USED")]
        public string MeetingLicensesUsed { get; set; }
        /// <summary>
        /// These two keys are distinct from ENGAGE_HOST_APP_INSTALL_STEPS_HEADER and
        /// ENGAGE_HOST_APP_DESCRIPTION, and neither pair fills the other.
        /// </summary>
        [JsonProperty("TORTENEX_CRM_ENGAGE_APP_INSTALL_STEPS_HEADER")]
        public string TortenexCrmEngageAppInstallStepsHeader { get; set; }
        [JsonProperty("TORTENEX_CRM_ENGAGE_APP_DESCRIPTION")]
        public string TortenexCrmEngageAppDescription { get; set; }
        [JsonProperty("REMOVE_FROM_GROUP")]
        public string RemoveFromGroup { get; set; }
        [JsonProperty("REQUIRED_FIELDS_TEXT")]
        public string RequiredFieldsText { get; set; }
        /// <summary>
        /// Nothing in the class collects unmapped keys. A new key is read only once a property with
        /// its own JsonProperty attribute is added for it.
        /// </summary>
        [JsonProperty("USED_LICENSES")]
        public string UsedLicenses { get; set; }
    }
}
