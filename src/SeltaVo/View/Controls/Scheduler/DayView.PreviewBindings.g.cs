#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class DayView : global::Microsoft.UI.Xaml.Controls.UserControl, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class DayView_obj33_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::SeltaVo.View.Controls.Scheduler.DayView.IDayView_Bindings
        {
            public void Update()
            {
                Update_(dataRoot, NOT_PHASED);
                initialized = true;
            }
            public void StopTracking()
            {
            }
            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }
            public bool SetDataRoot(object newDataRoot)
            {
                if (newDataRoot != null)
                {
                    dataRoot = global::WinRT.CastExtensions.As<global::SeltaVo.ViewModel.MySchedule.VMCalendarItem>(newDataRoot);
                    return true;
                }
                return false;
            }
            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement)
            {
                this.converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);
            }
            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key)
            {
                if (this.localResources is null)
                {
                    this.converterLookupRoot.TryGetTarget(out global::Microsoft.UI.Xaml.FrameworkElement instance);
                    this.localResources = instance.Resources;
                    this.converterLookupRoot = null;
                }
                return (global::Microsoft.UI.Xaml.Data.IValueConverter)(this.localResources.ContainsKey(key) ?  this.localResources[key] : global::Microsoft.UI.Xaml.Application.Current.Resources[key]);
            }
            private void Update_(global::SeltaVo.ViewModel.MySchedule.VMCalendarItem obj, int phase)
            {
                if ( obj != null && (phase & (NOT_PHASED | (1 << 0))) != 0 )
                {
                    Update_ObjectName(obj.ObjectName, phase);
                    Update_CurrentDateText(obj.CurrentDateText, phase);
                    Update_TimeDuration(obj.TimeDuration, phase);
                    Update_ReasonLabel(obj.ReasonLabel, phase);
                    Update_ToTData(obj.ToTData, phase);
                }
            }
            private void Update_ObjectName(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj34, obj, null);
                }
            }
            private void Update_CurrentDateText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj35, obj, null);
                }
            }
            private void Update_TimeDuration(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj36, obj, null);
                }
            }
            private void Update_ReasonLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj37, obj, null);
                }
            }
            private void Update_ToTData(global::SeltaVo.Model.MToT obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj38, (string) LookupConverter("ValueToViewConverter").Convert(obj, typeof(string), "time_off_territory__v.reason__v", null), null);
                }
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IDataTemplateExtension")]
        [global::WinRT.WinRTExposedType(typeof(global::WinRT.VelreVoVtableClasses.SeltaVo_View_Controls_Scheduler_DayView_DayView_obj20_BindingsWinRTTypeDetails))]
        private class DayView_obj39_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::SeltaVo.View.Controls.Scheduler.DayView.IDayView_Bindings
        {
            private global::SeltaVo.ViewModel.MySchedule.VMCalendarItem dataRoot;
            private bool initialized = false;
            private const int NOT_PHASED = (int)-2147483648;
            private const int DATA_CHANGED = (int)0x40000000;
            private global::Microsoft.UI.Xaml.ResourceDictionary localResources;
            private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot;
            private global::System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate> PendingFunctionBindings = new global::System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate>();
            private bool removedDataContextHandler = false;
            private global::System.WeakReference obj39;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj40;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj41;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj42;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj43;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj44;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj45;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj46;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj47;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj48;

            public DayView_obj39_Bindings()
            {
            }
            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                    case 39:
                        this.obj39 = new global::System.WeakReference(global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target));
                        break;
                    case 40:
                        this.obj40 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 41:
                        this.obj41 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 42:
                        this.obj42 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 43:
                        this.obj43 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 44:
                        this.obj44 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 45:
                        this.obj45 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 46:
                        this.obj46 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 47:
                        this.obj47 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 48:
                        this.obj48 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    default:
                        break;
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                return null;
            }
            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (SetDataRoot(args.NewValue))
                {
                    Update();
                }
            }
            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
                return nextPhase;
            }
            public void ResetTemplate()
            {
                Recycle();
            }
            public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                if (phase == 0)
                {
                    nextPhase = -1;
                    SetDataRoot(item);
                    if (!removedDataContextHandler)
                    {
                        removedDataContextHandler = true;
                        global::Microsoft.UI.Xaml.Controls.Grid element39 = (this.obj39.Target as global::Microsoft.UI.Xaml.Controls.Grid);
                        if (element39 != null)
                        {
                            element39.DataContextChanged -= DataContextChangedHandler;
                        }
                    }
                    initialized = true;
                }
                Update_(global::WinRT.CastExtensions.As<global::SeltaVo.ViewModel.MySchedule.VMCalendarItem>(item), 1 << phase);
            }
            public void Recycle()
            {
            }
            public void Initialize()
            {
                if (!initialized)
                {
                    Update();
                }
            }
            public void Update()
            {
                Update_(dataRoot, NOT_PHASED);
                initialized = true;
            }
            public void StopTracking()
            {
            }
            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }
            public bool SetDataRoot(object newDataRoot)
            {
                if (newDataRoot != null)
                {
                    dataRoot = global::WinRT.CastExtensions.As<global::SeltaVo.ViewModel.MySchedule.VMCalendarItem>(newDataRoot);
                    return true;
                }
                return false;
            }
            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement)
            {
                this.converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);
            }
            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key)
            {
                if (this.localResources is null)
                {
                    this.converterLookupRoot.TryGetTarget(out global::Microsoft.UI.Xaml.FrameworkElement instance);
                    this.localResources = instance.Resources;
                    this.converterLookupRoot = null;
                }
                return (global::Microsoft.UI.Xaml.Data.IValueConverter)(this.localResources.ContainsKey(key) ?  this.localResources[key] : global::Microsoft.UI.Xaml.Application.Current.Resources[key]);
            }
            private void Invoke_M_GetTimeDurationString_3786252490(int phase)
            {
                string formatString = " - ";
                string result = dataRoot.GetTimeDurationString(formatString);
        
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj44, result, null);
                }
            }
            private void CompleteUpdate(int phase)
            {
                var swappedBindings = this.PendingFunctionBindings;
                this.PendingFunctionBindings = new global::System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate>();
                foreach(var invoke in swappedBindings.Values)
                {
                    invoke(phase);
                }
            }
            private void Update_(global::SeltaVo.ViewModel.MySchedule.VMCalendarItem obj, int phase)
            {
                if ( obj != null && (phase & (NOT_PHASED | (1 << 0))) != 0 )
                {
                    Update_ObjectName(obj.ObjectName, phase);
                    Update_MedicalEventName(obj.MedicalEventName, phase);
                    Update_MedicalEventData(obj.MedicalEventData, phase);
                    Update_CurrentDateText(obj.CurrentDateText, phase);
                    Update_M_GetTimeDurationString_3786252490(phase);
                    Update_EventTypeLabel(obj.EventTypeLabel, phase);
                    Update_DescriptionLabel(obj.DescriptionLabel, phase);
                    Update_EventDescription(obj.EventDescription, phase);
                }
                CompleteUpdate(phase);
            }
            private void Update_ObjectName(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj40, obj, null);
                }
            }
            private void Update_MedicalEventName(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj41, obj, null);
                }
            }
            private void Update_MedicalEventData(global::SeltaVo.Model.MMedicalEvent obj, int phase)
            {
                if ( obj != null && (phase & (NOT_PHASED | (1 << 0))) != 0 )
                {
                    Update_MedicalEventData_location__v(obj.location__v, phase);
                    Update_MedicalEventData_event_type__v(obj.event_type__v, phase);
                }
            }
            private void Update_MedicalEventData_location__v(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj42, obj, null);
                }
            }
            private void Update_CurrentDateText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj43, obj, null);
                }
            }
            private void Update_M_GetTimeDurationString_3786252490(int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    PendingFunctionBindings["M_GetTimeDurationString_3786252490"] = Invoke_M_GetTimeDurationString_3786252490;
                }
            }
            private void Update_EventTypeLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj45, obj, null);
                }
            }
            private void Update_MedicalEventData_event_type__v(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj46, obj, null);
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj46, (global::Microsoft.UI.Xaml.Visibility) LookupConverter("EmptyToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_DescriptionLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj47, obj, null);
                }
            }
            private void Update_EventDescription(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj48, obj, null);
                }
            }
            private delegate void InvokeFunctionDelegate(int phase);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IDataTemplateExtension")]
        [global::WinRT.WinRTExposedType(typeof(global::WinRT.VelreVoVtableClasses.SeltaVo_View_Controls_Scheduler_DayView_DayView_obj20_BindingsWinRTTypeDetails))]
        private class DayView_obj49_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::SeltaVo.View.Controls.Scheduler.DayView.IDayView_Bindings
        {
            private global::SeltaVo.ViewModel.MySchedule.VMCalendarItem dataRoot;
            private bool initialized = false;
            private const int NOT_PHASED = (int)-2147483648;
            private const int DATA_CHANGED = (int)0x40000000;
            private global::Microsoft.UI.Xaml.ResourceDictionary localResources;
            private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot;
            private bool removedDataContextHandler = false;
            private global::System.WeakReference obj49;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj53;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj54;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj55;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj56;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj57;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj58;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj59;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj60;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj61;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj62;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj63;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj64;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj65;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj66;

            public DayView_obj49_Bindings()
            {
            }
            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                    case 49:
                        this.obj49 = new global::System.WeakReference(global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ScrollViewer>(target));
                        break;
                    case 53:
                        this.obj53 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 54:
                        this.obj54 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 55:
                        this.obj55 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 56:
                        this.obj56 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 57:
                        this.obj57 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 58:
                        this.obj58 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 59:
                        this.obj59 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 60:
                        this.obj60 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 61:
                        this.obj61 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 62:
                        this.obj62 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 63:
                        this.obj63 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 64:
                        this.obj64 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 65:
                        this.obj65 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 66:
                        this.obj66 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    default:
                        break;
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                return null;
            }
            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (SetDataRoot(args.NewValue))
                {
                    Update();
                }
            }
            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
                return nextPhase;
            }
            public void ResetTemplate()
            {
                Recycle();
            }
            public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                if (phase == 0)
                {
                    nextPhase = -1;
                    SetDataRoot(item);
                    if (!removedDataContextHandler)
                    {
                        removedDataContextHandler = true;
                        global::Microsoft.UI.Xaml.Controls.ScrollViewer element49 = (this.obj49.Target as global::Microsoft.UI.Xaml.Controls.ScrollViewer);
                        if (element49 != null)
                        {
                            element49.DataContextChanged -= DataContextChangedHandler;
                        }
                    }
                    initialized = true;
                }
                Update_(global::WinRT.CastExtensions.As<global::SeltaVo.ViewModel.MySchedule.VMCalendarItem>(item), 1 << phase);
            }
            public void Recycle()
            {
            }
            public void Initialize()
            {
                if (!initialized)
                {
                    Update();
                }
            }
            public void Update()
            {
                Update_(dataRoot, NOT_PHASED);
                initialized = true;
            }
            public void StopTracking()
            {
            }
            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }
            public bool SetDataRoot(object newDataRoot)
            {
                if (newDataRoot != null)
                {
                    dataRoot = global::WinRT.CastExtensions.As<global::SeltaVo.ViewModel.MySchedule.VMCalendarItem>(newDataRoot);
                    return true;
                }
                return false;
            }
            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement)
            {
                this.converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);
            }
            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key)
            {
                if (this.localResources is null)
                {
                    this.converterLookupRoot.TryGetTarget(out global::Microsoft.UI.Xaml.FrameworkElement instance);
                    this.localResources = instance.Resources;
                    this.converterLookupRoot = null;
                }
                return (global::Microsoft.UI.Xaml.Data.IValueConverter)(this.localResources.ContainsKey(key) ?  this.localResources[key] : global::Microsoft.UI.Xaml.Application.Current.Resources[key]);
            }
            private void Update_(global::SeltaVo.ViewModel.MySchedule.VMCalendarItem obj, int phase)
            {
                if ( obj != null && (phase & (NOT_PHASED | (1 << 0))) != 0 )
                {
                    Update_AttendeesLabel(obj.AttendeesLabel, phase);
                    Update_CallAndUserAttendeeList(obj.CallAndUserAttendeeList, phase);
                    Update_DetailPriorityLabel(obj.DetailPriorityLabel, phase);
                    Update_CallDetailList(obj.CallDetailList, phase);
                    Update_NotesLabel(obj.NotesLabel, phase);
                    Update_CallPreCallNotes(obj.CallPreCallNotes, phase);
                    Update_CallTypeLabel(obj.CallTypeLabel, phase);
                    Update_DataTypeText(obj.DataTypeText, phase);
                    Update_DateText(obj.DateText, phase);
                    Update_TimeDuration(obj.TimeDuration, phase);
                    Update_CallAddressSingleLine(obj.CallAddressSingleLine, phase);
                    Update_CallLocation(obj.CallLocation, phase);
                    Update_IsCallIndividualWithLocation(obj.IsCallIndividualWithLocation, phase);
                    Update_Title(obj.Title, phase);
                    Update_PreferredOrPrimaryParentAccount(obj.PreferredOrPrimaryParentAccount, phase);
                }
            }
            private void Update_AttendeesLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj53, obj, null);
                }
            }
            private void Update_CallAndUserAttendeeList(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj54, obj, null);
                }
            }
            private void Update_DetailPriorityLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj55, obj, null);
                }
            }
            private void Update_CallDetailList(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj56, obj, null);
                }
            }
            private void Update_NotesLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj57, obj, null);
                }
            }
            private void Update_CallPreCallNotes(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj58, obj, null);
                }
            }
            private void Update_CallTypeLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj59, obj, null);
                }
            }
            private void Update_DataTypeText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj60, obj, null);
                }
            }
            private void Update_DateText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj61, obj, null);
                }
            }
            private void Update_TimeDuration(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj62, obj, null);
                }
            }
            private void Update_CallAddressSingleLine(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj63, obj, null);
                }
            }
            private void Update_CallLocation(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj64, obj, null);
                }
            }
            private void Update_IsCallIndividualWithLocation(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj64, (global::Microsoft.UI.Xaml.Visibility) LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Title(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj65, obj, null);
                }
            }
            private void Update_PreferredOrPrimaryParentAccount(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj66, obj, null);
                    global::SeltaVo.View.Controls.Scheduler.DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj66, (global::Microsoft.UI.Xaml.Visibility) LookupConverter("EmptyToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IDataTemplateExtension")]
        [global::WinRT.WinRTExposedType(typeof(global::WinRT.VelreVoVtableClasses.SeltaVo_View_Controls_Scheduler_DayView_DayView_obj20_BindingsWinRTTypeDetails))]
        private partial class DayView_obj68_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::SeltaVo.View.Controls.Scheduler.DayView.IDayView_Bindings
        {
            private global::SeltaVo.ViewModel.MySchedule.VMCalendarItem dataRoot;
            private bool initialized = false;
            private const int NOT_PHASED = (int)-2147483648;
            private const int DATA_CHANGED = (int)0x40000000;
            private bool removedDataContextHandler = false;
            private global::System.WeakReference obj68;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj72;

            public DayView_obj68_Bindings()
            {
            }
            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                    case 68:
                        this.obj68 = new global::System.WeakReference(global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target));
                        break;
                    case 72:
                        this.obj72 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    default:
                        break;
                }
            }
        }
    };
}
