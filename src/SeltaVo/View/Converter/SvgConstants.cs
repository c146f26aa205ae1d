/*
 * Holds compile-time string constants, each a full ms-appx URI to an SVG file packaged with the
 * app, so view code can name an image by member instead of repeating its path. Every value is
 * built from ResourceRoot. Most go through SvgScheme, which adds the shared Assets folder. The
 * rest append their own folder directly, such as Timeline, MultiChannelActivity, Login,
 * MediaLibrary, Settings or Consent Capture Icons. Because every member is const, the strings are
 * fixed at compile time, need no initialization order or instance, and share no mutable state.
 * Nothing here checks that a referenced file exists, so a mistyped path is not caught by the
 * compiler.
 */
using System;
using ReactiveUI.Fody.Helpers;
using SeltaVoCommon;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Static and made only of constants, so it has no instances and nothing in it can change at
    /// run time. Callers read members directly, for example SvgConstants.crm_win_icon_phone. C#
    /// copies const values into the code that uses them, so another assembly that reads these
    /// members keeps the old string after a path changes here until that assembly is rebuilt too.
    /// </summary>
    public static class SvgConstants
    {
        /// <summary>
        /// Root of every path in the class. The ms-appx scheme with an empty authority (the three
        /// slashes) addresses files inside the app's own package. The trailing slash is required
        /// because every member appends its relative path straight after this value with no
        /// separator of its own; without it the shared folder would come out as
        /// CRMDesktopResourcesAssets/.
        /// </summary>
        private const string ResourceRoot = "ms-appx:///CRMDesktopResources/";
        private const string SvgScheme = $"{ResourceRoot}Assets/";

        /// <summary>
        /// [Editing] SVG Images
        /// </summary>
        public const string crm_win_glyph_error = $"{SvgScheme}crm-win-glyph-error.svg";
        /// <summary>
        /// Each string below repeats the file name in its folder exactly, hyphens, underscores and
        /// case included. Renaming an asset in the package therefore means editing the string here;
        /// changing only the member name has no effect on which file loads.
        /// </summary>
        public const string crm_win_icon_add_on_hierarchy = $"{SvgScheme}crm-win-icon-add-on-hierarchy.svg";
        public const string crm_win_icon_acct_identifier_copy = $"{SvgScheme}crm-win-icon-acct-identifier-copy.svg";
        public const string crm_win_icon_phone = $"{SvgScheme}crm-win-icon-phone.svg";
        public const string crm_win_icon_email = $"{SvgScheme}crm-win-icon-email.svg";

        /// <summary>
        /// The enabled and disabled looks of start media, like other state pairs further down, are
        /// separate files rather than one image restyled. Showing a different state means binding a
        /// different member.
        /// </summary>
        public const string crm_win_glyph_record_call = $"{SvgScheme}crm-win-glyph-record-call.svg";
        public const string crm_win_glyph_do_not_call = $"{SvgScheme}crm-win-glyph-do-not-call.svg";
        public const string crm_win_glyph_start_media = $"{SvgScheme}crm-win-glyph-start-media.svg";
        public const string crm_win_glyph_start_media_disabled = $"{SvgScheme}crm-win-glyph-start-media-disabled.svg";
        public const string crm_win_glyph_nav_more = $"{SvgScheme}crm-win-glyph-nav-more.svg";
        /// <summary>
        /// The two checkbox members point at different files, "on" and "checked". The inactive
        /// checked and unchecked variants sit further down with their own files.
        /// </summary>
        public const string crm_win_icon_checkbox_on_active = $"{SvgScheme}crm-win-icon-checkbox-on-active.svg";
        public const string crm_win_icon_checkbox_checked_active = $"{SvgScheme}crm-win-icon-checkbox-checked-active.svg";
        public const string crm_win_icon_suggestion_panel_alert = $"{SvgScheme}crm-win-icon-suggestion-panel-alert.svg";
        public const string crm_win_icon_suggestion_panel_normal = $"{SvgScheme}crm-win-icon-suggestion-panel-normal.svg";
        public const string crm_win_glyph_send_email = $"{SvgScheme}crm-win-glyph-send-email.svg";
        /// <summary>
        /// Unlike its hyphenated neighbours, this file name keeps underscores
        /// (crm_win_icon_suggestion_panel_calendar.svg). The packaged file must carry that exact
        /// spelling.
        /// </summary>
        public const string crm_win_icon_suggestion_panel_calendar = $"{SvgScheme}crm_win_icon_suggestion_panel_calendar.svg";
        public const string crm_win_icon_clock_grey_sm = $"{SvgScheme}crm-win-icon-clock-grey-sm.svg";

        //Signature
        public const string SVG_HeartOutline = $"{SvgScheme}SVG_HeartOutline.svg";
        /// <summary>
        /// Paired with SVG_HeartOutline above. The outline and filled looks differ only by file, so
        /// switching between them means switching which constant is used. The MediaLibrary folder
        /// near the end holds separate heart files under its own Assets path.
        /// </summary>
        public const string SVG_HeartFilled = $"{SvgScheme}SVG_HeartFilled.svg";

        // media library icons
        public const string crm_win_icon_table_header_image = $"{SvgScheme}crm-win-icon-table-header-image.svg";
        /// <summary>
        /// The SVG_ prefixed names in this group use mixed case in the file name itself, for
        /// example SVG_MediaBlankState.svg, while the crm-win names use lower case with hyphens.
        /// Both forms resolve in the same Assets folder.
        /// </summary>
        public const string SVG_MediaBlankState = $"{SvgScheme}SVG_MediaBlankState.svg";
        public const string crm_win_glyph_more = $"{SvgScheme}crm-win-glyph-more.svg";
        public const string crm_win_icon_blank = $"{SvgScheme}crm-win-icon-blank.svg";

        // event detail 
        public const string SVG_statusYes = $"{SvgScheme}SVG_statusYes.svg";
        public const string SVG_Clock = $"{SvgScheme}SVG_Clock.svg";

        // event detail - slide view - powerpoint
        public const string SVG_pptx = $"{SvgScheme}SVG_pptx.svg";
        /// <summary>
        /// SVG_pptx and SVG_RequiredSlide resolve to the shared Assets folder.
        /// crm_win_icon_required_slide_back further down is a different file.
        /// </summary>
        public const string SVG_RequiredSlide = $"{SvgScheme}SVG_RequiredSlide.svg";

        // media floating navigation
        public const string crm_win_glyph_check_blue = $"{SvgScheme}crm-win-glyph-check-blue.svg";
        public const string crm_win_glyph_check_disabled = $"{SvgScheme}crm-win-glyph-check-disabled.svg";
        /// <summary>
        /// SVG_AddPresentation.svg here and crm-win-icon-add-presentation.svg further down are two
        /// distinct files in the same folder.
        /// </summary>
        public const string SVG_AddPresentation = $"{SvgScheme}SVG_AddPresentation.svg";
        public const string crm_win_glyph_gear_blue = $"{SvgScheme}crm-win-glyph-gear-blue.svg";
        public const string crm_win_glyph_nav_back_white = $"{SvgScheme}crm-win-glyph-nav-back-white.svg";
        public const string SVG_MoreWhite = $"{SvgScheme}SVG_MoreWhite.svg";

        #region Icons from Engage Image Repository
        public const string crm_win_icon_media_blank_state = $"{SvgScheme}crm-win-icon-media-blank-state.svg";
        public const string crm_win_icon_filter = $"{SvgScheme}crm-win-icon-filter.svg";
        public const string crm_win_glyph_sign_enabled = $"{SvgScheme}crm-win-glyph-sign-enabled.svg";
        public const string crm_win_icon_label_lock_white = $"{SvgScheme}crm-win-icon-label-lock-white.svg";
        public const string crm_win_icon_pill_remove = $"{SvgScheme}crm-win-icon-pill-remove.svg";
        public const string crm_win_icon_directory_close = $"{SvgScheme}crm-win-icon-directory-close.svg";
        public const string crm_win_icon_directory_open = $"{SvgScheme}crm-win-icon-directory-open.svg";
        public const string crm_win_glyph_edit = $"{SvgScheme}crm-win-glyph-edit.svg";
        public const string crm_win_icon_label = $"{SvgScheme}crm-win-icon-label.svg";
        public const string crm_win_icon_cell_chevron = $"{SvgScheme}crm-win-icon-cell-chevron.svg";
        public const string crm_win_icon_cell_chevron_right_blue = $"{SvgScheme}crm-win-icon-cell-chevron-right-blue.svg";
        /// <summary>
        /// The account-type members from here on mostly map to SVG_Account_*.svg files in a
        /// different casing from the member name. Employer and genericbusiness map to
        /// crm-win-avatar-*.svg instead, so the member name alone does not give the file name.
        /// </summary>
        public const string svg_account_professional = $"{SvgScheme}SVG_Account_Professional.svg";
        /// <summary>
        /// The file names do not follow the member names: svg_icon_remove loads
        /// crm-win-icon-remove.svg, and svg_icon_clone on the next line loads
        /// crm-win-glyph-cr-clone.svg.
        /// </summary>
        public const string svg_icon_remove = $"{SvgScheme}crm-win-icon-remove.svg";
        public const string svg_icon_clone = $"{SvgScheme}crm-win-glyph-cr-clone.svg";
        public const string svg_account_practice = $"{SvgScheme}SVG_Account_Practice.svg";
        public const string svg_account_kol = $"{SvgScheme}SVG_Account_KOL.svg";
        /// <summary>
        /// The member spells out businessProf while the file is abbreviated as
        /// SVG_Account_Bus_Prof.svg.
        /// </summary>
        public const string svg_account_businessProf = $"{SvgScheme}SVG_Account_Bus_Prof.svg";
        public const string svg_account_employer = $"{SvgScheme}crm-win-avatar-employer.svg";
        public const string svg_account_mco = $"{SvgScheme}SVG_Account_MCO.svg";
        public const string svg_account_care = $"{SvgScheme}SVG_Account_Care.svg";
        public const string svg_account_hospital = $"{SvgScheme}SVG_Account_Hospital.svg";
        public const string svg_account_institution = $"{SvgScheme}SVG_Account_Institution.svg";
        public const string svg_account_pharmacy = $"{SvgScheme}SVG_Account_Pharmacy.svg";
        public const string svg_account_publication = $"{SvgScheme}SVG_Account_Publication.svg";
        public const string svg_account_lab = $"{SvgScheme}SVG_Account_Lab.svg";
        public const string svg_account_wholesaler = $"{SvgScheme}SVG_Account_Wholesaler.svg";
        public const string svg_account_board = $"{SvgScheme}SVG_Account_Board.svg";
        public const string svg_account_genericbusiness = $"{SvgScheme}crm-win-avatar-genericbusiness.svg";
        public const string crm_win_glyph_question_info = $"{SvgScheme}crm-win-glyph-question-info.svg";
        public const string crm_win_icon_generic_exclamation = $"{SvgScheme}crm-win-icon-generic-exclamation.svg";
        /// <summary>
        /// These three members map to three separate files: crm-win-glyph-dcr-pending.svg,
        /// crm-win-glyph-dcr.svg and crm-win-glyph-dcr-req.svg.
        /// </summary>
        public const string crm_win_glyph_dcr_pending = $"{SvgScheme}crm-win-glyph-dcr-pending.svg";
        public const string crm_win_glyph_dcr = $"{SvgScheme}crm-win-glyph-dcr.svg";
        public const string crm_win_glyph_dcr_req = $"{SvgScheme}crm-win-glyph-dcr-req.svg";
        public const string crm_win_glyph_info_blue = $"{SvgScheme}crm-win-glyph-info-blue.svg";
        public const string crm_win_glyph_page_info_blue = $"{SvgScheme}crm-win-glyph-page-info-blue.svg";
        /// <summary>
        /// The casing inside the file name, SVG_CheckBox_UnChecked.svg with a capital C in the
        /// middle, is kept as written. SVG_CheckBox_Checked.svg on the next line differs only in
        /// that word.
        /// </summary>
        public const string svg_checkbox_unchecked = $"{SvgScheme}SVG_CheckBox_UnChecked.svg";
        public const string svg_checkbox_checked = $"{SvgScheme}SVG_CheckBox_Checked.svg";
        public const string crm_win_icon_checkbox_checked_inactive = $"{SvgScheme}crm-win-icon-checkbox-checked-inactive.svg";
        public const string crm_win_avatar_genericuser = $"{SvgScheme}crm-win-avatar-genericuser.svg";
        public const string crm_win_glyph_handle_move = $"{SvgScheme}crm-win-glyph-handle-move.svg";
        public const string crm_win_glyph_calculator_white = $"{SvgScheme}crm-win-glyph-calculator-white.svg";
        public const string crm_win_glyph_numberpicker_white = $"{SvgScheme}crm-win-glyph-numberpicker-white.svg";
        public const string crm_win_glyph_numberpicker = $"{SvgScheme}crm-win-glyph-numberpicker.svg";
        public const string crm_win_generic_warning = $"{SvgScheme}crm-win-generic-warning.svg";
        /// <summary>
        /// The word order in the member name differs from the file:
        /// crm_win_generic_warning_signature loads crm-win-generic-signature-warning.svg. On the
        /// next line, crm_win_glyph_info_select_signature loads
        /// crm-win-glyph-info-signature-select.svg.
        /// </summary>
        public const string crm_win_generic_warning_signature = $"{SvgScheme}crm-win-generic-signature-warning.svg";
        public const string crm_win_glyph_info_select_signature = $"{SvgScheme}crm-win-glyph-info-signature-select.svg";
        public const string crm_win_icon_green_check = $"{SvgScheme}crm-win-icon-green-check.svg";
        //CC icons
        public const string crm_win_generic_exclamation_whitebg = $"{SvgScheme}crm-win-generic-exclamation-whitebg.svg";
        /// <summary>
        /// The camel-case member names in this group keep the file name unchanged, for example
        /// genericCrmIosIconWarningMultiple.svg and crmIosIconPillRemove.svg. These are different
        /// files from the hyphenated crm-win-icon-pill-remove.svg above.
        /// </summary>
        public const string genericCrmIosIconWarningMultiple = $"{SvgScheme}genericCrmIosIconWarningMultiple.svg";
        public const string crm_win_icon_samplestatus_yes = $"{SvgScheme}crm-win-icon-samplestatus-yes.svg";
        public const string crm_win_icon_samplestatus_no = $"{SvgScheme}crm-win-icon-samplestatus-no.svg";
        public const string crmIosIconPillRemove = $"{SvgScheme}crmIosIconPillRemove.svg";

        //Call Planner
        public const string crm_win_icon_sort_down = $"{SvgScheme}crm-win-icon-sort-down.svg";
        /// <summary>
        /// Only the sort-down arrow is defined in this group. Its counterpart,
        /// crm_win_icon_sort_up, is defined later under the others region and points at
        /// crm-win-icon-sort-up.svg.
        /// </summary>
        public const string crm_win_icon_recurring_panel = $"{SvgScheme}crm-win-icon-recurring-panel.svg";

        //Account Drawer Metrics
        public const string crm_win_icon_call_associated_yes = $"{SvgScheme}crm-win-icon-call-associated-yes.svg";

        //vForm
        public const string SVG_FilterLockDark = $"{SvgScheme}SVG_FilterLockDark.svg";
        #endregion

        #region others
        /// <summary>
        /// The camel-case member maps to a hyphenated file, crm-ios-ico-agenda-call-conflict.svg,
        /// with "ico" rather than "icon".
        /// </summary>
        public const string crmIosIcoAgendaCallConflict = $"{SvgScheme}crm-ios-ico-agenda-call-conflict.svg";

        //FormData
        public const string crm_win_glyph_form_number_selected = $"{SvgScheme}crm-win-glyph-form-number-selected.svg";
        /// <summary>
        /// Number, date and lookup glyphs each come in three files: plain, rollover and selected.
        /// Showing a hover or selection state means swapping members, not restyling one image.
        /// </summary>
        public const string crm_win_glyph_form_number = $"{SvgScheme}crm-win-glyph-form-number.svg";
        public const string crm_win_glyph_form_number_rollover = $"{SvgScheme}crm-win-glyph-form-number-rollover.svg";
        public const string crm_win_glyph_form_date_selected = $"{SvgScheme}crm-win-glyph-form-date-selected.svg";
        public const string crm_win_glyph_form_date = $"{SvgScheme}crm-win-glyph-form-date.svg";
        public const string crm_win_glyph_form_date_rollover = $"{SvgScheme}crm-win-glyph-form-date-rollover.svg";
        /// <summary>
        /// The member leaves out "form", but the file is crm-win-glyph-form-lookup.svg, matching
        /// its rollover and selected siblings.
        /// </summary>
        public const string crm_win_glyph_lookup = $"{SvgScheme}crm-win-glyph-form-lookup.svg";
        public const string crm_win_glyph_form_lookup_rollover = $"{SvgScheme}crm-win-glyph-form-lookup-rollover.svg";
        public const string crm_win_glyph_form_lookup_selected = $"{SvgScheme}crm-win-glyph-form-lookup-selected.svg";

        //Shared
        public const string crm_win_graphic_sunrise_bar_left = $"{SvgScheme}crm-win-graphic-sunrise-bar-left.svg";
        /// <summary>
        /// Left and right halves are separate files for both the sunrise bar and the filter bar
        /// below. Each bar uses one member for each side.
        /// </summary>
        public const string crm_win_graphic_sunrise_bar_right = $"{SvgScheme}crm-win-graphic-sunrise-bar-right.svg";

        public const string crm_win_graphic_filter_bar_left = $"{SvgScheme}crm-win-graphic-filter-bar-left.svg";
        public const string crm_win_graphic_filter_bar_right = $"{SvgScheme}crm-win-graphic-filter-bar-right.svg";

        //vMCM
        public const string medicalcrm_win_graphic_sunrise_bar_left = $"{SvgScheme}medicalcrm-win-graphic-sunrise-bar-left.svg";
        /// <summary>
        /// These are separate files with a medicalcrm prefix, not the crm_win sunrise bar files
        /// above under another name.
        /// </summary>
        public const string medicalcrm_win_graphic_sunrise_bar_right = $"{SvgScheme}medicalcrm-win-graphic-sunrise-bar-right.svg";

        //Label bar vForm&vMCM
        public const string crm_win_graphic_label_bar_left = $"{SvgScheme}crm-win-graphic-sunrise-bar-label-left.svg";
        /// <summary>
        /// Despite the label-bar member names, both files belong to the sunrise series:
        /// crm-win-graphic-sunrise-bar-label-left.svg and
        /// crm-win-graphic-sunrise-bar-label-right.svg.
        /// </summary>
        public const string crm_win_graphic_label_bar_right = $"{SvgScheme}crm-win-graphic-sunrise-bar-label-right.svg";

        public const string crm_win_glyph_nav_back_blue = $"{SvgScheme}crm-win-glyph-nav-back-blue.svg";
        public const string crm_win_glyph_sync_blue = $"{SvgScheme}crm-win-glyph-sync-blue.svg";

        /// <summary>
        /// These three paths skip SvgScheme and append the Consent Capture Icons folder to
        /// ResourceRoot. The spaces in that folder name are stored literally, and no
        /// percent-encoding is applied in this class.
        /// </summary>
        public const string consent_capture_icons_crm_win_glyph_signature_unlock = $"{ResourceRoot}Consent Capture Icons/crm-win-glyph-signature-unlock.svg";
        public const string consent_capture_icons_crm_win_icon_da_estatus_no = $"{ResourceRoot}Consent Capture Icons/crm-win-icon-da-estatus-no.svg";
        public const string consent_capture_icons_crm_win_icon_da_estatus_yes = $"{ResourceRoot}Consent Capture Icons/crm-win-icon-da-estatus-yes.svg";
        /// <summary>
        /// The file name contains a space (Copy Link.svg) and is kept exactly as written, like QR
        /// Code.svg and MS Logo.svg further down.
        /// </summary>
        public const string copy_link = $"{SvgScheme}Copy Link.svg";
        public const string crm_ios_icon_more_white = $"{SvgScheme}crm-ios-icon-more-white.svg";
        public const string crm_ios_icon_more = $"{SvgScheme}crm-ios-icon-more.svg";
        public const string crm_win_avatar_alert_grey = $"{SvgScheme}crm-win-avatar-alert-grey.svg";
        public const string crm_win_avatar_dcr = $"{SvgScheme}crm-win-avatar-dcr.svg";
        public const string crm_win_avatar_email = $"{SvgScheme}crm-win-avatar-email.svg";
        public const string crm_win_avatar_media = $"{SvgScheme}crm-win-avatar-media.svg";
        public const string crm_win_contacting_progress = $"{SvgScheme}crm-win-contacting-progress.svg";
        public const string crm_win_glyph_add_blue = $"{SvgScheme}crm-win-glyph-add-blue.svg";
        public const string crm_win_glyph_add_disabled = $"{SvgScheme}crm-win-glyph-add-disabled.svg";
        public const string crm_win_glyph_arrow_upload_grey = $"{SvgScheme}crm-win-glyph-arrow-upload-grey.svg";
        public const string crm_win_glyph_calendar_gototoday = $"{SvgScheme}crm-win-glyph-calendar-gototoday.svg";
        public const string crm_win_glyph_datetime = $"{ResourceRoot}Timeline/crm-win-glyph-datetime.svg";
        public const string crm_win_glyph_dot = $"{SvgScheme}crm-win-glyph-dot.svg";
        public const string crm_win_glyph_filter_blue = $"{SvgScheme}crm-win-glyph-filter-blue.svg";
        public const string crm_win_glyph_filter_disabled = $"{SvgScheme}crm-win-glyph-filter-disabled.svg";
        public const string crm_win_glyph_filter_modified_blue = $"{SvgScheme}crm-win-glyph-filter-modified-blue.svg";
        public const string crm_win_glyph_horizscroll_white = $"{SvgScheme}crm-win-glyph-horizscroll-white.svg";
        public const string crm_win_glyph_horizscroll = $"{SvgScheme}crm-win-glyph-horizscroll.svg";
        public const string crm_win_glyph_language = $"{SvgScheme}crm-win-glyph-language.svg";
        public const string crm_win_glyph_more_disabled = $"{SvgScheme}crm-win-glyph-more-disabled.svg";
        public const string crm_win_glyph_more_selected = $"{SvgScheme}crm-win-glyph-more-selected.svg";
        public const string crm_win_glyph_nav_forward_blue = $"{SvgScheme}crm-win-glyph-nav-forward-blue.svg";
        public const string crm_win_glyph_product = $"{SvgScheme}crm-win-glyph-product.svg";
        public const string crm_win_glyph_signature_lock = $"{SvgScheme}crm-win-glyph-signature-lock.svg";
        public const string crm_win_glyph_small_chevron_grey = $"{SvgScheme}crm-win-glyph-small-chevron-grey.svg";
        public const string crm_win_glyph_split = $"{SvgScheme}crm-win-glyph-split.svg";
        public const string crm_win_glyph_x_close_hit = $"{SvgScheme}crm-win-glyph-x-close-hit.svg";
        public const string crm_win_icon_account_details = $"{SvgScheme}crm-win-icon-account-details.svg";
        public const string crm_win_icon_add_list = $"{SvgScheme}crm-win-icon-add-list.svg";
        public const string crm_win_icon_add_presentation = $"{SvgScheme}crm-win-icon-add-presentation.svg";
        public const string crm_win_icon_add_small_blue = $"{SvgScheme}crm-win-icon-add-small-blue.svg";
        public const string crm_win_icon_alertmessage = $"{SvgScheme}crm-win-icon-alertmessage.svg";
        public const string crm_win_icon_cell_chevron_left_blue = $"{SvgScheme}crm-win-icon-cell-chevron-left-blue.svg";
        /// <summary>
        /// The cell chevron family spans several files: left, right and up in blue, plus the plain
        /// crm_win_icon_cell_chevron. svg_cellchevronleftblue and svg_cellchevronrightblue further
        /// down point at separate SVG_ files.
        /// </summary>
        public const string crm_win_icon_cell_chevron_up_blue = $"{SvgScheme}crm-win-icon-cell-chevron-up-blue.svg";
        public const string crm_win_icon_checkbox_off_inactive = $"{SvgScheme}crm-win-icon-checkbox-off-inactive.svg";
        public const string crm_win_icon_color_pallette_down = $"{SvgScheme}crm-win-icon-color-pallette-down.svg";
        public const string crm_win_icon_color_pallette_up = $"{SvgScheme}crm-win-icon-color-pallette-up.svg";
        public const string crm_win_icon_dea_status_no = $"{SvgScheme}crm-win-icon-dea-status-no.svg";
        public const string crm_win_icon_dea_status_yes = $"{SvgScheme}crm-win-icon-dea-status-yes.svg";
        public const string crm_win_icon_error_sync = $"{SvgScheme}crm-win-icon-error-sync.svg";
        public const string crm_win_icon_expand_closed = $"{SvgScheme}crm-win-icon-expand-closed.svg";
        public const string crm_win_icon_generic_green = $"{SvgScheme}crm-win-icon-generic-green.svg";
        public const string crm_win_icon_generic_modified_check = $"{SvgScheme}crm-win-icon-generic-modified-check.svg";
        public const string crm_win_icon_generic_rejected_x = $"{SvgScheme}crm-win-icon-generic-rejected-x.svg";
        public const string crm_win_icon_green_circle_check = $"{SvgScheme}crm-win-icon-green-circle-check.svg";
        public const string crm_win_icon_highlighter_laser = $"{SvgScheme}crm-win-icon-highlighter-laser.svg";
        public const string crm_win_icon_in_territory_key_off = $"{SvgScheme}crm-win-icon-in-territory-key-off.svg";
        public const string crm_win_icon_in_territory_key_on = $"{SvgScheme}crm-win-icon-in-territory-key-on.svg";
        public const string crm_win_icon_laser_pointer = $"{SvgScheme}crm-win-icon-laser-pointer.svg";
        public const string crm_win_icon_link_blue = $"{SvgScheme}crm-win-icon-link-blue.svg";
        public const string crm_win_icon_others_mail_downloaded = $"{SvgScheme}crm-win-icon-others-mail-downloaded.svg";
        public const string crm_win_icon_others_mail_dropped = $"{SvgScheme}crm-win-icon-others-mail-dropped.svg";
        public const string crm_win_icon_out_territory_key_off = $"{SvgScheme}crm-win-icon-out-territory-key-off.svg";
        public const string crm_win_icon_out_territory_key_on = $"{SvgScheme}crm-win-icon-out-territory-key-on.svg";
        public const string crm_win_icon_pill_chevron = $"{SvgScheme}crm-win-icon-pill-chevron.svg";
        public const string crm_win_icon_required_slide_back = $"{SvgScheme}crm-win-icon-required-slide-back.svg";
        public const string crm_win_icon_sample_not_selected = $"{SvgScheme}crm-win-icon-sample-not-selected.svg";
        public const string crm_win_icon_sample_selected = $"{SvgScheme}crm-win-icon-sample-selected.svg";
        public const string crm_win_icon_signature_x = $"{SvgScheme}crm-win-icon-signature-x.svg";
        public const string crm_win_icon_slide_back = $"{SvgScheme}crm-win-icon-slide-back.svg";
        public const string crm_win_icon_slide_forward = $"{SvgScheme}crm-win-icon-slide-forward.svg";
        public const string crm_win_icon_slides_button = $"{SvgScheme}crm-win-icon-slides-button.svg";
        public const string crm_win_icon_slideshow = $"{SvgScheme}crm-win-icon-slideshow.svg";
        public const string crm_win_icon_sort_up = $"{SvgScheme}crm-win-icon-sort-up.svg";
        public const string crm_win_icon_thumbnail = $"{SvgScheme}crm-win-icon-thumbnail.svg";
        public const string crm_win_icon_title_dropdown = $"{SvgScheme}crm-win-icon-title-dropdown.svg";
        public const string crm_win_tab_more_off = $"{SvgScheme}crm-win-tab-more-off.svg";
        public const string crm_win_tab_more_on = $"{SvgScheme}crm-win-tab-more-on.svg";
        /// <summary>
        /// From here to crm_win_icon_red_down_arrow, the file names use underscores instead of
        /// hyphens, and the strings must keep them.
        /// </summary>
        public const string crm_ios_graphic_check_green = $"{SvgScheme}crm_ios_graphic_check_green.svg";
        public const string crm_ios_icon_refresh_orange = $"{SvgScheme}crm_ios_icon_refresh_orange.svg";
        public const string crm_ios_icon_refresh_red = $"{SvgScheme}crm_ios_icon_refresh_red.svg";
        public const string crm_ios_image_exclamation = $"{SvgScheme}crm_ios_image_exclamation.svg";
        public const string crm_win_icon_green_up_arrow = $"{SvgScheme}crm_win_icon_green_up_arrow.svg";
        public const string crm_win_icon_hierarchy_blue = $"{SvgScheme}crm_win_icon_hierarchy_blue.svg";
        public const string crm_win_icon_orange_dash = $"{SvgScheme}crm_win_icon_orange_dash.svg";
        public const string crm_win_icon_ratings_00 = $"{SvgScheme}crm_win_icon_ratings_00.svg";
        public const string crm_win_icon_red_down_arrow = $"{SvgScheme}crm_win_icon_red_down_arrow.svg";
        /// <summary>
        /// The ds prefix and underscores are part of the file names in the shared Assets folder.
        /// </summary>
        public const string ds_win_glyph_inperson_create = $"{SvgScheme}ds_win_glyph_inperson_create.svg";
        public const string ds_win_glyph_video_create = $"{SvgScheme}ds_win_glyph_video_create.svg";
        public const string medicalcrm_win_tab_more_on = $"{SvgScheme}medicalcrm-win-tab-more-on.svg";
        /// <summary>
        /// The multi-channel activity members bypass SvgScheme and resolve under ResourceRoot plus
        /// MultiChannelActivity/, with hyphenated crm-ios file names.
        /// </summary>
        public const string multi_channel_activity_crm_ios_avatar_email = $"{ResourceRoot}MultiChannelActivity/crm-ios-avatar-email.svg";
        public const string multi_channel_activity_crm_ios_avatar_person_engage = $"{ResourceRoot}MultiChannelActivity/crm-ios-avatar-person-engage.svg";
        public const string multi_channel_activity_crm_ios_icon_action_click = $"{ResourceRoot}MultiChannelActivity/crm-ios-icon-action-click.svg";
        public const string multi_channel_activity_crm_ios_icon_action_view = $"{ResourceRoot}MultiChannelActivity/crm-ios-icon-action-view.svg";
        public const string multi_channel_activity_crm_ios_icon_email_opened = $"{ResourceRoot}MultiChannelActivity/crm-ios-icon-email-opened.svg";
        public const string multi_channel_activity_crm_ios_icon_email_sent = $"{ResourceRoot}MultiChannelActivity/crm-ios-icon-email-sent.svg";
        public const string multi_channel_activity_crm_ios_icon_file = $"{ResourceRoot}MultiChannelActivity/crm-ios-icon-file.svg";
        public const string multi_channel_activity_crm_ios_icon_web = $"{ResourceRoot}MultiChannelActivity/crm-ios-icon-web.svg";
        public const string progress = $"{SvgScheme}Progress.svg";
        public const string qr_code = $"{SvgScheme}QR Code.svg";
        public const string ms_logo = $"{SvgScheme}MS Logo.svg";
        public const string sharelink = $"{SvgScheme}ShareLink.svg";
        public const string svg_add_list = $"{SvgScheme}SVG_Add_List.svg";
        public const string svg_addonremove = $"{SvgScheme}SVG_AddOnRemove.svg";
        public const string svg_agendaclm = $"{SvgScheme}SVG_AgendaClm.svg";
        public const string svg_cellchevronleftblue = $"{SvgScheme}SVG_CellChevronLeftBlue.svg";
        public const string svg_cellchevronrightblue = $"{SvgScheme}SVG_CellChevronRightBlue.svg";
        public const string svg_check_blue = $"{SvgScheme}SVG_Check_Blue.svg";
        public const string svg_edit = $"{SvgScheme}SVG_Edit.svg";
        public const string svg_erroricon = $"{SvgScheme}SVG_ErrorIcon.svg";
        public const string svg_filter_modified_white = $"{SvgScheme}SVG_Filter_Modified_White.svg";
        public const string svg_filterblue = $"{SvgScheme}SVG_FilterBlue.svg";
        public const string svg_generic_exclamation = $"{SvgScheme}SVG_Generic_Exclamation.svg";
        public const string svg_loading_plus_icon = $"{SvgScheme}SVG_Loading_Plus_Icon.svg";
        public const string svg_lookup_gray = $"{SvgScheme}SVG_Lookup_Gray.svg";
        public const string svg_noevent = $"{SvgScheme}SVG_NoEvent.svg";
        public const string svg_nomediaresult = $"{SvgScheme}SVG_NoMediaResult.svg";
        public const string svg_segmentlistblue = $"{SvgScheme}SVG_SegmentListBlue.svg";
        public const string svg_segmentlistwhite = $"{SvgScheme}SVG_SegmentListWhite.svg";
        public const string svg_segmenttileblue = $"{SvgScheme}SVG_SegmentTileBlue.svg";
        public const string svg_segmenttilewhite = $"{SvgScheme}SVG_SegmentTileWhite.svg";
        public const string svg_titledropdown = $"{SvgScheme}SVG_TitleDropdown.svg";
        /// <summary>
        /// The Timeline files here share the folder used by crm_win_glyph_datetime above.
        /// crm-win-icon-dot.svg in Timeline is a different path from crm-win-glyph-dot.svg in
        /// Assets.
        /// </summary>
        public const string timeline_crm_win_icon_dot = $"{ResourceRoot}Timeline/crm-win-icon-dot.svg";
        public const string timeline_crm_win_icon_grey_lock = $"{ResourceRoot}Timeline/crm-win-icon-grey-lock.svg";
        public const string win_crm_call_banner_progress = $"{SvgScheme}win-crm-call-banner-progress.svg";
        public const string crm_desktop_resources_login_assets_delete = $"{ResourceRoot}Login/Assets/Delete.svg";
        public const string crm_desktop_resources_login_assets_tortenex = $"{ResourceRoot}Login/Assets/Tortenex.svg";
        /// <summary>
        /// The MediaLibrary members follow one pattern: the member name is the path below
        /// ResourceRoot lowercased and joined by underscores, while the string keeps the original
        /// Pascal-case file name inside MediaLibrary/Assets.
        /// </summary>
        public const string crm_desktop_resources_medialibrary_assets_add = $"{ResourceRoot}MediaLibrary/Assets/Add.svg";
        public const string crm_desktop_resources_medialibrary_assets_advancedsearchicon = $"{ResourceRoot}MediaLibrary/Assets/AdvancedSearchIcon.svg";
        public const string crm_desktop_resources_medialibrary_assets_avatar = $"{ResourceRoot}MediaLibrary/Assets/Avatar.svg";
        public const string crm_desktop_resources_medialibrary_assets_badge = $"{ResourceRoot}MediaLibrary/Assets/Badge.svg";
        public const string crm_desktop_resources_medialibrary_assets_chevron = $"{ResourceRoot}MediaLibrary/Assets/Chevron.svg";
        public const string crm_desktop_resources_medialibrary_assets_clock = $"{ResourceRoot}MediaLibrary/Assets/Clock.svg";
        public const string crm_desktop_resources_medialibrary_assets_downloadcloud = $"{ResourceRoot}MediaLibrary/Assets/DownloadCloud.svg";
        public const string crm_desktop_resources_medialibrary_assets_downloadcomplete = $"{ResourceRoot}MediaLibrary/Assets/DownloadComplete.svg";
        public const string crm_desktop_resources_medialibrary_assets_downloadicon = $"{ResourceRoot}MediaLibrary/Assets/DownloadIcon.svg";
        public const string crm_desktop_resources_medialibrary_assets_downloadrequired = $"{ResourceRoot}MediaLibrary/Assets/DownloadRequired.svg";
        public const string crm_desktop_resources_medialibrary_assets_downloadwarningicon = $"{ResourceRoot}MediaLibrary/Assets/DownloadWarningIcon.svg";
        public const string crm_desktop_resources_medialibrary_assets_edit = $"{ResourceRoot}MediaLibrary/Assets/Edit.svg";
        /// <summary>
        /// FilledHeart.svg, TiledFilledHeart.svg and the UnFilledHeart variants below are separate
        /// files in MediaLibrary/Assets. They are independent of SVG_HeartFilled and
        /// SVG_HeartOutline in the shared Assets folder.
        /// </summary>
        public const string crm_desktop_resources_medialibrary_assets_filledheart = $"{ResourceRoot}MediaLibrary/Assets/FilledHeart.svg";
        public const string crm_desktop_resources_medialibrary_assets_filmstripplay = $"{ResourceRoot}MediaLibrary/Assets/FilmStripPlay.svg";
        public const string crm_desktop_resources_medialibrary_assets_filter = $"{ResourceRoot}MediaLibrary/Assets/Filter.svg";
        public const string crm_desktop_resources_medialibrary_assets_globe = $"{ResourceRoot}MediaLibrary/Assets/Globe.svg";
        public const string crm_desktop_resources_medialibrary_assets_gridview = $"{ResourceRoot}MediaLibrary/Assets/GridView.svg";
        public const string crm_desktop_resources_medialibrary_assets_lock = $"{ResourceRoot}MediaLibrary/Assets/Lock.svg";
        public const string crm_desktop_resources_medialibrary_assets_morehorizontal = $"{ResourceRoot}MediaLibrary/Assets/MoreHorizontal.svg";
        public const string crm_desktop_resources_medialibrary_assets_search = $"{ResourceRoot}MediaLibrary/Assets/Search.svg";
        public const string crm_desktop_resources_medialibrary_assets_settingsicon = $"{ResourceRoot}MediaLibrary/Assets/SettingsIcon.svg";
        public const string crm_desktop_resources_medialibrary_assets_stagedclock = $"{ResourceRoot}MediaLibrary/Assets/StagedClock.svg";
        public const string crm_desktop_resources_medialibrary_assets_textbulletlist = $"{ResourceRoot}MediaLibrary/Assets/TextBulletList.svg";
        public const string crm_desktop_resources_medialibrary_assets_thumbnailheader = $"{ResourceRoot}MediaLibrary/Assets/ThumbnailHeader.svg";
        public const string crm_desktop_resources_medialibrary_assets_tiledfilledheart = $"{ResourceRoot}MediaLibrary/Assets/TiledFilledHeart.svg";
        public const string crm_desktop_resources_medialibrary_assets_tiledunfilledheart = $"{ResourceRoot}MediaLibrary/Assets/TiledUnFilledHeart.svg";
        public const string crm_desktop_resources_medialibrary_assets_unfilledheart = $"{ResourceRoot}MediaLibrary/Assets/UnFilledHeart.svg";
        public const string crm_desktop_resources_medialibrary_assets_unfilledheartheader = $"{ResourceRoot}MediaLibrary/Assets/UnFilledHeartHeader.svg";
        public const string crm_desktop_resources_medialibrary_assets_unfilledheartnavigationicon = $"{ResourceRoot}MediaLibrary/Assets/UnFilledHeartNavigationIcon.svg";
        /// <summary>
        /// The Settings members resolve under Settings/Assets. The three update arrows (green, red,
        /// yellow) are separate files, not one image recoloured.
        /// </summary>
        public const string crm_desktop_resources_settings_assets_arrowsync = $"{ResourceRoot}Settings/Assets/ArrowSync.svg";
        public const string crm_desktop_resources_settings_assets_developerboard = $"{ResourceRoot}Settings/Assets/DeveloperBoard.svg";
        public const string crm_desktop_resources_settings_assets_greenupdatearrow = $"{ResourceRoot}Settings/Assets/GreenUpdateArrow.svg";
        public const string crm_desktop_resources_settings_assets_play = $"{ResourceRoot}Settings/Assets/Play.svg";
        public const string crm_desktop_resources_settings_assets_projectionscreen = $"{ResourceRoot}Settings/Assets/ProjectionScreen.svg";
        public const string crm_desktop_resources_settings_assets_redupdatearrow = $"{ResourceRoot}Settings/Assets/RedUpdateArrow.svg";
        public const string crm_desktop_resources_settings_assets_yellowupdatearrow = $"{ResourceRoot}Settings/Assets/YellowUpdateArrow.svg";
        public const string svg_mail = ($"{SvgScheme}Mail.svg");
        public const string svg_mail_template = ($"{SvgScheme}Mail_Template.svg");

        /// <summary>
        /// The schedule members point at SVG_MySchedule_*.svg files in the shared Assets folder,
        /// and the member names spell out more than the files do.
        /// </summary>
        public const string my_schedule_account = $"{SvgScheme}SVG_MySchedule_Account.svg";
        public const string my_schedule_calendar = $"{SvgScheme}SVG_MySchedule_Calendar.svg";
        /// <summary>
        /// The warning and refreshing badges map to files that differ only by a trailing letter,
        /// CalendarW and CalendarR. Only these strings link each badge state to its file.
        /// </summary>
        public const string my_schedule_calendar_badge_warning = $"{SvgScheme}SVG_MySchedule_CalendarW.svg";
        public const string my_schedule_calendar_badge_refreshing = $"{SvgScheme}SVG_MySchedule_CalendarR.svg";

        #endregion
    }
}
