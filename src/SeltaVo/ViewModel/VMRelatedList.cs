/*
 * Builds and serves related-list view models for a parent page. A static factory maps an object
 * name to a view-model type: dedicated subclasses for a few objects, a separate attachment type
 * under PLE parents, and the base type otherwise. It then sets SObjectName and BaseDataContext on
 * the new instance. Each instance exposes relay commands that navigate to a selected record in
 * read-only or edit state, or launch it through a file association. The matching related-list
 * configuration is looked up from the parent's model, and Cleanup drops the parent reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Windows;
using Tortenex.CrmDesktop.Platform;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.ViewModel.Contracts;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.NotesAndAttachments;
using SeltaVo.ViewModel.MedicalEvent;
using SeltaVo.Settings;
using SeltaVo.Service;
using CommonServiceLocator;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.Navigation;
using Tortenex.CrmDesktop.Universal.Frameworks.MVVM.Base;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.CoachingReports;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.Metadata;
using SeltaVo.Call;
using SeltaVo.Assets;
using SeltaVo.ViewModel.EM.Attachments;
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Features;
using SeltaVo.ViewModel.EM.PLE;
using SeltaVo.Utils.Table;

namespace SeltaVo.ViewModel {
    /// <include file='VMRelatedList.xml' path='doc/description[@name="VMRelatedList"]/*' />
    public class VMRelatedList : TortenexObservableObject {
        /// <summary>
        /// Supplies the query fields used when a selected survey target is reloaded by id.
        /// </summary>
        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();


        /// <include file='VMRelatedList.xml' path='doc/description[@name="SObjectName__p"]/*' />
        public string SObjectName {
            get { return this._sObjectName; }
            set { this._sObjectName = value; }
        }
        private string _sObjectName;

        /// <summary>
        /// Registers four object names with dedicated subclasses; every other non-empty name maps
        /// to VMRelatedList itself through GetViewModelType.
        /// </summary>
        static VMRelatedList() {
            _vmTypes = new Dictionary<string, Type>();
            _vmTypes.Add("event_attendee__v", typeof(VMEventAttendeeRelatedList));
            _vmTypes.Add("contract_partner__v", typeof(VMContractPartnerRelatedList));
            _vmTypes.Add("attachment__sys", typeof(VMNotesAndAttachmentsRelatedList));
            _vmTypes.Add("call2__v", typeof(VMCallRelatedList));
        }

        /// <summary>
        /// Resolution order is OfflineRelateListWithConnectedParent first, then attachment__sys
        /// under a parent whose object name passes IsPLEObject, then the type map. The type map
        /// yields no type only for a null or empty sobject, which returns null.
        /// </summary>
        internal static VMRelatedList CreateInstance(string sobject, VMBase baseDataContext, Dictionary<string, object> initParams) {

            VMRelatedList parentLinkedRelatedList = VMRelatedList.OfflineRelateListWithConnectedParent(sobject, baseDataContext, initParams);
            if (parentLinkedRelatedList != null) {
                // If we found one that is parent sensitive, return it
                return parentLinkedRelatedList;
            } else if (sobject == "attachment__sys" && baseDataContext.SObjectName.IsPLEObject()) {
                // Created through the parameterless constructor, so SObjectName and
                // BaseDataContext are set only afterwards and constructors cannot use them.
                VMRelatedList vmRelatedList = Activator.CreateInstance(typeof(VMEMAttachmentRelatedList)) as VMRelatedList;
                vmRelatedList.SObjectName = sobject;
                vmRelatedList.BaseDataContext = baseDataContext;
                return vmRelatedList;
            } else if (GetViewModelType(sobject) is Type rlVMType) {
                    // For example, account__v resolves to VMRelatedList itself, while an empty
                    // name yields null and takes the else branch.
                    VMRelatedList vmRelatedList = Activator.CreateInstance(rlVMType) as VMRelatedList;
                    vmRelatedList.SObjectName = sobject;
                    vmRelatedList.BaseDataContext = baseDataContext;
                    return vmRelatedList;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Returns null for a null or empty name, the registered subclass for a known name, and
        /// VMRelatedList otherwise.
        /// </summary>
        internal static Type GetViewModelType(string sobj) {
            Type vmTypeObj;
            if (String.IsNullOrEmpty(sobj)) {
                return null;
            } else if (!_vmTypes.TryGetValue(sobj, out vmTypeObj)) {
                vmTypeObj = typeof(VMRelatedList);
            }
            return vmTypeObj;
        }

        private static VMRelatedList OfflineRelateListWithConnectedParent(string sobject, VMBase baseDataContext, Dictionary<string, object> initParams) {
            return null;
        }

        #region Commands
        /// <summary>
        /// Open Object (on-demand)
        /// </summary>
        public RelayCommand<object> CommandOpenObject {
            // Each access builds a new command. Anything that is not an SObject is ignored, and
            // any exception inside is logged with its message instead of reaching the caller.
            get {
                return new RelayCommand<object>((object selected) => {
                    try {
                        SObject selectedObj = selected as SObject;
                        if (selectedObj == null) {
                            return;
                        }

                        if (selectedObj.SObjName == "survey_target__v") {
                            // Survey targets are reloaded by id with the survey target query
                            // fields; coaching reports open through the coaching reports page
                            // command, and all others open through the survey target execution
                            // page.
                            MSurveyTarget surveyTarget = DataServiceUtils.GetObjectFromId("survey_target__v", selectedObj.id, _metadataProvider.GetQueryFields("survey_target__v")) as MSurveyTarget;
                            if (surveyTarget.RecordTypeName == "coaching_report__v") {
                                VMAdvCoachingReportsPage.CommandView.Execute(surveyTarget);
                                return;
                            } else {
                                ServiceLocator.Current.GetInstance<INavigationService>().Navigate("SurveyTargetExecutionPage", surveyTarget);
                                return;
                            }
                        }

                        // Other objects navigate by object name to a view model built read-only
                        // from the id, object name and object type.
                        ServiceLocator.Current.GetInstance<INavigationService>().Navigate(selectedObj.SObjName,
                            ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(
                                    selectedObj.id,
                                    selectedObj.SObjName,
                                    selectedObj.object_type__v,
                                    Metadata.eObjectState.READ_ONLY
                            )
                        );
                    }
                    catch (Exception e) {
                        Logger.Critical("CommandOpenObject in VMRelatedList", e.Message);
                    }
                });
            }
        }

        /// <summary>
        /// View command
        /// </summary>
        public virtual RelayCommand<SObject> CommandView {
            // Uses the same routing as CommandOpenObject but is typed to SObject and has no try
            // block, so exceptions reach whoever executes the command; subclasses may override it.
            get {
                return new RelayCommand<SObject>((SObject selected) => {
                    SObject selectedObj = selected;
                    if (selectedObj == null) {
                        return;
                    }

                    if (selectedObj.SObjName == "survey_target__v") {
                        MSurveyTarget surveyTarget = DataServiceUtils.GetObjectFromId("survey_target__v", selectedObj.id, _metadataProvider.GetQueryFields("survey_target__v")) as MSurveyTarget;
                        if (surveyTarget.RecordTypeName == "coaching_report__v") {
                            VMAdvCoachingReportsPage.CommandView.Execute(surveyTarget);
                        } else {
                            ServiceLocator.Current.GetInstance<INavigationService>().Navigate("SurveyTargetExecutionPage", surveyTarget);
                        }
                        return;
                    }

                    ServiceLocator.Current.GetInstance<INavigationService>().Navigate(selectedObj.SObjName,
                        ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(
                                selectedObj.id,
                                selectedObj.SObjName,
                                selectedObj.object_type__v,
                                Metadata.eObjectState.READ_ONLY
                        )
                    );
                    return;
                });
            }
        }

        /// <summary>
        /// Edit command
        /// </summary>
        public virtual RelayCommand<SObject> Commandedit__v {
            // Opens the selected record in EDIT state, with no survey target special case.
            get {
                return new RelayCommand<SObject>((SObject selected) => {
                    // A null selection returns without navigating.
                    SObject selectedObj = selected;
                    if (selectedObj == null) {
                        return;
                    }

                    ServiceLocator.Current.GetInstance<INavigationService>().Navigate(selectedObj.SObjName,
                        ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(
                                selectedObj.id,
                                selectedObj.SObjName,
                                selectedObj.object_type__v,
                                Metadata.eObjectState.EDIT
                        )
                    );
                    return;
                });
            }
        }
        #endregion





        /// <include file='VMRelatedList.xml' path='doc/description[@name="ModuleName"]/*' />
        public virtual string ModuleName {
            // Defaults to SObjectName; subclasses may override it.
            get {
                return this.SObjectName;
            }
        }

        /// <include file='VMRelatedList.xml' path='doc/description[@name="RecordTypeId__p"]/*' />
        public string RecordTypeId {
            get { return this._recordtypeId; }
            set { this._recordtypeId = value; }
        }

        /// <include file='VMRelatedList.xml' path='doc/description[@name="Downloading__p"]/*' />
        public bool Downloading {
            get { return this._downloading; }
            // Raises PropertyChanged only when the value actually changes.
            set {
                if (this._downloading != value) {
                    this._downloading = value;
                    this.RaisePropertyChanged(nameof(Downloading));
                }
            }
        }

        /// <summary>
        /// Parent page view model. CreateInstance sets it, and PrepareDescribeRelatedListControl
        /// reads its Model and VMState, so it must stay set until Cleanup.
        /// </summary>
        public VMBase BaseDataContext { get; set; }

        private string _recordtypeId;
        private bool _downloading;

        /// <summary>
        /// Maps an object name to its related-list view-model type; filled once by the static
        /// constructor and only read afterwards.
        /// </summary>
        static private IDictionary<string, Type> _vmTypes;





        #region Events & helpers

        /// <summary>
        /// No-op in the base class; the parameter is ignored unless a subclass overrides the
        /// method.
        /// </summary>
        internal virtual void Sort(RelatedlistSortCmdParam param) {
        }
        #endregion

        /// <summary>
        /// Finds the related list configuration of the parent page that matches this related list.
        /// </summary>
        /// <returns></returns>
        public virtual SeltaVo.View.Metadata.DescribeRelatedListConfig PrepareDescribeRelatedListControl(string relatedObjName) {
            string rlSobjType = this.SObjectName;
            SObject sobj = this.BaseDataContext.Model;
            // The page configuration is built from the parent's object name, object type and view
            // state, then searched for this list's object.
            DescribePageConfigBase pageconfig = DescribePageBuilder.CreatePageConfig(sobj.SObjName, sobj.object_type__v, this.BaseDataContext.VMState);

            DescribeRelatedListConfig rlObjDescribe = null;
            // With no relatedObjName, the first list for this object is used; otherwise Name must
            // match as well. The result is null when there is no page configuration or no match.
            if (string.IsNullOrEmpty(relatedObjName)) {
                rlObjDescribe = pageconfig?.VRelatedLists.FirstOrDefault(x => x.ObjectName == rlSobjType);
            }
            else {
                rlObjDescribe = pageconfig?.VRelatedLists.FirstOrDefault(x => x.ObjectName == rlSobjType && x.Name == relatedObjName);
            }
            return rlObjDescribe;
        }

        public override void Cleanup() {
            base.Cleanup();
            // Drops the parent reference after base cleanup; PrepareDescribeRelatedListControl
            // needs it set again before any further use.
            this.BaseDataContext = null;
        }

        /// <summary>
        /// Async void, so callers cannot await it. Attachments are launched, then raise
        /// DownloadNeeded so bindings re-read it, and launch failures are logged; other objects go
        /// through FileAssociationLaunch.
        /// </summary>
        private async void RunLauncher(SObject sobj) {
            if (sobj != null) {
                if (sobj is MAttachment) {
                    try {
                        await (sobj as MAttachment).Launch();
                        (sobj as MAttachment).SObjectRaisePropertyChanged("DownloadNeeded");
                    }
                    catch(Exception ex) {
                        Logger.Critical("Launch MAttachment failed", ex.Message);
                    }
                    
                } else {
                    await Utils.FileAssociationLaunch.Launch(sobj);
                }
            }
        }

        /// <summary>
        /// Open Object (on-demand)
        /// </summary>
        public virtual RelayCommand<object> CommandAssociationLaunch {
            // A selection that is not an SObject becomes null, which RunLauncher ignores; the
            // command returns without waiting for the launch to finish.
            get {
                return new RelayCommand<object>((object selected) => {
                    RunLauncher(selected as SObject);
                    return;
                });
            }
        }
    }

}
