/*
 * Connects the DayView's item templates and the page's ListView to view-model data, and pushes
 * values onto those elements. Each nested bindings class receives named elements through Connect
 * by numeric id and keeps a data root. On Update or ProcessBindings it reads the root's properties
 * and writes labels, visibility, items or selection onto the stored elements. The calendar-item
 * template classes get their root from a list container's ContainerContentChanging phases or from
 * a DataContext change, and they route button clicks back to methods on that item.
 * DayView_obj1_Bindings uses the DayView itself as root: it feeds a ListView's items and keeps the
 * ListView's selection in step with _vm.AgendaSelectedItem in both directions.
 */
#pragma warning disable 1591

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class DayView : global::Microsoft.UI.Xaml.Controls.UserControl, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class DayView_obj128_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, IDayView_Bindings
        {
            /// <summary>
            /// Fans one calendar item out to four element setters, but only when the phase mask
            /// allows it. With a null item nothing is touched, so the elements keep their last
            /// values. The mask test passes for NOT_PHASED, which means a full update, and for
            /// phase 0, whose bit is 1 &lt;&lt; 0. For example, phase 0 gives 1, which shares its
            /// bit with the mask and passes, while phase 1 gives 2 and is skipped.
            /// </summary>
            private void Update_(global::SeltaVo.ViewModel.MySchedule.VMCalendarItem obj, int phase)
            {
                if (obj != null && (phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    // Two of these four values reach buttons as label text and one reaches a
                    // button's visibility.
                    this.Update_ViewAccountCalendarButtonLabel(obj.ViewAccountCalendarButtonLabel, phase);
                    this.Update_IsAllowRecordCall(obj.IsAllowRecordCall, phase);
                    this.Update_ViewMEButtonLabel(obj.ViewMEButtonLabel, phase);
                    this.Update_ViewAccountDetailButtonLabel(obj.ViewAccountDetailButtonLabel, phase);
                }
            }

            /// <summary>
            /// The same string goes to both Content and AutomationProperties.Name of obj129, so the
            /// visible label and the accessible name stay equal. Whatever value arrives, null
            /// included, is passed on unchanged.
            /// </summary>
            private void Update_ViewAccountCalendarButtonLabel(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {

                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj129, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj129, obj, null);
                }
            }

            private void Update_IsAllowRecordCall(global::System.Boolean obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {

                    // The converter is looked up by key on every call, and its result is unboxed
                    // to Visibility. A converter that returns anything other than a Visibility
                    // makes this cast throw.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj130, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), (object) null, null) );
                }
            }

            private void Update_ViewMEButtonLabel(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {

                    // Label and accessible name of obj132 come from one string.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj132, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj132, obj, null);
                }
            }

            private void Update_ViewAccountDetailButtonLabel(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {

                    // Label and accessible name of obj133 come from one string.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj133, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj133, obj, null);
                }
            }

        }

        /// <summary>
        /// Binding state for one instance of a template rooted at a UniformGrid (id 135) with two
        /// buttons. Button 136 shows ViewTOTButtonLabel and calls ViewToT when clicked. Button 137
        /// shows DeleteButtonLabel, and its visibility follows IsAllowedDelete.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IDataTemplateExtension")]
        [global::WinRT.WinRTExposedType(typeof(global::WinRT.VelreVoVtableClasses.SeltaVo_View_Controls_Scheduler_DayView_DayView_obj20_BindingsWinRTTypeDetails))]
        private class DayView_obj135_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, IDayView_Bindings
        {
            /// <summary>
            /// The calendar item currently shown. SetDataRoot replaces it, and this class never
            /// sets it back to null, so clicks that come after a null DataContext still reach the
            /// previous item.
            /// </summary>
            private global::SeltaVo.ViewModel.MySchedule.VMCalendarItem dataRoot;
            /// <summary>
            /// Becomes true after the first phase-0 pass or full Update, so that Initialize does
            /// not repeat the work.
            /// </summary>
            private bool initialized = false;
            /// <summary>
            /// Bit 31, which as an int is int.MinValue. Update passes it to request a full update,
            /// and every phase test in this class accepts it.
            /// </summary>
            private const int NOT_PHASED = unchecked((int)(0b1L << 31));
            /// <summary>
            /// Bit 30, kept apart from NOT_PHASED and from the low bits that stand for phase
            /// numbers.
            /// </summary>
            private const int DATA_CHANGED = (int)(0b1L << 30);

            /// <summary>
            /// Resource dictionary of the converter lookup root. The first LookupConverter call
            /// fills it, and later calls reuse it.
            /// </summary>
            private global::Microsoft.UI.Xaml.ResourceDictionary localResources;
            /// <summary>
            /// Held weakly so this object does not keep the root element alive.
            /// SetConverterLookupRoot sets it, and it is dropped once localResources has been
            /// cached.
            /// </summary>
            private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot;
            /// <summary>
            /// Makes sure the DataContextChanged handler is detached only during the first phase-0
            /// pass.
            /// </summary>
            private bool removedDataContextHandler = false;
            /// <summary>
            /// The template root is held weakly because it is needed only to detach the
            /// DataContextChanged handler, and it may have been collected by then.
            /// </summary>
            private global::System.WeakReference obj135;
            private global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton obj136;
            private global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton obj137;

            /// <summary>
            /// The click delegate is kept in this field as well as being attached to button 136.
            /// </summary>
            private global::Microsoft.UI.Xaml.RoutedEventHandler obj136Click;
            public DayView_obj135_Bindings()
            {
            }
            /// <summary>
            /// Receives the template's elements by id, and any id not listed falls to default and
            /// is ignored. Button 136 also gets its Click handler here.
            /// </summary>
            public void Connect(int connectionId, object target)
            {
                switch (connectionId)
                {
                    default:
                        break;

                    case 135:
                        this.obj135 = new global::System.WeakReference((global::CommunityToolkit.WinUI.Controls.UniformGrid)target);
                        break;

                    case 136:
                        this.obj136 = (global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)target;
                        this.obj136Click = (global::Microsoft.UI.Xaml.RoutedEventHandler)((p0, p1) =>
                        {
                            // A click that arrives before any data root has been set does nothing.
                            if (this.dataRoot != null)
                            {
                                this.dataRoot.ViewToT();
                            }
                        });
                        ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)target).Click += this.obj136Click;
                        break;

                    case 137:
                        this.obj137 = (global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)target;
                        break;

                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                // No sub-connectors exist, because every element of this template is wired
                // directly in Connect.
                return null;
            }

            /// <summary>
            /// Runs while the template is still driven by DataContext rather than by
            /// ProcessBindings. A null new value is ignored: no update runs and the old item stays.
            /// </summary>
            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (SetDataRoot(args.NewValue))
                {
                    Update();
                }
            }

            /// <summary>
            /// Only the ContainerContentChanging route through ProcessBindings is supported here,
            /// so this overload always throws NotSupportedException.
            /// </summary>
            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotSupportedException();
            }

            /// <summary>
            /// Adapter for ContainerContentChanging that passes item, index and phase on. It
            /// returns the phase to be called back at, and -1 asks for no further phase.
            /// </summary>
            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
                return nextPhase;
            }

            /// <summary>
            /// Recycle is empty, so a reset leaves dataRoot and the element values in place until
            /// the next ProcessBindings call overwrites them.
            /// </summary>
            public void ResetTemplate()
            {
                Recycle();
            }

            /// <summary>
            /// Phase 0 sets the data root, detaches the DataContextChanged handler once, and marks
            /// the object initialized. After that, DataContext changes no longer run Update. The
            /// update mask is 1 &lt;&lt; phase: phase 0 gives 1 and passes the Update_ test, while
            /// phase 2 gives 4 and fails, so all values are written during phase 0.
            /// </summary>
            public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                if (phase == 0)
                {
                    nextPhase = -1;
                    this.SetDataRoot(item);
                    if (!removedDataContextHandler)
                    {
                        removedDataContextHandler = true;
                        // The weak target may already be gone. In that case nothing is detached,
                        // but the flag stays set and no second attempt is made.
                        var element = (this.obj135.Target as global::CommunityToolkit.WinUI.Controls.UniformGrid);
                        if (element != null)
                        {
                            element.DataContextChanged -= this.DataContextChangedHandler;
                        }
                    }
                    this.initialized = true;
                }
                // The item argument is used here rather than dataRoot, and a null item makes
                // Update_ do nothing.
                this.Update_((item as global::SeltaVo.ViewModel.MySchedule.VMCalendarItem), 1 << (int)phase);
            }

            public void Recycle()
            {
            }

            // IDayView_Bindings

            public void Initialize()
            {
                // Runs a full update only if neither Update nor a phase-0 pass has run yet.
                if (!this.initialized)
                {
                    this.Update();
                }
            }

            public void Update()
            {
                // NOT_PHASED lets every setter run whatever the phase. With a null dataRoot
                // nothing is written, but initialized still becomes true.
                this.Update_(this.dataRoot, NOT_PHASED);

                this.initialized = true;
            }

            /// <summary>
            /// There is nothing to release, because this template registers no change listeners.
            /// </summary>
            public void StopTracking()
            {
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                // No element of this template is loaded on demand, so any id is rejected.
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            public bool SetDataRoot(global::System.Object newDataRoot)
            {
                // A null value returns false and keeps the current root. Any other object is cast
                // to VMCalendarItem, and that cast throws InvalidCastException for any other type.
                if (newDataRoot != null)
                {
                    this.dataRoot = (global::SeltaVo.ViewModel.MySchedule.VMCalendarItem)newDataRoot;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Must be called before the first LookupConverter call, which reads this reference.
            /// </summary>
            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement)
            {
                this.converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);
            }

            /// <summary>
            /// The first call caches the root element's Resources and drops the weak reference.
            /// After that, each key is looked up in those local resources first and, if it is
            /// absent there, in Application.Current.Resources.
            /// </summary>
            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key)
            {
                if (this.localResources == null)
                {
                    global::Microsoft.UI.Xaml.FrameworkElement element;
                    this.converterLookupRoot.TryGetTarget(out element);
                    this.localResources = element.Resources;
                    this.converterLookupRoot = null;
                }
                return (global::Microsoft.UI.Xaml.Data.IValueConverter)(this.localResources.ContainsKey(key) ? this.localResources[key] : global::Microsoft.UI.Xaml.Application.Current.Resources[key]);
            }

            /// <summary>
            /// Pushes three item properties. Two of them target obj137 and set its label and its
            /// visibility independently.
            /// </summary>
            private void Update_(global::SeltaVo.ViewModel.MySchedule.VMCalendarItem obj, int phase)
            {
                if (obj != null && (phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    this.Update_ViewTOTButtonLabel(obj.ViewTOTButtonLabel, phase);
                    this.Update_DeleteButtonLabel(obj.DeleteButtonLabel, phase);
                    this.Update_IsAllowedDelete(obj.IsAllowedDelete, phase);
                }
            }

            private void Update_ViewTOTButtonLabel(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {

                    // Label and accessible name of obj136 come from one string.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj136, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj136, obj, null);
                }
            }

            private void Update_DeleteButtonLabel(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {

                    // Label and accessible name of obj137 come from one string.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj137, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj137, obj, null);
                }
            }

            private void Update_IsAllowedDelete(global::System.Boolean obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {

                    // Visibility comes from the resource keyed BooleanToVisibilityConverter, which
                    // LookupConverter resolves.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj137, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), (object) null, null) );
                }
            }

        }

        /// <summary>
        /// Binding state for a template rooted at a StackPanel (id 139) that holds six buttons, ids
        /// 140 to 145. Buttons 142 and 144 both call OpenAccount. Button 143 gets a label and
        /// visibility but no click handler here.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IDataTemplateExtension")]
        [global::WinRT.WinRTExposedType(typeof(global::WinRT.VelreVoVtableClasses.SeltaVo_View_Controls_Scheduler_DayView_DayView_obj20_BindingsWinRTTypeDetails))]
        private class DayView_obj139_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, IDayView_Bindings
        {
            /// <summary>
            /// All five click lambdas share this field. It stays on the last non-null item.
            /// </summary>
            private global::SeltaVo.ViewModel.MySchedule.VMCalendarItem dataRoot;
            private bool initialized = false;
            private const int NOT_PHASED = unchecked((int)(0b1L << 31));
            private const int DATA_CHANGED = (int)(0b1L << 30);

            private global::Microsoft.UI.Xaml.ResourceDictionary localResources;
            private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot;
            private bool removedDataContextHandler = false;
            /// <summary>
            /// Held weakly, and used only to detach the DataContextChanged handler.
            /// </summary>
            private global::System.WeakReference obj139;
            private global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton obj140;
            private global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton obj141;
            private global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton obj142;
            private global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton obj143;
            private global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton obj144;
            private global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton obj145;

            /// <summary>
            /// One delegate for each clickable button; button 143 has none.
            /// </summary>
            private global::Microsoft.UI.Xaml.RoutedEventHandler obj140Click;
            private global::Microsoft.UI.Xaml.RoutedEventHandler obj141Click;
            private global::Microsoft.UI.Xaml.RoutedEventHandler obj142Click;
            private global::Microsoft.UI.Xaml.RoutedEventHandler obj144Click;
            private global::Microsoft.UI.Xaml.RoutedEventHandler obj145Click;
            public DayView_obj139_Bindings()
            {
            }
            /// <summary>
            /// Stores each element by id. Ids 140, 141, 142, 144 and 145 also get click handlers
            /// that call a method on dataRoot, but only once a root has been set. Id 139 is kept
            /// weakly.
            /// </summary>
            public void Connect(int connectionId, object target)
            {
                switch (connectionId)
                {
                    default:
                        break;

                    case 139:
                        this.obj139 = new global::System.WeakReference((global::Microsoft.UI.Xaml.Controls.StackPanel)target);
                        break;

                    case 140:
                        this.obj140 = (global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)target;
                        this.obj140Click = (global::Microsoft.UI.Xaml.RoutedEventHandler)((p0, p1) =>
                        {
                            if (this.dataRoot != null)
                            {
                                this.dataRoot.OpenCallInEdit();
                            }
                        });
                        ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)target).Click += this.obj140Click;
                        break;

                    case 141:
                        this.obj141 = (global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)target;
                        this.obj141Click = (global::Microsoft.UI.Xaml.RoutedEventHandler)((p0, p1) =>
                        {
                            if (this.dataRoot != null)
                            {
                                this.dataRoot.ViewCall();
                            }
                        });
                        ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)target).Click += this.obj141Click;
                        break;

                    case 142:
                        this.obj142 = (global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)target;
                        this.obj142Click = (global::Microsoft.UI.Xaml.RoutedEventHandler)((p0, p1) =>
                        {
                            if (this.dataRoot != null)
                            {
                                this.dataRoot.OpenAccount();
                            }
                        });
                        ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)target).Click += this.obj142Click;
                        break;

                    case 143:
                        this.obj143 = (global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)target;
                        break;

                    case 144:
                        this.obj144 = (global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)target;
                        this.obj144Click = (global::Microsoft.UI.Xaml.RoutedEventHandler)((p0, p1) =>
                        {
                            if (this.dataRoot != null)
                            {
                                // Makes the same call as button 142, so both buttons open the
                                // account.
                                this.dataRoot.OpenAccount();
                            }
                        });
                        ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)target).Click += this.obj144Click;
                        break;

                    case 145:
                        this.obj145 = (global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)target;
                        this.obj145Click = (global::Microsoft.UI.Xaml.RoutedEventHandler)((p0, p1) =>
                        {
                            if (this.dataRoot != null)
                            {
                                this.dataRoot.ViewMultiChannelCalendar();
                            }
                        });
                        ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)target).Click += this.obj145Click;
                        break;

                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                // No sub-connectors exist, because all six buttons are wired directly in Connect.
                return null;
            }

            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                // A null new value is ignored, so the previous item and the element values stay.
                if (SetDataRoot(args.NewValue))
                {
                    Update();
                }
            }

            public bool ProcessBinding(uint phase)
            {
                // This overload always throws; only ProcessBindings is supported.
                throw new global::System.NotSupportedException();
            }

            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                // Returns -1, so the list never schedules a later phase for this template.
                ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
                return nextPhase;
            }

            public void ResetTemplate()
            {
                Recycle();
            }

            /// <summary>
            /// Phase 0 sets the root, detaches the DataContextChanged handler once and marks the
            /// object initialized. Only mask 1, from phase 0, or NOT_PHASED lets the setters run.
            /// </summary>
            public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                if (phase == 0)
                {
                    nextPhase = -1;
                    this.SetDataRoot(item);
                    if (!removedDataContextHandler)
                    {
                        removedDataContextHandler = true;
                        // A collected root leaves the handler in place, yet the flag is set
                        // anyway.
                        var element = (this.obj139.Target as global::Microsoft.UI.Xaml.Controls.StackPanel);
                        if (element != null)
                        {
                            element.DataContextChanged -= this.DataContextChangedHandler;
                        }
                    }
                    this.initialized = true;
                }
                this.Update_((item as global::SeltaVo.ViewModel.MySchedule.VMCalendarItem), 1 << (int)phase);
            }

            public void Recycle()
            {
            }

            // IDayView_Bindings

            public void Initialize()
            {
                // Skipped once a phase-0 pass or Update has already run.
                if (!this.initialized)
                {
                    this.Update();
                }
            }

            public void Update()
            {
                // Full update; a null dataRoot writes nothing but still sets initialized.
                this.Update_(this.dataRoot, NOT_PHASED);

                this.initialized = true;
            }

            public void StopTracking()
            {
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            public bool SetDataRoot(global::System.Object newDataRoot)
            {
                // Null keeps the current root; any other type makes the cast throw.
                if (newDataRoot != null)
                {
                    this.dataRoot = (global::SeltaVo.ViewModel.MySchedule.VMCalendarItem)newDataRoot;
                    return true;
                }
                return false;
            }

            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement)
            {
                this.converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);
            }

            /// <summary>
            /// The first call caches the lookup root's Resources and drops the weak reference, so
            /// SetConverterLookupRoot must have run before it. After that, keys resolve from local
            /// resources first and then from Application.Current.Resources.
            /// </summary>
            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key)
            {
                if (this.localResources == null)
                {
                    global::Microsoft.UI.Xaml.FrameworkElement element;
                    this.converterLookupRoot.TryGetTarget(out element);
                    this.localResources = element.Resources;
                    this.converterLookupRoot = null;
                }
                return (global::Microsoft.UI.Xaml.Data.IValueConverter)(this.localResources.ContainsKey(key) ? this.localResources[key] : global::Microsoft.UI.Xaml.Application.Current.Resources[key]);
            }

            /// <summary>
            /// Ten setters serve six buttons, and most buttons are touched twice, once for the
            /// label and once for visibility. Button 143's two setters run later than buttons 141
            /// and 142 because the calls follow property order rather than button order.
            /// </summary>
            private void Update_(global::SeltaVo.ViewModel.MySchedule.VMCalendarItem obj, int phase)
            {
                if (obj != null && (phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    this.Update_EditCallReportButtonLabel(obj.EditCallReportButtonLabel, phase);
                    this.Update_IsAllowedEditCall(obj.IsAllowedEditCall, phase);
                    this.Update_ViewCallButtonLabel(obj.ViewCallButtonLabel, phase);
                    this.Update_ViewAccountDetailButtonLabel(obj.ViewAccountDetailButtonLabel, phase);
                    this.Update_IsViewCallAccountDetailButtonVisible(obj.IsViewCallAccountDetailButtonVisible, phase);
                    this.Update_DeleteButtonLabel(obj.DeleteButtonLabel, phase);
                    this.Update_IsAllowedDelete(obj.IsAllowedDelete, phase);
                    this.Update_ViewMEButtonLabel(obj.ViewMEButtonLabel, phase);
                    this.Update_IsViewMedicalEventButtonVisible(obj.IsViewMedicalEventButtonVisible, phase);
                    this.Update_ViewAccountCalendarButtonLabel(obj.ViewAccountCalendarButtonLabel, phase);
                }
            }

            private void Update_EditCallReportButtonLabel(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {

                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj140, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj140, obj, null);
                }
            }

            private void Update_IsAllowedEditCall(global::System.Boolean obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {

                    // One flag drives two buttons: obj140 through BooleanToVisibilityConverter and
                    // obj141 through InvertedBooleanToVisibilityConverter. Both visibilities are
                    // therefore always recomputed together from IsAllowedEditCall.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj140, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), (object) null, null) );
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj141, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("InvertedBooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), (object) null, null) );
                }
            }

            private void Update_ViewCallButtonLabel(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {

                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj141, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj141, obj, null);
                }
            }

            private void Update_ViewAccountDetailButtonLabel(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {

                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj142, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj142, obj, null);
                }
            }

            private void Update_IsViewCallAccountDetailButtonVisible(global::System.Boolean obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {

                    // Visibility of obj142 follows IsViewCallAccountDetailButtonVisible.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj142, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), (object) null, null) );
                }
            }

            private void Update_DeleteButtonLabel(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {

                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj143, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj143, obj, null);
                }
            }

            private void Update_IsAllowedDelete(global::System.Boolean obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {

                    // Visibility of obj143 follows IsAllowedDelete.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj143, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), (object) null, null) );
                }
            }

            private void Update_ViewMEButtonLabel(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {

                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj144, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj144, obj, null);
                }
            }

            private void Update_IsViewMedicalEventButtonVisible(global::System.Boolean obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {

                    // Visibility of obj144 follows IsViewMedicalEventButtonVisible, and its label
                    // comes from ViewMEButtonLabel.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj144, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), (object) null, null) );
                }
            }

            private void Update_ViewAccountCalendarButtonLabel(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {

                    // Label and accessible name of obj145 come from one string.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj145, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj145, obj, null);
                }
            }

        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Markup.IComponentConnector")]
        [global::WinRT.WinRTExposedType(typeof(global::WinRT.VelreVoVtableClasses.SeltaVo_View_Controls_TortenexSunriseIcon_TortenexSunriseIcon_obj1_BindingsWinRTTypeDetails))]
        private partial class DayView_obj1_Bindings : global::Microsoft.UI.Xaml.Markup.IComponentConnector, IDayView_Bindings
        {
            /// <summary>
            /// The root here is the DayView control itself, and its groupedItemsViewSource and _vm
            /// fields are read directly.
            /// </summary>
            private SeltaVo.View.Controls.Scheduler.DayView dataRoot;
            /// <summary>
            /// StopTracking clears this flag, so a later Initialize repeats the full update. It
            /// also gates the selection write-back.
            /// </summary>
            private bool initialized = false;
            private const int NOT_PHASED = unchecked((int)(0b1L << 31));
            /// <summary>
            /// Every Update_ test in this class accepts this bit along with NOT_PHASED and phase 0.
            /// </summary>
            private const int DATA_CHANGED = (int)(0b1L << 30);
            /// <summary>
            /// The ListView whose ItemsSource and SelectedItem are bound.
            /// </summary>
            private global::Microsoft.UI.Xaml.Controls.ListView obj202;

            // Bindings tracking
            private DayView_obj1_BindingsTracking bindingsTracking;

            public DayView_obj1_Bindings()
            {
                // The tracking object is created with a reference to this instance and lives as
                // long as it does.
                this.bindingsTracking = new DayView_obj1_BindingsTracking(this);
            }

            public void Connect(int connectionId,object target)
            {
                // Only id 202 is handled. The ListView is stored, and a two-way listener is
                // registered on it through bindingsTracking.
                if (connectionId == 202)
                {
                    this.obj202 = (global::Microsoft.UI.Xaml.Controls.ListView) target;
                    bindingsTracking.RegisterTwoWayListener_202(this.obj202);
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                // No sub-connectors; the one bound element is wired in Connect.
                return null;
            }

            // IDayView_Bindings

            public void Initialize()
            {
                if (!this.initialized)
                {
                    this.Update();
                }
            }

            public void Update()
            {
                this.Update_(this.dataRoot, NOT_PHASED);

                this.initialized = true;
            }

            /// <summary>
            /// Releases all listeners and clears initialized, so the next Initialize, whether from
            /// Activated or Loading, performs a full Update again.
            /// </summary>
            public void StopTracking()
            {
                this.bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            public bool SetDataRoot(global::System.Object newDataRoot)
            {
                // Listeners are released before the root changes, even when newDataRoot is null
                // and the old root is kept. The UpdateChildListeners_ calls made during the next
                // Update then receive the objects of the current root.
                this.bindingsTracking.ReleaseAllListeners();
                
                if (newDataRoot != null)
                {
                    this.dataRoot = (global::SeltaVo.View.Controls.Scheduler.DayView)newDataRoot;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Only calls Initialize, so whichever of Activated and Loading fires first does the
            /// update and the others return early.
            /// </summary>
            public void Activated(object obj, global::Microsoft.UI.Xaml.WindowActivatedEventArgs data)
            {
                Initialize();
            }

            public void Loading(Microsoft.UI.Xaml.FrameworkElement src, object data)
            {
                // Same as Activated: it triggers at most one full update until StopTracking resets
                // the flag.
                Initialize();
            }

            private void Update_(global::SeltaVo.View.Controls.Scheduler.DayView obj, int phase)
            {
                // The mask also admits DATA_CHANGED, so a change-driven refresh passes along with
                // NOT_PHASED and phase 0. For example, Update passes int.MinValue, which shares
                // bit 31 with the mask and passes.
                if (obj != null && (phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.Update_groupedItemsViewSource(obj.groupedItemsViewSource, phase);
                    this.Update__vm(obj._vm, phase);
                }
            }
            private void Update_groupedItemsViewSource(global::Microsoft.UI.Xaml.Data.CollectionViewSource obj, int phase)
            {
                // Make sure previous bindings are no longer tracked
                bindingsTracking.UpdateChildListeners_groupedItemsViewSource(obj);

                if (obj != null && (phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.Update_groupedItemsViewSource_View(obj.View, phase);
                }
            }
            private void Update_groupedItemsViewSource_View(global::System.Object obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    // ItemsSource is set from View without a null check, so a null View is passed
                    // on as it is.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj202, obj, null);
                }
            }
            private void Update__vm(global::SeltaVo.ViewModel.MySchedule.VMDayView obj, int phase)
            {
                // Make sure previous bindings are no longer tracked
                bindingsTracking.UpdateChildListeners__vm(obj);

                if (obj != null && (phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.Update__vm_AgendaSelectedItem(obj.AgendaSelectedItem, phase);
                }
            }
            private void Update__vm_AgendaSelectedItem(global::SeltaVo.ViewModel.MySchedule.VMCalendarItem obj, int phase)
            {
                // Make sure previous bindings are no longer tracked
                bindingsTracking.UpdateChildListeners__vm_AgendaSelectedItem(obj);

                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    // There is no null check here, so a null AgendaSelectedItem is written to
                    // SelectedItem too. This differs from the earlier steps, which stop on a null
                    // object.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedItem(this.obj202, obj, null);
                }
            }
            /// <summary>
            /// Copies the ListView's SelectedItem into _vm.AgendaSelectedItem. During the first
            /// Update, initialized is still false, so a selection change caused by that push is not
            /// written back. It also does nothing without a root or a _vm.
            /// </summary>
            private void UpdateTwoWay_202_SelectedItem()
            {
                if (this.initialized && this.dataRoot != null)
                {
                    if (this.dataRoot._vm != null)
                    {
                        // The cast throws if the selected item is not a VMCalendarItem; a null
                        // selection is copied as null.
                        this.dataRoot._vm.AgendaSelectedItem = (global::SeltaVo.ViewModel.MySchedule.VMCalendarItem) ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.obj202).SelectedItem;
                    }
                }
            }
        }
    }
}
