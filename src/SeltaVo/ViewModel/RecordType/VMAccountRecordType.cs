/*
 * Decides which account object types a user may create and then opens the new-account form in a
 * popup. When a parent record type is passed, the constructor reads that type's layout actions
 * ending in _New to build an allowed set. InitRecordTypes uses that set only when the flow starts
 * from an account detail, and first drops types the describe marks unavailable. Picking a type, or
 * having only one, opens the form, and the form's AccountAdded event is raised again from this
 * view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Localization;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Service;
using SeltaVo.View.Metadata;
using SeltaVo.View.Controls.NAW;
using SeltaVo.View.Controls;
using Tortenex.CrmDesktop.Views.Features;

namespace SeltaVo.ViewModel.RecordType
{
    class VMAccountRecordType : VMRecordType
    {
        /// <summary>
        /// True when opened from an account detail page; it switches InitRecordTypes to the allowed
        /// set and is passed on to the form.
        /// </summary>
        bool _bEntryPointAccountDetail = false;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Filled in the constructor. It stays empty when no parent record type or no layout
        /// actions are given, and then InitRecordTypes from account detail adds nothing.
        /// </summary>
        private ICollection<global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType> _allowedObjectTypes = new List<global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType>();

        public const string parentRecordTypeKey = "ParentRecordType";

        public VMAccountRecordType(Dictionary<string, object> parameters) : base(parameters)
        {
            object obj;
            // The value must be a boxed bool, or the cast throws.
            if (parameters != null && parameters.TryGetValue("bEntryPointAccountDetail", out obj))
            {
                _bEntryPointAccountDetail = (bool)obj;
            }
            if (parameters != null && parameters.TryGetValue(parentRecordTypeKey, out obj))
            {
                string parentRecordTypeName = obj as string;
                DescribePageConfigBase describePageConfig = DescribePageBuilder.CreatePageConfig("account__v", parentRecordTypeName, SeltaVo.Metadata.eObjectState.DESCRIBE);
                if (describePageConfig != null && describePageConfig.Layout != null && describePageConfig.Layout.Actions.Any())
                {
                    ICollection<global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType> allAvailableObjectTypes = _metadataProvider.GetObjectTypes("account__v", ObjectTypeFilter.AvailableAndPendingSelection).ToList();
                    // Each action adds to the set. Business_vod_New adds non-person types and
                    // Person_vod_New adds person types. Any_vod_New takes every type and ends the
                    // loop. Any other name is cut before _New to give an API name, e.g. X_New
                    // gives X. Union keeps what was already added and does not repeat entries.
                    foreach (DescribeLayoutAction action in describePageConfig.Layout.Actions.Where(x => x.Name.EndsWith("_New")))
                    {
                        // Get all possible AllowedObjectTypes for current object type
                        if (action.Name.Equals("Business_vod_New"))
                        {
                            _allowedObjectTypes = _allowedObjectTypes.Union(allAvailableObjectTypes.Where(s => !s.PersonType)).ToList();
                        }
                        else if (action.Name.Equals("Person_vod_New"))
                        {
                            _allowedObjectTypes = _allowedObjectTypes.Union(allAvailableObjectTypes.Where(s => s.PersonType)).ToList();
                        }
                        else if (action.Name.Equals("Any_vod_New"))
                        {
                            _allowedObjectTypes = allAvailableObjectTypes;
                            break;
                        }
                        else
                        {
                            int recordTypeNameIndex = action.Name.LastIndexOf("_New");
                            // Index 0 means the name is only "_New" and has no prefix, so it is
                            // skipped.
                            if (recordTypeNameIndex > 0)
                            {
                                string recordTypeName = action.Name.Substring(0, recordTypeNameIndex);
                                _allowedObjectTypes = _allowedObjectTypes.Union(allAvailableObjectTypes.Where(s => s.ApiName.Equals(recordTypeName))).ToList();
                            }
                        }
                    }
                }
            }
        }

        public event EventHandler<EventArgs> AccountAdded;
        private void OnAccountAdded()
        {
            if (AccountAdded != null)
            {
                AccountAdded(this, EventArgs.Empty);
            }
        }

        internal override void RecordTypeSelected(VMBase vm, TortenexFlyout flyout)
        {
            OpenNAW();
        }

        /// <summary>
        /// From account detail, allowed types whose describe entry is not available are removed,
        /// matched by id, and the rest are appended to ObjectTypes. It returns early, leaving
        /// ObjectTypes as it was, when there is no describe or no allowed type. Other entry points
        /// use the base lookup.
        /// </summary>
        internal override void InitRecordTypes(string sObject, ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.AvailableAndPendingSelection)
        {
            if (_bEntryPointAccountDetail)
            {
                var describe = _metadataProvider.GetDescribeObjectResult(sObject);
                if (describe == null || _allowedObjectTypes.Count <= 0)
                {
                    return;
                }
                foreach (var info in describe.ObjectTypes)
                {
                    if (!info.Available)
                    {
                        var type = _allowedObjectTypes.FirstOrDefault(x => x.id == info.Id);
                        if (type != null)
                        {
                            _allowedObjectTypes.Remove(type);
                        }
                    }
                }
                foreach (var objectType in _allowedObjectTypes)
                {
                    this.ObjectTypes.Add((SeltaVo.Model.MObjectType)objectType);
                }
            }
            else
            {
                base.InitRecordTypes(sObject, objectTypeFilter);
            }
        }

        internal override void ActionWithSingleRecordType()
        {
            OpenNAW();
        }

        /// <summary>
        /// The form opens only when an object_type__v parameter is present; a missing
        /// ParentAccountId gives an empty string.
        /// </summary>
        internal void OpenNAW()
        {
            object parentAccountIDObj;
            string _strParentAccountId = String.Empty;
            if (Parameters != null && Parameters.TryGetValue("ParentAccountId", out parentAccountIDObj))
            {
                _strParentAccountId = parentAccountIDObj as string;
            }

            object recordTypeObj;
            if (Parameters != null && Parameters.TryGetValue("object_type__v", out recordTypeObj))
            {
                string recordType = recordTypeObj as string;

                var popup = new Popup
                {
                    XamlRoot = App.XamlRoot
                };

                popup.VerticalOffset = 0;
                popup.HorizontalOffset = 0;
                popup.IsLightDismissEnabled = false;

                var NAWControl = new NAWDetailControl(popup, recordType, _bEntryPointAccountDetail, _strParentAccountId);
                NAWControl.AccountAdded += (s, arg) =>
                {
                    OnAccountAdded();
                };

                popup.Child = NAWControl.border;
                // Other open popups are closed so the form shows alone, except those containing an
                // AppBar, which stay open.
                var popups = VisualTreeHelper.GetOpenPopups(App.Window);
                if (popups != null)
                {
                    foreach (var pup in popups)
                    {
                        if (pup.Child?.GetFirstDescendantOfType<AppBar>() == null)
                        {
                            pup.IsOpen = false;
                        }
                    }
                }

                popup.IsOpen = true;
            }
        }
    }
}
