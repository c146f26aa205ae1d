using Microsoft.Windows.ApplicationModel.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Sync;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common;
using MelneDor.Common.Wrappers;

namespace SeltaVo.Service
{
    public class PreferencesProvider : IPreferencesProvider
    {
        private readonly IPreferencesService _service;
        private readonly IMetadataProvider _metadataProvider;
        private MPreferences _data;
        private bool _hasChanges;
        private bool _canSave = true;
        private readonly object _changeLock = new();

        public PreferencesProvider(IPreferencesService service, IMetadataProvider metadataProvider)
        {
            _service = service;
            _metadataProvider = metadataProvider;
            LoadInternal();
        }

        public string LastViewId 
        { 
            get
            {
                string viewId = _data.last_view_used__v;
                // Ids longer than 20 characters are taken to be mobile ids and are resolved to the
                // current id. This happens only when account lists have a mobile id field.
                if (!string.IsNullOrEmpty(viewId)
                    && viewId.Length > 20 
                    && _metadataProvider.DoesFieldExist("account_list__v", "mobile_id__v"))
                {
                    // we have to do an id life cycle manager
                    viewId = _service.ResolveObjectId("account_list__v", viewId);
                }
                return viewId;
            }
            private set
            {
                _data.last_view_used__v = value;
            }
        }
        
        public string LastTerrId 
        { 
            get
            {
                return _data.last_territory_used__v;
            }
            private set
            {
                _data.last_territory_used__v = value;
            }
        }

        public int CallsPerDay
        {
            get
            {
                return _data.calls_per_day__v;
            }
            set
            {
                _data.calls_per_day__v = value;
                // Only some setters save immediately. Changes to CollapseSchedule,
                // DisableCallCycle, LastSchedulerAccountList and TimeZone stay in memory until the
                // next Save.
                Save();
            }
        }

        public bool CollapseSchedule 
        {
            get => _data.collapseschedule__v;
            set => _data.collapseschedule__v = value;
        }

        public bool DisableCallCycle 
        {
            get => _data.disable_call_cycle_view__v;
            set => _data.disable_call_cycle_view__v = value; 
        }

        public string LastSchedulerAccountList
        {
            get => _data.last_scheduler_account_list__v;
            set => _data.last_scheduler_account_list__v = value;
        }

        public string MCCPActivityType
        {
            get
            {
                return _data.mccp_activity_type_switch__v;
            }
            set
            {
                _data.mccp_activity_type_switch__v = value;
                Save();
            }
        }
        public bool IsEventManagementUser
        {
            get
            {
                return _data.event_management_user__v;
            }
        }

        public bool IsEventManagementUserEnabled
        {
            get
            {
                return _metadataProvider.GetObjectField("event_management_user__v", "preferences__v", true) != null;
            }
        }

        public string EventCountryConfiguration
        {
            get
            {
                return _data.event_country_config__v;
            }
        }

        public string TimeZone
        {
            get
            {
                return _data.time_zone__v;
            }
            set
            {
                _data.time_zone__v = value;
            }
        }

        public string SchedulerLayout
        {
            get => _data.scheduler_layout__v;
            set
            {
                _data.scheduler_layout__v = value;
                Save();
            }
        }

        public bool SchedulerShowWeekends
        {
            get => _data.scheduler_show_weekends__v;
            set
            {
                _data.scheduler_show_weekends__v = value;
                Save();
            }
        }
        public void ValidLastViewIfPossible(List<(string viewId, bool isRestricted)> availableViews)
        {
            if (availableViews == null || !availableViews.Any())
                return; // we have no available view data, just dont mess with the view.

            // The last view is replaced only when it is empty or no longer available, and then
            // only by a view that is not restricted.
            if (string.IsNullOrEmpty(LastViewId) || availableViews.All(x => x.viewId != LastViewId))
            {
                // If every view is restricted, the default tuple is returned and its viewId is
                // null, so the stored view is left unchanged.
                string firstNonrestrited = availableViews.FirstOrDefault(x => !x.isRestricted).viewId; // note, this might be null
                if (firstNonrestrited.IsSomething())
                {
                    LastViewId = firstNonrestrited;
                    Save();
                }
            }
        }

        public void Save(string viewId, string terrId)
        {
            LastTerrId = terrId;
            LastViewId = viewId;
            Save();
        }

        public void Save()
        {
            // Since this is pretty heavily used, just lock the whole class while we are saving,
            // This should allow us to eliminate all issues with races caused by both updating this accidentally, and updating prefs properly.
            lock (_changeLock)
            {
                if (_canSave)
                {
                    // The flag is OR-ed so that a later save that reports no change does not clear
                    // changes still waiting to be uploaded.
                    _hasChanges |= _service.Save(_data);
                }
            }
        }

        public void Reload()
        {
            LoadInternal();
        }

        public void AutoUploadIfChangesMade()
        {
            lock (_changeLock)
            {
                if (_hasChanges)
                {
                    // prevent multiple triggers while sync runs
                    _hasChanges = false;
                    RealTimeSyncUtils.TriggerPreferencesAutoSend();
                }
            }
        }

        /// <summary>
        /// Loads the preferences into memory.  If the preferences don't
        /// exist in the database, a new MPreferences record is created and saved.
        ///
        /// Note, this is a locking method
        /// Uses a pseudo-null Preferences object if we are not really logged in to our database.
        /// </summary>
        private void LoadInternal()
        {
            lock (_changeLock)
            {
                try
                {
                    // Without a logged-in user id, an empty in-memory object is used and saving is
                    // disabled.
                    if (!(MUser.LoginUser?.id?.IsSomething() ?? false))
                    {
                        _data = new();
                        _canSave = false;
                        return;
                    }
                    MPreferences mPreferences = _service.Load();

                    if (null != mPreferences)
                    {
                        // An existing record can be saved only when the preferences object is
                        // editable.
                        _canSave = _metadataProvider.GetDescribeObjectResult("preferences__v")?.Editable == true;
                        _data = mPreferences;
                    }
                    else
                    {
                        // We need to initialize a new Preferences record

                        // Check to see if this is a new prefs -- if it is, we can just use what we have set in memory.
                        // the drawback to this method is that it will update EVERY time until the change is propagated.
                        // This seems like an improvement over not saving, or only attempting to save it once.
                        if (_data?.IsNew_vod != true)
                        {
                            _data = new MPreferences
                            {
                                last_territory_used__v = "all", 
                                user__v = MUser.LoginUser.id
                            };
                            _data.SetNewId();
                        }

                        // A new record needs create permission. Without it, the defaults stay in
                        // memory only.
                        _canSave = _metadataProvider.CanCreate("preferences__v");
                        // Save the record to the database
                        if (_canSave)
                        {
                            _service.Save(_data);
                            //AutoSync Trigger will make one more try to upload preference if first upload fails
                            RealTimeSyncUtils.TriggerPreferencesAutoSend();
                        }
            }
                }
                catch (Exception exception)
                {
                    // If loading fails, an empty object is used and saving is disabled, so a
                    // broken load is never written back.
                    _data = new();
                    _canSave = false;
                    Logger.Error("loadPreferences", exception.Message);
                }
            }
        }
    }
}
