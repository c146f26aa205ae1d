/*
 * Edit-mode view model for an event material that keeps some fields in step with a linked catalog
 * item (material__v) or approved document (email_template__v). In edit mode, PostInitInstance sets
 * the editability flags from the current references and subscribes to model property changes and
 * attachment collection changes. Cleanup removes both subscriptions. When either reference
 * changes, its handler does one of two things. If the reference was cleared, it resets that
 * source's dependent fields to metadata defaults. Otherwise it copies defaults from the looked-up
 * record into those fields and marks them read-only.
 */
using System.ComponentModel;
using System.Collections.Specialized;
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository.EM;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.ViewModel.NotesAndAttachments;
using SeltaVo.ConnectedMode;

namespace SeltaVo.ViewModel.EM.Materials
{
    public class VMEMEventMaterial : VMEMObject
    { 
        /// <summary>
        /// These services are resolved from the service locator when each instance is constructed,
        /// not injected.
        /// </summary>
        private readonly IEMDatabaseServiceProviding _database = ServiceLocator.Current.GetInstance<IEMDatabaseServiceProviding>();
        private readonly IMetadataProvider _metadata = ServiceLocator.Current.GetInstance<IMetadataProvider>();    
        private readonly IEMEventMaterialService _materialService = ServiceLocator.Current.GetInstance<IEMEventMaterialService>();    
        /// <summary>
        /// The cast throws InvalidCastException if Model is not an MEMEventMaterial.
        /// </summary>
        private MEMEventMaterial EventMaterial => (MEMEventMaterial)Model; 

        /// <summary>
        /// All three flags start true, so outside edit mode every dependent field stays editable.
        /// </summary>
        private bool _canEditEMCatalogDependentFields = true;
        public bool CanEditEMCatalogDependentFields
        { 
            get => _canEditEMCatalogDependentFields; 
            set => SetProperty(ref _canEditEMCatalogDependentFields, value); 
        }
        
        private bool _canEditApprovedDocumentDependentFields = true;
        public bool CanEditApprovedDocumentDependentFields
        { 
            get => _canEditApprovedDocumentDependentFields; 
            set => SetProperty(ref _canEditApprovedDocumentDependentFields, value); 
        }

        private bool _canEditEitherSourceDependentFields = true;
        public bool CanEditEitherSourceDependentFields
        {
            get => _canEditEitherSourceDependentFields;
            set => SetProperty(ref _canEditEitherSourceDependentFields, value);
        }

        internal override void PostInitInstance()
        {
            base.PostInitInstance();
            
            // Outside edit mode no handlers are attached and the flags keep their initial true
            // values.
            if (IsEditMode())
            {
                Model.PropertyChanged += EventMaterial_PropertyChanged;
                
                CanEditEMCatalogDependentFields = string.IsNullOrEmpty(EventMaterial.material__v);
                CanEditApprovedDocumentDependentFields = string.IsNullOrEmpty(EventMaterial.email_template__v);
                // Example: if material__v is set and email_template__v is empty, the flags become
                // false, true and false.
                CanEditEitherSourceDependentFields = CanEditEMCatalogDependentFields && CanEditApprovedDocumentDependentFields;

                Attachments.CollectionChanged += OnAttachmentsChanged;
            }
        }
        
        private void OnAttachmentsChanged(object sender, NotifyCollectionChangedEventArgs _)
        {
            // Runs on every add, remove or reset of the collection and passes whether any
            // attachment remains, using EMUpdateMode.InMemoryOnly.
            _materialService.UpdateHasAttachment(EventMaterial, Attachments.Any(), EMUpdateMode.InMemoryOnly);
        }

        private void EventMaterial_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other property are ignored here.
            switch (e.PropertyName)
            {
                case nameof(MEMEventMaterial.material__v):
                    MaterialChanged();
                    break;
                case nameof(MEMEventMaterial.email_template__v):
                    EmailTemplateChanged();
                    break;
            }
        }

        public void MaterialChanged()
        {
            var dependentFields = _materialService.GetDependentEventMaterialFieldNames("em_catalog__v");
            // When the catalog reference is cleared, each dependent field is reset to the implicit
            // default from the em_event_material__v metadata. A field with no definition is set to
            // null.
            if (string.IsNullOrEmpty(EventMaterial.material__v))
            {                
                foreach (var fieldName in dependentFields)
                {
                    var defaultValue = _metadata.GetFieldDefn("em_event_material__v", fieldName, true)?.GetImplicitDefaultValue();
                    EventMaterial.SetValue(fieldName, defaultValue);
                }

                CanEditEMCatalogDependentFields = true;
            }
            else
            {
                // If no catalog record is found, neither the fields nor
                // CanEditEMCatalogDependentFields change, so the flag keeps its previous value.
                var catalogItem = _database.GetObject<MEMCatalog>("em_catalog__v", EventMaterial.material__v);

                if (catalogItem != null)
                {
                    var defaultValues =
                        _materialService.GetEventMaterialDefaultValues(catalogItem, Event?.id, null);
                    
                    // Only defaults whose keys are catalog-dependent fields are copied, and all
                    // other defaults are discarded. When there is no Event, a null event id is
                    // passed.
                    var dependentValues = defaultValues.Where(x => dependentFields.Contains(x.Key));
                    foreach (var (fieldName, defaultValue) in dependentValues)
                    {
                        EventMaterial.SetValue(fieldName, defaultValue);
                    }

                    CanEditEMCatalogDependentFields = false;
                }
            }

            // The combined flag is recomputed after either branch, and it is true only while both
            // per-source flags are true.
            CanEditEitherSourceDependentFields = CanEditEMCatalogDependentFields && CanEditApprovedDocumentDependentFields;
        }

        public void EmailTemplateChanged()
        {
            // Works the same way as MaterialChanged, but for the approved-document source and its
            // own flag.
            var dependentFields = _materialService.GetDependentEventMaterialFieldNames("approved_document__v");
            if (string.IsNullOrEmpty(EventMaterial.email_template__v))
            {                
                foreach (var fieldName in dependentFields)
                {
                    var defaultValue = _metadata.GetFieldDefn("em_event_material__v", fieldName, true)?.GetImplicitDefaultValue();
                    EventMaterial.SetValue(fieldName, defaultValue);
                }

                CanEditApprovedDocumentDependentFields = true;
            }
            else
            {
                // If no approved document is found, the fields and
                // CanEditApprovedDocumentDependentFields are left unchanged.
                var catalogItem = _database.GetObject<MApprovedDocument>("approved_document__v", EventMaterial.email_template__v);

                if (catalogItem != null)
                {
                    var defaultValues =
                        _materialService.GetEventMaterialDefaultValues(catalogItem, Event?.id, null);

                    var dependentValues = defaultValues.Where(x => dependentFields.Contains(x.Key));
                    foreach (var (fieldName, defaultValue) in dependentValues)
                    {
                        EventMaterial.SetValue(fieldName, defaultValue);
                    }

                    CanEditApprovedDocumentDependentFields = false;
                }
            }
            
            CanEditEitherSourceDependentFields = CanEditEMCatalogDependentFields && CanEditApprovedDocumentDependentFields;
        }

        public override void Cleanup()
        {
            // Removing a handler that was never added, as happens outside edit mode, has no
            // effect.
            Attachments.CollectionChanged -= OnAttachmentsChanged;
            Model.PropertyChanged -= EventMaterial_PropertyChanged;
            base.Cleanup();
        }

        public override bool ShowAddAttachment()
        {
            // Both adding attachments and inline editing depend on
            // EMUtils.CanModifyAttachmentsForEvent for the current Event.
            return base.ShowAddAttachment() && EMUtils.CanModifyAttachmentsForEvent(Event);
        }

        protected override bool InlineAttachmentsReadOnly => !EMUtils.CanModifyAttachmentsForEvent(Event);
    }
}
