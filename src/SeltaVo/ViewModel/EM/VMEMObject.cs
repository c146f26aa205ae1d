/*
 * View model base for EM records that works out page layout criteria and the layout itself,
 * caching each after first use. IsEditable, IsDeleteable and ResolveLayout all go through
 * GetCriteria, so criteria are resolved before any layout. A parent can pass its cache to children
 * through GetResolvedLayout and ApplyResolvedLayout. A locked parent event blocks both validation
 * and deletion.
 */
using System.Linq;
using System.Threading.Tasks;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.ViewModel.EM.PLE;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Repository;
using SeltaVo.Repository.EM;
using SeltaVo.Model.EM;
using CommonServiceLocator;
using SeltaVo.Metadata;
using SeltaVo.Localization;
using SeltaVo.View.Controls;

namespace SeltaVo.ViewModel.EM
{
    public class VMEMObject : VMBase, ILayoutResolver
    {
        private IPageLayoutEngine? _layoutEngine;
        private IEMDatabaseServiceProviding? _database;
        private DescribeLayout? _cachedLayout;
        private bool _layoutResolved;
        private PLECriteria? _cachedCriteria;
        private bool _criteriaResolved;

        /// <summary>
        /// Services are fetched from the service locator on first use, not at construction.
        /// </summary>
        private IPageLayoutEngine LayoutEngine => _layoutEngine ??= ServiceLocator.Current.GetInstance<IPageLayoutEngine>();
        private IEMDatabaseServiceProviding Database => _database ??= ServiceLocator.Current.GetInstance<IEMDatabaseServiceProviding>();

        protected virtual string EventFieldName => "event__v";
        protected virtual string EventRelationshipName => "event__vr";
        /// <summary>
        /// Null when the model has no parent under this relationship or that parent is not an
        /// MEMEvent.
        /// </summary>
        internal virtual MEMEvent? Event => Model.GetParent(EventRelationshipName) as MEMEvent;

        /// <summary>
        /// A missing event counts as unlocked.
        /// </summary>
        protected bool IsEventLocked() => Event?.lock__v ?? false;

        protected override void InitDataService()
        {
            base.InitDataService();

            // Selects every described field; with no describe result, only the fields added by the
            // base class are selected.
            var objectDescribe = MetadataProvider.GetDescribeObjectResult(SObjectName);
            if (objectDescribe != null)
            {
                foreach (var field in objectDescribe.Fields)
                {
                    DataSvc.SelectFields.Add(field.Name);
                }
            }

            // Child objects also load the parent event's status, lock and mobile id, so
            // IsEventLocked can read lock__v.
            if (SObjectName != "em_event__v")
            {
                var parentDataSvc = DataSvc.GetParent(EventRelationshipName);
                if (parentDataSvc != null)
                {
                    parentDataSvc.SelectFields.Add("em_event_status__v");
                    parentDataSvc.SelectFields.Add("lock__v");
                    parentDataSvc.SelectFields.Add("mobile_id__v");
                }
            }
        }

        private PLECriteria? GetCriteria()
        {
            // Returns the cached value once resolved; on the read path that value may be null.
            if (_criteriaResolved)
                return _cachedCriteria;

            // Nothing is cached here, so each call repeats this check and returns null.
            if (SObjectName.IsPLEObject() == false)
                return null;

            // Unsaved records have no stored row, so criteria are built from the model's current
            // field values.
            if (VMState == eObjectState.Create)
            {
                if (Model is MEMEvent modelEvent)
                {
                    _cachedCriteria = LayoutEngine.CreatePLECriteriaForNewEvent(
                        modelEvent.event_configuration__v,
                        modelEvent.country__v,
                        modelEvent.em_event_status__v,
                        modelEvent.object_type__v);
                }
                else if (Model is MEMObject modelObject)
                {
                    var evt = Event;
                    if (evt != null)
                    {
                        var objectType = PLEObjectTypeExtensions.FromObjectName(SObjectName);
                        if (objectType.HasValue)
                            _cachedCriteria = LayoutEngine.CreatePLECriteria(evt, objectType.Value, modelObject.object_type__v, null);
                    }
                }

                // Marked resolved only if criteria were built, so a later call retries, for
                // example once the parent event is available.
                _criteriaResolved = _cachedCriteria.HasValue;
                return _cachedCriteria;
            }

            // An existing record without an id yields null and caches nothing.
            if (SObjectId == null)
                return null;

            // Uses the model when it is an MEMObject; otherwise loads the record from the database
            // by name and id.
            var attendee = Model as MEMObject ?? Database.GetObject<MEMObject>(SObjectName, SObjectId);
            if (attendee == null)
                return null;

            _cachedCriteria = LayoutEngine.CreatePLECriteria(attendee);
            _criteriaResolved = true;
            return _cachedCriteria;
        }

        public DescribeLayout? ResolveLayout()
        {
            // A null criteria result is not cached, so later calls try to resolve the layout
            // again.
            if (_layoutResolved)
                return _cachedLayout;

            var criteria = GetCriteria();
            if (criteria == null)
                return null;

            _cachedLayout = LayoutEngine.GetVLayout(criteria.Value);
            _layoutResolved = true;
            return _cachedLayout;
        }

        public override bool IsEditable()
        {
            // When criteria exist, the Edit button's visibility replaces the base rule.
            var criteria = GetCriteria();
            if (criteria != null)
                return LayoutEngine.IsButtonVisible(PLEButton.Edit, criteria.Value);

            return base.IsEditable();
        }

        public override bool IsDeleteable()
        {
            var criteria = GetCriteria();
            if (criteria != null)
                return LayoutEngine.IsButtonVisible(PLEButton.Delete, criteria.Value);

            return base.IsDeleteable();
        }

        public DescribeLayoutAction? GetLayoutAction(string actionApiName)
        {
            // Null when there is no page control or no action has this name.
            return DescrPageControl?.DescribeLayoutActions.FirstOrDefault(x => x.Name == actionApiName);
        }

        /// <summary>
        /// Injects a layout that was resolved externally.
        /// </summary>
        internal void ApplyResolvedLayout(EMResolvedLayout resolved)
        {
            // Both flags are set, so GetCriteria and ResolveLayout return these values without
            // calling the engine.
            _cachedCriteria = resolved.Criteria;
            _criteriaResolved = true;
            _cachedLayout = resolved.Layout;
            _layoutResolved = true;
        }

        /// <summary>
        /// Returns the resolved criteria and layout if already computed, so they can be
        /// passed to children via ApplyResolvedLayout and avoid redundant resolution.
        /// </summary>
        internal EMResolvedLayout? GetResolvedLayout()
        {
            // Returns null unless the layout is resolved, non-null and paired with criteria.
            if (_layoutResolved && _cachedLayout != null && _cachedCriteria.HasValue)
                return new EMResolvedLayout(_cachedCriteria.Value, _cachedLayout);
            return null;
        }

        public override bool Validate(bool usePageLayout, bool useCloneValidation)
        {
            // On a locked event, earlier errors are cleared and a single lock error is reported,
            // skipping EMFieldValidations and base validation.
            if (IsEventLocked())
            {
                FieldErrors.Clear();
                RecordErrors.Clear();
                // Use "lock__v" on the parent event and EventFieldName on child objects.
                string fieldName = Model is MEMEvent ? "lock__v" : EventFieldName;
                SetFieldError(fieldName, EMMessageManager.LockedEventMessage);
                RecordErrors.Add(GetRecordErrorFromFieldError(fieldName, EMMessageManager.LockedEventMessage));
                return false;
            }

            // Subclass checks run before the base validation.
            EMFieldValidations();
            return base.Validate(usePageLayout, useCloneValidation);
        }

        /// <summary>
        /// Callers do not await this; base.ConfirmDelete runs only after the check completes and
        /// allows it.
        /// </summary>
        public override async void ConfirmDelete()
        {
            bool canProceed = await CanConfirmDeleteAsync();
            if (canProceed)
                base.ConfirmDelete();
        }

        public virtual async Task<bool> CanConfirmDeleteAsync()
        {
            if (IsEventLocked())
            {
                // Waits for the user to dismiss the message before refusing the delete.
                await new TortenexMessageOK(CommonMessageManager.ErrorMessage, EMMessageManager.LockedEventMessage).Show();
                return false;
            }
            return true;
        }

        /// <summary>
        /// No-op by default; subclasses add their own field checks.
        /// </summary>
        protected virtual void EMFieldValidations() { }
    }
}
