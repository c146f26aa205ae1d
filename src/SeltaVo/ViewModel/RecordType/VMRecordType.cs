/*
 * Base view model for choosing a record type when creating an object. It loads the object's types
 * sorted by label. Its virtual methods start the new-record flow with the stored parameters,
 * either through a given view model's new command or through the navigation service, and
 * subclasses override them.
 */
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.View.Controls;

namespace SeltaVo.ViewModel.RecordType
{
    public class VMRecordType : TortenexObservableObject
    {
        private Dictionary<string, object> _parameters;

        public string Title { get { return CommonMessageManager.SelectRecordTypeMessage; } }
        public Dictionary<string, object> Parameters { get { return _parameters; } } 

        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private IList<SeltaVo.Model.MObjectType> _objectTypes = new List<SeltaVo.Model.MObjectType>();

        public VMRecordType()
        {
        }

        public VMRecordType(Dictionary<string, object> parameters)
        {
            _parameters = parameters;
        }

        /// <summary>
        /// Assigning raises change notifications for both ObjectTypes and HasObjectTypes.
        /// </summary>
        public IList<SeltaVo.Model.MObjectType> ObjectTypes
        {
            get { return _objectTypes; }
            set
            {
                _objectTypes = value;
                RaisePropertyChanged("ObjectTypes");
                RaisePropertyChanged("HasObjectTypes");
            }
        }

        public bool HasObjectTypes
        {
            // False when the list is null or empty.
            get { return (_objectTypes?.Count > 0); }
        }

        /// <summary>
        /// Writes the field directly, so no change notification is raised here.
        /// </summary>
        internal virtual void InitRecordTypes(string sObject, ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.AvailableAndPendingSelection)
        {
            _objectTypes = _metadataProvider.GetObjectTypes(sObject, objectTypeFilter).OrderBy(x => x.Label).Select(objectType => (MObjectType)objectType).ToList();
        }

        /// <summary>
        /// Does nothing without parameters. With a view model it runs that view model's new
        /// command; otherwise it navigates to a new object.
        /// </summary>
        internal virtual void RecordTypeSelected(VMBase vm, TortenexFlyout flyout)
        {
            if (_parameters != null)
            {
                if (vm != null)
                {
                    vm.CommandNew.Execute(_parameters);
                }
                else
                {
                    ServiceLocator.Current.GetInstance<INavigationService>().NavigateToNewObject(_parameters);
                }
            }
        }

        /// <summary>
        /// Unlike RecordTypeSelected, this navigates even when the parameters are null.
        /// </summary>
        internal virtual void ActionWithNoRecordType()
        {
            // Navigate to "New {ObjectName}"
            ServiceLocator.Current.GetInstance<INavigationService>().NavigateToNewObject(_parameters);
        }

        internal virtual void ActionWithSingleRecordType()
        {
            // Navigate to "New {ObjectName}"
            ServiceLocator.Current.GetInstance<INavigationService>().NavigateToNewObject(_parameters);
        }
    }
}
