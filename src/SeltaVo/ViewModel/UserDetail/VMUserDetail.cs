using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Services;
using SeltaVo.Log;
using SeltaVo.Service;
using SeltaVo.Sync;
using SeltaVo.Sync.ObjectSerialize;
using SeltaVo.View.RecordPane;
using SeltaVo.View.SettingsPane;

namespace SeltaVo.ViewModel.UserDetail
{
    /// <summary>
    /// Profile page view model for the single user_detail__v record, including photo loading,
    /// saving and clearing.
    /// </summary>
    public class VMUserDetail : VMBase
    {
        public VMUserDetail()
        {
            SObjectName = "user_detail__v";

            // A return state is set only if a user_detail__v row exists in the local database.
            if (IsUserDetailRecordAvailable())
            {
                ReturnState = new TortenexNavigationState(_viewVMState, typeof(OptionsPage));
            }
        }

        /// <summary>
        /// A shared static instance in the Unknown state, used as the navigation target when going
        /// back to OptionsPage.
        /// </summary>
        private static VMUserDetail _viewVMState = new VMUserDetail() { VMState = Metadata.eObjectState.Unknown };

        /// <summary>
        /// Stays null unless PostInitInstance starts a preload, so consumers of PreloadedPhotoTask
        /// must handle null.
        /// </summary>
        private Task<byte[]> _preloadPhotoTask;

        internal override void PostInitInstance()
        {
            base.PostInitInstance();

            // Points the shared instance at this model so that returning to OptionsPage shows
            // current data.
            _viewVMState.Model = this.Model;

            // Start preload photo for immediate UI display by OptionsPage.
            if (string.IsNullOrEmpty(DbcPhotoUrl) && HasPhotoFile)
            {
                _preloadPhotoTask = LoadPhotoFileAsync();
            }
        }

        public Task<byte[]> PreloadedPhotoTask => _preloadPhotoTask;

        public override string GetTitle()
        {
            return Settings.MessageManager.getMessageCatalogWithDefault("USER_DETAIL_TAB_NAME", Settings.MessageCatalogConstants.MSG_CAT_USER_DETAIL, "My Profile");
        }

        internal override string GetSubTitle()
        {
            // No subtitle for this VM.
            return string.Empty;
        }

        protected override void InitDataService()
        {
            base.InitDataService();

            // The photo fields are added only if a select list already exists.
            if (DataSvc.SelectFields != null)
            {
                DataSvc.SelectFields.Add("user__v");
                DataSvc.SelectFields.Add("photo_file__v");
                DataSvc.SelectFields.Add("photo_crop_properties__v");
                DataSvc.SelectFields.Add("approved_email_photo_url__v");
                DataSvc.SelectFields.Add("digital_business_card_photo_url__v");
            }
        }

        public string CropProperties
        {
            get
            {
                return (Model as Model.MUserDetail)?.photo_crop_properties__v;
            }

            set
            {
                if (Model is Model.MUserDetail userDetailModel)
                {
                    userDetailModel.photo_crop_properties__v = value;
                }
             }
        }

        public bool HasPhotoFile
        {
            get
            {
                return !string.IsNullOrEmpty((Model as Model.MUserDetail)?.photo_file__v);
            }
        }

        public string DbcPhotoUrl
        {
            get
            {
                return (Model as Model.MUserDetail)?.digital_business_card_photo_url__v;
            }
        }

        public string UserLastName => MetadataProvider.GetUserInfo()?.lastName;

        /// <summary>
        /// Indicates whether the Photo section should be shown
        /// </summary>
        public bool IsPhotoVisible
        {
            get
            {
                // a key indicator of a PCR-enabled vault is if the digital_business_card_photo_url__v field exists in user_detail__v
                return MetadataProvider.GetFieldDefn("user_detail__v", "digital_business_card_photo_url__v") != null;
            }
        }

        /// <summary>
        /// Edit photos only if all 4 photo fields are editable
        /// </summary>
        public bool IsPhotoEditable
        {
            get
            {
                // Each field definition must exist and be editable; a missing definition counts as
                // not editable.
                return MetadataProvider.GetFieldDefn("user_detail__v", "photo_file__v")?.Editable == true &&
                    MetadataProvider.GetFieldDefn("user_detail__v", "photo_crop_properties__v")?.Editable == true &&
                    MetadataProvider.GetFieldDefn("user_detail__v", "approved_email_photo_url__v")?.Editable == true &&
                    MetadataProvider.GetFieldDefn("user_detail__v", "digital_business_card_photo_url__v")?.Editable == true; ;
            }
        }

        /// <summary>
        /// allowAutoSend is accepted but not forwarded; base.Save gets only validate.
        /// </summary>
        public override void Save(bool validate = true, bool allowAutoSend = true)
        {
            if (Model is Model.MUserDetail userDetailModel)
            {
                // The server expects the userId of the current user
                if (string.IsNullOrEmpty(userDetailModel.user__v))
                {
                    userDetailModel.user__v = MetadataProvider.GetUserInfo()?.userId;
                }

                // Set a known command name for saving, used to determine navigation in HandleState
                CommandName = KnownCommand.Save;
            }

            // Always return to options page after saving
            ReturnState = ReturnState ?? new TortenexNavigationState(_viewVMState, typeof(OptionsPage));

            base.Save(validate);
        }

        public void LogPhotoCompressionFailure()
        {
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IActivityLogWrapper>().WriteToActivityLog("Error",
                "user_detail__v", "compress user photo fails", string.Empty,
                string.Empty, string.Empty,
                string.Empty, string.Empty, ActivityLog.logid.INVALID);
        }

        /// <summary>
        /// photo_crop_properties__v is cleared through the CropProperties setter, which has the
        /// same effect as a direct field write.
        /// </summary>
        public void ClearPhotoFields()
        {
            // User must set all 4 photo fields to blank to clear the user's DBC photo. photo_crop_properties__v
            // does not need to be cleared for correctly performing calculated field updates, but it should be
            // cleared since it no longer corresponds to any existing field value.
            if (Model is Model.MUserDetail userDetailModel)
            {
                userDetailModel.photo_file__v = null;
                userDetailModel.approved_email_photo_url__v = null;
                userDetailModel.digital_business_card_photo_url__v = null;
                CropProperties = null;
            }
        }

        /// <summary>
        /// Does nothing if the model is not MUserDetail. If the attachment save fails, the model
        /// and log are left unchanged.
        /// </summary>
        public async Task SavePhotoFileAsync(byte[] photoBytes, uint width, uint height, string cropProperties)
        {
            if (!(Model is Model.MUserDetail userDetailModel))
            {
                return;
            }

            // Generate the same unique file name and path that would be assigned when syncing discovers
            // an Attachment Field value of "multipart/mixed" that has been updated via PUT API.
            var attachFldService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAttachmentFieldService>();
            var deviceId = await CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncDownloadWebApiClient>().GetDeviceIDAsync();
            // The file name comes from the device ID, field, "jpg" extension and record id.
            string relativeFilePath = attachFldService.GenerateUploadFilePath(deviceId, "photo_file__v", "jpg", userDetailModel.id);

            var saveSuccess = attachFldService.SaveAttachmentField("user_detail__v", userDetailModel.id, "photo_file__v", photoBytes, relativeFilePath);

            if (saveSuccess)
            {
                // The model field is updated only after the bytes have been saved.
                userDetailModel.photo_file__v = relativeFilePath;

                // Clear the other photo fields since the photo_file__v value will be used until sync completes, after which
                // they will be updated by calculated fields in the server database.
                userDetailModel.approved_email_photo_url__v = null;
                userDetailModel.digital_business_card_photo_url__v = null;

                // Log the photo file details, i.e. size and native dimensions for debugging.
                CommonServiceLocator.ServiceLocator.Current.GetInstance<IActivityLogWrapper>().WriteToActivityLog("MyProfile",
                    "user_detail__v", "user photo saved", $"{photoBytes.Length}",
                    $"{width}x{height}", cropProperties ?? string.Empty,
                    string.Empty, string.Empty, ActivityLog.logid.INVALID);
            }
        }

        /// <summary>
        /// Returns null when there is no photo file, or when an ATF- value has no metadata yet,
        /// meaning it has not been downloaded by sync.
        /// </summary>
        public async Task<byte[]> LoadPhotoFileAsync()
        {
            if (!(Model is Model.MUserDetail userDetailModel) || string.IsNullOrEmpty(userDetailModel.photo_file__v))
            {
                return null;
            }

            var attachFldService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAttachmentFieldService>();

            // Support Attachment Field syncing (SDK 24.3+)
            var photoFilePath = userDetailModel.photo_file__v;
            // Values starting with ATF- are synced attachment identifiers; any other value is
            // treated as a local relative path.
            if (photoFilePath.StartsWith("ATF-"))
            {
                // Check if the photo file is ready to download.
                // NOTE: We intentionally do not auto-sync; we require the user to tap Sync to download photoFile.
                var uploadOrDownloadMetadata = attachFldService.GetAttachmentFieldMetadataHPCR(new HashSet<string>
                {
                    photoFilePath
                });
                var uploadOrDownloadMetadataItem = uploadOrDownloadMetadata.FirstOrDefault();
                if (uploadOrDownloadMetadataItem == null)
                {
                    return null;
                }

                // Bytes are looked up by the MD5 hash from the first metadata entry.
                return await attachFldService.GetAttachmentFieldBytes("user_detail__v", userDetailModel.id, "photo_file__v", uploadOrDownloadMetadataItem.Md5Hash);
            }
            else
            {
                // Backwards Compatible: Get the photo file from its relative path.
                return attachFldService.GetAttachmentFieldBytesForUpload(photoFilePath);
            }
        }

        internal override void NavigateBacktoReturnState()
        {
            CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().Navigate(typeof(OptionsPage), _viewVMState);
        }


        /// <summary>
        /// Static helper so callers can decide whether to show the tab without creating a view
        /// model.
        /// </summary>
        public static bool IsUserDetailPageAvailable()
        {
            bool isTabVisible = false;
            var metadata = VMBase.GetMetadataProvider().GetDescribeObjectResult("user_detail__v", null);
            if (metadata != null)
            {
                // The page is visible if it can be created or it is editable and it has a record
                isTabVisible = (metadata.Creatable && VMBase.GetMetadataProvider().DoesFieldExist("user_detail__v", "mobile_id__v")) ||
                          (metadata.Queryable && IsUserDetailRecordAvailable());
            }
            return isTabVisible;
        }


        /// <summary>
        /// Counts rows in the local table. Any exception, such as a missing table, is swallowed and
        /// reported as no record.
        /// </summary>
        public static bool IsUserDetailRecordAvailable()
        {
            bool isRecordAvailable = false;
            using (var conn = SeltaVo.Database.DbFunc.NewDbConn)
            {
                var comm = conn.CreateCommand();
                comm.CommandText = "Select count(*) from user_detail__v";
                try
                {
                    using (var reader = comm.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            isRecordAvailable = Convert.ToInt32(reader.Val(0)) > 0;
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    comm.Dispose();
                }
            }
            return isRecordAvailable;
        }
    }
}
