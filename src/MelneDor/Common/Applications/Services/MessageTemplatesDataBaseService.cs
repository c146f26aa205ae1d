/*
 * Reads message templates, their content rows, the current user and the language picklist from the
 * main database and metadata provider. Record type ids, the user and the languages are looked up
 * on first read and kept in fields. The template tables are queried again on every call.
 */
namespace MelneDor.Common.Applications.Services {
    #region Usings

    using Applications.Models;
    using global::Metadata.SeltaVo.Metadata.VaultObject;
    using System.Collections.Generic;
    using System.Linq;
    using Tortenex.CrmDesktop.Common.Interfaces.Core;

    #endregion

    public class MessageTemplatesDataBaseService : IMessageTemplatesDataBaseService {
        private IDataBaseService _dataBaseService;
        private SessionContextProvider _sessionContextProvider;
        private IMetadataProvider _metadataProvider;


        /// <summary>
        /// A null in these fields means not loaded yet. A lookup that returns null is therefore
        /// tried again on the next read.
        /// </summary>
        private user__sys _currentUser = null;
        private string _universalRecordTypeId = null;
        private string _manualAssignRecordTypeId = null;
        private string _messageTemplateContentRecordTypeId = null;
        private IList<PicklistEntry> _languages;

        public MessageTemplatesDataBaseService(
                        IDataBaseService dataBaseService,
                        IMetadataProvider metadataService,
                        SessionContextProvider sessionContextProvider) {
            _dataBaseService = dataBaseService;
            _sessionContextProvider = sessionContextProvider;
            _metadataProvider = metadataService;
        }

        /// <summary>
        /// Resolved once through the metadata provider with ObjectTypeFilter.All and then reused.
        /// The two getters below follow the same pattern.
        /// </summary>
        public string MessageTemplateUniversalRecordTypeId {
            get {
                if(_universalRecordTypeId == null)
                    _universalRecordTypeId =
                        _metadataProvider.GetObjectTypeIdByApi("universal_content_template__v",
                                                               "message_template__v",
                                                               ObjectTypeFilter.All);
                return _universalRecordTypeId;
            }
        }

        public string MessageTemplateManualAssignRecordTypeId {
            get {
                if(_manualAssignRecordTypeId == null)
                    _manualAssignRecordTypeId =
                        _metadataProvider.GetObjectTypeIdByApi("manual_assign_content_template__v",
                                                               "message_template__v",
                                                               ObjectTypeFilter.All);
                return _manualAssignRecordTypeId;
            }
        }

        public string MessageTemplateContentRecordTypeId {
            get {
                if(_messageTemplateContentRecordTypeId == null)
                    _messageTemplateContentRecordTypeId =
                        _metadataProvider.GetObjectTypeIdByApi("message_template_content__v",
                                                               "message_template_content__v",
                                                               ObjectTypeFilter.All);
                return _messageTemplateContentRecordTypeId;
            }
        }

        /// <summary>
        /// Both tables must exist. This is checked on every read, not cached.
        /// </summary>
        public bool DoesDataExist {
            get {
                return _dataBaseService.DoesTableExist(_dataBaseService.MainDbConn, "message_template__v") &&
                       _dataBaseService.DoesTableExist(_dataBaseService.MainDbConn, "message_template_content__v");
            }
        }

        public user__sys CurrentUser {
            get {
                if(_currentUser == null) {
                    // Quotes in the username are doubled before it is put into the SQL text.
                    // COLLATE NOCASE makes the match case-insensitive, and only the first matching
                    // row is kept.
                    var userName = _sessionContextProvider.AuthContext.RestApiParams.VaultUsername?.Replace("'", "''");
                    _currentUser = _dataBaseService.Query<user__sys>(_dataBaseService.MainDbConn,
                                                                     $"SELECT * FROM user__sys WHERE username__sys='{userName}' COLLATE NOCASE").FirstOrDefault();
                }
                return _currentUser;
            }
        }

        public IList<message_template_content__v> GetMessageTemplateContents() {
            // Every row is read on each call, and a null query result passes through as null.
            var contents = _dataBaseService.Query<message_template_content__v>(_dataBaseService.MainDbConn, @"SELECT * FROM message_template_content__v");
            return contents?.ToList();
        }

        public IList<message_template__v> GetMessageTemplates() {
            var mt = _dataBaseService.Query<message_template__v>(_dataBaseService.MainDbConn, @"SELECT * FROM message_template__v");
            return mt?.ToList();
        }

        public IList<PicklistEntry> Languages {
            get {
                // Picklist entries of the language__v field, loaded on first read and then reused.
                if(_languages == null)
                    _languages = _metadataProvider.GetPicklistEntries("message_template__v", "language__v", null).ToList();
                return _languages;
            }
        }
    }
}
