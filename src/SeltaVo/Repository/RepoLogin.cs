/*
 * Decides whether the user should be warned that a data sync or a media sync is overdue. Data sync
 * adds an interval to the last sync timestamp from the metadata database; the interval comes from
 * a setting that defaults to 14 days. Media sync applies only when key_message__v and its
 * media_file_name__v field exist. It adds content_sync_interval__v days, defaulting to 30, to the
 * LastMediaSyncTimestamp option. Both checks compare calendar dates only, and the wrapper checks
 * data sync first, then media.
 */
using System;
using System.Reactive;
using SeltaVo.Localization;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel;

namespace SeltaVo.Repository
{
    public class RepoLogin
    {
        static Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

        static IMetadataDbService MetadataDbService => CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataDbService>();

        #region Public

        internal static bool isPastSendReceiveInterval(out double daysSinceSync)
        {
            // A negative setting is replaced by 14, while zero is kept and means a warning from
            // the day after the last sync.
            int interval = TortenexSettings.GetIntegerWithDefault("sync_warn_interval__v", "SYNC_WARN_INTERVAL", 
                MessageCatalogConstants.MSG_CAT_TABLET, 14,
                "tortenex_settings__v");
            const int MAX_INTERVAL_IN_DAYS = 14;

            if (interval < 0) interval = MAX_INTERVAL_IN_DAYS;
            return isPastSendReceiveInterval(TimeSpan.FromDays(interval), out daysSinceSync);
        }

        internal static bool isPastSendReceiveInterval( TimeSpan interval, out double daysSinceSync )
        {
            // Stays 0 whenever no warning is raised, including a missing or unparseable timestamp.
            daysSinceSync = 0;

            string syncTimeStamp = MetadataDbService.GetLastSyncTimestamp();
            if (!string.IsNullOrEmpty(syncTimeStamp))
            {
                DateTime? lastSend = LocalizationUtils.convertDBStringToLocalDateTime(syncTimeStamp);
                if (lastSend.HasValue)
                {
                    DateTime sendPlusInterval = lastSend.Value.Add(interval);
                    // Only dates are compared: a sync on day 1 at 18:00 with 14 days gives day 15,
                    // so day 15 is not overdue. On day 16 at 00:00 this returns true with
                    // daysSinceSync 14.25.
                    if (sendPlusInterval.Date.CompareTo(DateTime.Now.Date) < 0)
                    {
                        daysSinceSync = (DateTime.Now.Subtract(lastSend.Value)).TotalDays; // need days to set Send Receive warning message
                        return true;
                    }
                }
            }

            return false;
        }

        internal static bool isPastMediaSyncInterval(out double daysSinceSync)
        {
            bool result = false;
            daysSinceSync = 0;

            var metadataProvider = MetadataProvider;
            // Can't do media sync if there is no key_message type
            if (metadataProvider.GetDescribeObjectResult("key_message__v") == null)
            {
                return false;
            }

            // Can't do media sync if there is no media file name field
            if (metadataProvider.GetObjectField("media_file_name__v", "key_message__v") == null)
            {
                return false;
            }

            int days = TortenexSettings.GetIntegerWithDefault("content_sync_interval__v", string.Empty, string.Empty, 30, "tortenex_settings__v");
            // Negative settings fall back to 30; zero is kept.
            if (days < 0) days = 30;

            string lastMediaSendInterval = TortenexOptions.getVodOption("LastMediaSyncTimestamp");
            // With no recorded media sync, no warning is raised.
            if(!string.IsNullOrEmpty(lastMediaSendInterval))
            {
                DateTime? lastSend = LocalizationUtils.convertDBStringToLocalDateTime(lastMediaSendInterval);

                if(lastSend.HasValue)
                {
                    DateTime sendPlusInterval = lastSend.Value.AddDays(days);

                    if(sendPlusInterval.Date.CompareTo(DateTime.Now.Date) < 0)
                    {
                        daysSinceSync = (DateTime.Now.Subtract(lastSend.Value)).TotalDays; // need days to set Send Receive warning message
                        result = true;
                    }
                }
            }
            
            return result;
        }
        
        #endregion
    }

    public class RepoLoginWrapper : IRepoLogin
    {
        public bool IsPastSendReceiveInterval(out double daysSinceSync)
        {
            var isPast = false;

            if (RepoLogin.isPastSendReceiveInterval(out daysSinceSync))
            {
                isPast = true;
            }

            // When the data check fires, its days are kept. Otherwise the media call overwrites
            // daysSinceSync, which ends as 0 if neither check fires.
            if(!isPast && RepoLogin.isPastMediaSyncInterval(out daysSinceSync)) // if past regular interval, don't bother checking media sync interval
            {
                isPast = true;
            }
            return isPast;
        }

        /// <summary>
        /// Uses only the caller's interval for data sync and never checks media sync.
        /// </summary>
        public bool IsPastSendReceiveInterval(TimeSpan interval, out double daysSinceSync)
        {
            return RepoLogin.isPastSendReceiveInterval(interval, out daysSinceSync);
        }
    }
}
