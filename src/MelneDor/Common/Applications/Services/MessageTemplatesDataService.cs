/*
 * Decides which message templates the current presentation may offer and which languages those
 * templates cover. The template list is built on the first read of ValidMessageTemplates and kept,
 * and IsEnabled and ValidLanguages both read it. Whichever is used first therefore triggers the
 * database reads. The field is only assigned inside that getter, so later changes to the
 * presentation, user or footer settings do not change the cached list.
 */
namespace MelneDor.Common.Applications.Services {
    #region Usings

    using Applications.Models;
    using CommonServiceLocator;
    using Infrastructure.Helpers;
    using Interfaces;
    using global::Metadata.SeltaVo.Metadata.VaultObject;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NaturalSort.Extension;
    using Tortenex.CrmDesktop.Common.Interfaces.Core;

    #endregion

    public class MessageTemplatesDataService : IMessageTemplatesDataService {
        private IShareProperties _presProps;
        private IMessageTemplatesDataBaseService _dataBaseService;
        private IList<message_template__v> _validMessageTemplates = null;
        private IIsiPiDataService _isiPiDataService;
        private IMetadataProvider _metadata;
        private IUserObjectService _userService;

        public MessageTemplatesDataService(IShareProperties presProps,
                                           IMessageTemplatesDataBaseService dataBaseService,
                                           IIsiPiDataService isiPiDataService,
                                           IMetadataProvider metadata) {
            _presProps = presProps;
            _dataBaseService = dataBaseService;
            _isiPiDataService = isiPiDataService;
            _metadata = metadata;
            _userService = ServiceLocator.Current.GetInstance<IUserObjectService>();
        }

        public bool IsEnabled {
            get {
                return ValidMessageTemplates.Count > 0;
            }
        }

        public IList<message_template__v> ValidMessageTemplates {
            get {
                // The empty list is stored before the table check, so when the tables are missing
                // the cached empty list stays and is never rebuilt.
                if(_validMessageTemplates == null) {
                    _validMessageTemplates = new List<message_template__v>();
                    if(_dataBaseService.DoesDataExist) {
                        IList<message_template__v> mts = _dataBaseService.GetMessageTemplates();
                        // This is a deferred query limited to content-record-type rows. It is
                        // re-enumerated by every Any call in the predicate below.
                        var mtc = _dataBaseService.GetMessageTemplateContents().Where(x => x.object_type__v.Equals(_dataBaseService.MessageTemplateContentRecordTypeId));
                        // Approved templates always qualify, and staged ones also qualify for
                        // users with testing features enabled. Status comparison ignores case.
                        var validStatuses = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
                            "approved__v"
                        };

                        if(_dataBaseService.CurrentUser != null && _dataBaseService.CurrentUser.Enable_CLM_Testing_Features) {
                            validStatuses.Add("staged__v");
                        }

                        var matchIsiPiLanguage = false;
                        var isiPiLanguages = new HashSet<string>();
                        // With the ISI/PI footer enabled, a template's language must be one of the
                        // footer message keys. Otherwise language is not checked.
                        if(_isiPiDataService != null && _isiPiDataService.IsIsiPiFooterEnabled) {
                            matchIsiPiLanguage = true;
                            isiPiLanguages = _isiPiDataService.IsiPiMessages.Keys.ToHashSet();
                        }

                        Func<message_template__v, bool> IsValidMessageTemplate = (mt) => {
                            bool hasValidStatus = validStatuses.Contains(mt.message_template_status__v);
                            bool hasValidLanguage = (!matchIsiPiLanguage) || ((matchIsiPiLanguage) && isiPiLanguages.Contains(mt.language__v));
                            bool isUniversalMessageTemplate = mt.object_type__v == _dataBaseService.MessageTemplateUniversalRecordTypeId;
                            // A manual-assign template qualifies only if some content row links it
                            // to the current presentation's id.
                            bool isManualAssignMessageTemplate = mt.object_type__v == _dataBaseService.MessageTemplateManualAssignRecordTypeId && mtc.Any(x => x.clm_presentation__v == _presProps.Presentation?.Id && x.message_template__v == mt.id);
                            // The rule is:
                            // 1) if it is the manual assign messages record type, we only show the messages which has related message template content for the current presentation
                            // 2) if it is universal record type, reguardless if message template content exists for the presentation
                            //    or not, we need to show the universal message if it is valid by status and ISI or PI footer
                            return hasValidStatus && hasValidLanguage && (isUniversalMessageTemplate || isManualAssignMessageTemplate);
                        };
                        // Sorting is natural, so a text such as "Msg 2" comes before "Msg 10".
                        _validMessageTemplates = mts.Where(x => IsValidMessageTemplate(x))
                                                    .OrderBy(x => x.message_template_text__v, System.StringComparer.CurrentCulture.WithNaturalSort()).ToList();
                    }
                }
                return _validMessageTemplates;
            }
        }

        public IList<PicklistEntry> ValidLanguages {
            get {
                // This yields the distinct, non-null languages of the valid templates. The set is
                // rebuilt on every read.
                var langIds = ValidMessageTemplates.GroupBy(x => x.language__v).Select(x => x.First().language__v).Where(x => x != null).ToHashSet();
                if(!String.IsNullOrWhiteSpace(_userService.CurrentUserLanguage)) {
                    // Ensure the ISI language is valid
                    // PI language could not be included in filter, logic related to PI is more complex and out of scope here
                    if(!_isiPiDataService.IsIsiPiFooterEnabled || (_isiPiDataService.IsIsiPiFooterEnabled && langIds.Contains(_userService.CurrentUserLanguage))) {
                        langIds.Add(_userService.CurrentUserLanguage);
                    }
                }
                // Language ids with no matching picklist entry Name are dropped. The rest are
                // sorted naturally by label.
                var vodLang = _dataBaseService.Languages.Where(x => langIds.Contains(x.Name));
                return vodLang.OrderBy(x => x.Label, System.StringComparer.CurrentCulture.WithNaturalSort()).ToList();
            }
        }
    }
}
