namespace SeltaVo.View.Controls.Scheduler;

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Navigation;
using Storyboard = Microsoft.UI.Xaml.Media.Animation.Storyboard;
using Windows.UI;
using SeltaVo.ViewModel.MySchedule;
using MelneDor.Common.Wrappers;

/// <summary>
/// DayView view.
/// </summary>
public sealed partial class DayView : Microsoft.UI.Xaml.Controls.UserControl, Microsoft.UI.Xaml.Markup.IComponentConnector
{
    /// <summary>
    /// DayView_obj87_Bindings.
    /// </summary>
    private partial class DayView_obj87_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, IDayView_Bindings
    {
        /// <summary>
        /// Connect
        /// </summary>
        public void Connect(int connectionId, object target)
        {
            // Each connection id names one element of the item template, and only ids listed here
            // are stored or wired; any other id is ignored without error.
            switch (connectionId)
            {
            case 87:
                // The root Grid is held weakly so this object does not keep the template root
                // alive; ProcessBindings reads it back only to detach the DataContextChanged
                // handler.
                this.obj87 = new global::System.WeakReference(WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target));
                break;
                case 89:
                    this.obj89 = (global::Microsoft.UI.Xaml.Controls.TextBlock)WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                break;
                case 90:
                    this.obj90 = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                // The handler reads dataRoot when clicked, not when wired, so a recycled container
                // acts on whichever item it currently shows. The null check covers clicks before
                // any item is assigned.
                this.obj90Click = (global::Microsoft.UI.Xaml.RoutedEventHandler)((object p0, Microsoft.UI.Xaml.RoutedEventArgs p1) =>
                {
                    if ((dataRoot) != null)
                    {
                        dataRoot.OpenCallInEdit();
                    }
                });
                // The handler is also kept in obj90Click, so the same delegate instance stays
                // available after wiring.
                global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target).Click += this.obj90Click;
                break;
                case 91:
                    this.obj91 = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                this.obj91Click = (global::Microsoft.UI.Xaml.RoutedEventHandler)((object p0, Microsoft.UI.Xaml.RoutedEventArgs p1) =>
                {
                    if ((dataRoot) != null)
                    {
                        dataRoot.ViewCall();
                    }
                });
                global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target).Click += this.obj91Click;
                break;
                case 92:
                    this.obj92 = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                this.obj92Click = (global::Microsoft.UI.Xaml.RoutedEventHandler)((object p0, Microsoft.UI.Xaml.RoutedEventArgs p1) =>
                {
                    if ((dataRoot) != null)
                    {
                        dataRoot.OpenAccount();
                    }
                });
                global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target).Click += this.obj92Click;
                break;
                case 93:
                    // This item gets text and visibility from the bindings but has no Click
                    // handler, so clicking it calls nothing on the item.
                    this.obj93 = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                break;
                case 94:
                    this.obj94 = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                // The label and visibility come from the medical-event properties, but the click
                // calls OpenAccount, the same as obj92.
                this.obj94Click = (global::Microsoft.UI.Xaml.RoutedEventHandler)((object p0, Microsoft.UI.Xaml.RoutedEventArgs p1) =>
                {
                    if ((dataRoot) != null)
                    {
                        dataRoot.OpenAccount();
                    }
                });
                global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target).Click += this.obj94Click;
                break;
                case 95:
                    this.obj95 = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                this.obj95Click = (global::Microsoft.UI.Xaml.RoutedEventHandler)((object p0, Microsoft.UI.Xaml.RoutedEventArgs p1) =>
                {
                    if ((dataRoot) != null)
                    {
                        dataRoot.ViewMultiChannelCalendar();
                    }
                });
                global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target).Click += this.obj95Click;
                break;
                case 96:
                    this.obj96 = (global::Microsoft.UI.Xaml.Controls.Grid)WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                break;
                case 97:
                    this.obj97 = (global::Microsoft.UI.Xaml.Controls.ListView)WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                break;
                case 98:
                    this.obj98 = (global::Microsoft.UI.Xaml.Controls.TextBlock)WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                break;
                case 99:
                    this.obj99 = (global::Microsoft.UI.Xaml.Controls.Image)WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
                break;
                case 118:
                    this.obj118 = (global::Microsoft.UI.Xaml.Controls.TextBlock)WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                break;
                case 119:
                    this.obj119 = (global::Microsoft.UI.Xaml.Controls.TextBlock)WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                break;
                case 120:
                    this.obj120 = (global::Microsoft.UI.Xaml.Controls.TextBlock)WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                break;
                case 121:
                    this.obj121 = (global::Microsoft.UI.Xaml.Controls.Button)WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                break;
                }
            }

            /// <summary>
            /// GetBindingConnector(int connectionId, object target)
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                // Always null: no element in this template has its own binding connector.
                global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;

                return returnValue;
            }
            /// <summary>
            /// DataContextChangedHandler
            /// </summary>
            public void DataContextChangedHandler(Microsoft.UI.Xaml.FrameworkElement sender, Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                // A null DataContext is ignored and the last item keeps showing; only a non-null
                // value triggers a full refresh.
                if (this.SetDataRoot(args.NewValue))
                {
                    this.Update();
                }
            }

            /// <summary>
            /// Returns -1, which asks the list for no further phase; every value is applied in
            /// phase 0.
            /// </summary>
            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                this.ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
                return nextPhase;
            }

            public void ResetTemplate()
            {
                this.Recycle();
            }

            /// <summary>
            /// The phase number becomes a single bit for Update_. Phase 0 gives 1 &lt;&lt; 0 = 1,
            /// which matches every check below. Phase 1 gives 2, which no check tests, so a later
            /// phase would set nothing.
            /// </summary>
            public void ProcessBindings(object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                if (phase == 0)
                {
                    nextPhase = -1;
                    // In a list container the item comes from ContainerContentChanging, not from
                    // DataContext, so the item must be stored before the update below.
                    this.SetDataRoot(item);
                    // The DataContextChanged handler is detached only once, on the first phase-0
                    // call. After that only ProcessBindings drives updates, so a DataContext
                    // change alone would not replace the item already shown.
                    if (!this.removedDataContextHandler)
                    {
                        this.removedDataContextHandler = true;
                        // If the weakly held root has already been collected, detaching is
                        // skipped. The flag is still set, so detaching is never tried again.
                        global::Microsoft.UI.Xaml.Controls.Grid rootElement = this.obj87.Target as global::Microsoft.UI.Xaml.Controls.Grid;
                        if (rootElement != null)
                        {
                            rootElement.DataContextChanged -= this.DataContextChangedHandler;
                        }
                    }
                    // Marks the values as applied, so a later Initialize does not run a second
                    // full update.
                    this.initialized = true;
                }
                this.Update_(WinRT.CastExtensions.As<global::SeltaVo.ViewModel.MySchedule.VMCalendarItem>(item), 1 << phase);
            }

            public void Recycle()
            {
                // Drops the PropertyChanged subscriptions on the item and its CallData, so a
                // recycled container no longer reacts to the item it used to show.
                this.bindingsTracking.ReleaseAllListeners();
            }

            public void Initialize()
            {
                // Runs the full update only if neither Update nor phase-0 processing has already
                // run.
                if (!this.initialized)
                {
                    this.Update();
                }
            }

            public void Update()
            {
                // NOT_PHASED (bit 31) matches every check in Update_, so all properties are
                // applied in one pass.
                this.Update_(this.dataRoot, NOT_PHASED);
                this.initialized = true;
            }

            public void StopTracking()
            {
                // Besides dropping the listeners, this clears the initialized flag, so the next
                // Initialize applies every value again.
                this.bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                // This template has no elements that load on demand, so any call here is an error.
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            public bool SetDataRoot(object newDataRoot)
            {
                // Listeners are released before the new item is stored. Without this, the old
                // item's PropertyChanged events would keep updating this container.
                this.bindingsTracking.ReleaseAllListeners();
                // For null, the old dataRoot stays in place but is no longer listened to; false
                // tells the caller to skip the update.
                if (newDataRoot != null)
                {
                    this.dataRoot = WinRT.CastExtensions.As<global::SeltaVo.ViewModel.MySchedule.VMCalendarItem>(newDataRoot);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Must be called before the first LookupConverter call, because that call reads this
            /// reference once and then clears it.
            /// </summary>
            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement)
            {
                this.converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);
            }

            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key)
            {
                // Resources are read from the root once and cached; later lookups no longer need
                // the root. The root must still be alive on that first lookup.
                if (this.localResources == null)
                {
                    global::Microsoft.UI.Xaml.FrameworkElement rootElement;
                    this.converterLookupRoot.TryGetTarget(out rootElement);
                    this.localResources = rootElement.Resources;
                    this.converterLookupRoot = null;
                }
                // The template root's own resources win; only keys it lacks are taken from the
                // application resources. The cast requires the entry to be an IValueConverter.
                return (global::Microsoft.UI.Xaml.Data.IValueConverter)(this.localResources.ContainsKey(key) ? this.localResources[key] : global::Microsoft.UI.Xaml.Application.Current.Resources[key]);
            }

            private void Update_(global::SeltaVo.ViewModel.MySchedule.VMCalendarItem obj, int phase)
            {
                // Listeners are moved to obj before the null check, so a null item also unhooks
                // the previous one.
                this.bindingsTracking.UpdateChildListeners_(obj);
                if (obj != null)
                {
                    // Static values are applied only on a full update (bit 31) or phase 0 (bit 0).
                    // A property-change pass uses bit 30 and skips them.
                    if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                    {
                        this.Update_DataTypeText(obj.DataTypeText, phase);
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
                    // Only CallData and CallAddressSingleLine also accept DATA_CHANGED, because
                    // they are the only item properties whose change notifications are tracked.
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        // Goes before its child value so the CallData listener points at the
                        // current call before child_account_id__v is read.
                        this.Update_CallData(obj.CallData, phase);
                    }
                    if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                    {
                        this.Update_CallDetailsTileList(obj.CallDetailsTileList, phase);
                        this.Update_TimeDuration(obj.TimeDuration, phase);
                        this.Update_HasError(obj.HasError, phase);
                    }
                    if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        this.Update_CallAddressSingleLine(obj.CallAddressSingleLine, phase);
                    }
                    if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                    {
                        this.Update_CallLocation(obj.CallLocation, phase);
                        this.Update_TitleWithParent(obj.TitleWithParent, phase);
                        this.Update_CallAttendeeCount(obj.CallAttendeeCount, phase);
                        this.Update_HasCallAttendeesAndEnableAttendeeDisplay(obj.HasCallAttendeesAndEnableAttendeeDisplay, phase);
                    }
                }
            }

            private void Update_DataTypeText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj89, obj, null);
                }
            }

            private void Update_EditCallReportButtonLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Text(this.obj90, obj, null);
                }
            }

            private void Update_IsAllowedEditCall(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    // Edit and View share one flag in opposite senses: when editing is allowed the
                    // edit item shows and the view item hides, and the reverse.
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj90, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj91, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("InvertedBooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }

            private void Update_ViewCallButtonLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Text(this.obj91, obj, null);
                }
            }

            private void Update_ViewAccountDetailButtonLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Text(this.obj92, obj, null);
                }
            }

            private void Update_IsViewCallAccountDetailButtonVisible(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj92, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }

            private void Update_DeleteButtonLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Text(this.obj93, obj, null);
                }
            }

            private void Update_IsAllowedDelete(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj93, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }

            private void Update_ViewMEButtonLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Text(this.obj94, obj, null);
                }
            }

            private void Update_IsViewMedicalEventButtonVisible(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj94, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }

            private void Update_ViewAccountCalendarButtonLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Text(this.obj95, obj, null);
                }
            }

            private void Update_CallData(global::SeltaVo.Model.MCall obj, int phase)
            {
                // The listener is moved to the new call even when it is null, so a replaced call
                // stops sending updates here.
                this.bindingsTracking.UpdateChildListeners_CallData(obj);
                // With no call, the account-dependent grid keeps its previous visibility.
                if (obj != null && (phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    this.Update_CallData_child_account_id__v(obj.child_account_id__v, phase);
                }
            }

            private void Update_CallData_child_account_id__v(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    // The converter key here is "EmptyToVisibility", not the
                    // "EmptyToVisibilityConverter" used elsewhere; both keys must exist in one of
                    // the two resource scopes.
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj96, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("EmptyToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }

            private void Update_CallDetailsTileList(global::System.Collections.Generic.List<string> obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj97, obj, null);
                }
            }

            private void Update_TimeDuration(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj98, obj, null);
                }
            }

            private void Update_HasError(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj99, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }

            private void Update_CallAddressSingleLine(string obj, int phase)
            {
                // On a property change both the visibility and the text follow the new address.
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj118, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("EmptyToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj118, obj, null);
                }
            }

            private void Update_CallLocation(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    // Text and visibility come from the same value, but only on a full update or
                    // phase 0; later changes to CallLocation are not tracked.
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj119, obj, null);
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj119, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("EmptyToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }

            private void Update_TitleWithParent(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj120, obj, null);
                }
            }

            private void Update_CallAttendeeCount(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    // The attendee count goes in as the button content, not as its text.
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj121, obj, null);
                }
            }

            private void Update_HasCallAttendeesAndEnableAttendeeDisplay(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    DayView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj121, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private class DayView_obj87_BindingsTracking
            {
                /// <summary>
                /// Weak, so subscriptions made by the tracker do not keep the bindings object
                /// alive.
                /// </summary>
                private global::System.WeakReference<DayView_obj87_Bindings> weakRefToBindingObj;
                /// <summary>
                /// Remembers the call being listened to, so the same call is never subscribed twice
                /// and the old one can be unsubscribed.
                /// </summary>
                private SeltaVo.Model.MCall cache_CallData = null;
                public DayView_obj87_BindingsTracking(DayView_obj87_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<DayView_obj87_Bindings>(obj);
                }

                public DayView_obj87_Bindings TryGetBindingObject()
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.DayView_obj87_Bindings bindingObject = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObject);
                        // Once the bindings object is collected, the reference is dropped and
                        // every subscription is removed, so later events end here.
                        if (bindingObject == null)
                        {
                            weakRefToBindingObj = null;
                            ReleaseAllListeners();
                        }
                    }
                    return bindingObject;
                }

                public void ReleaseAllListeners()
                {
                    this.UpdateChildListeners_(null);
                    this.UpdateChildListeners_CallData(null);
                }

                public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.DayView_obj87_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        string property = e.PropertyName;
                        global::SeltaVo.ViewModel.MySchedule.VMCalendarItem obj = sender as global::SeltaVo.ViewModel.MySchedule.VMCalendarItem;
                        // A null or empty property name means all properties changed, so both
                        // tracked values are applied again.
                        if (string.IsNullOrEmpty(property))
                        {
                            if (obj != null)
                            {
                                // DATA_CHANGED (bit 30) passes only the checks that name it, so
                                // static labels and flags are not touched.
                                bindings.Update_CallData(obj.CallData, DATA_CHANGED);
                                bindings.Update_CallAddressSingleLine(obj.CallAddressSingleLine, DATA_CHANGED);
                            }
                        }
                        else
                        {
                            switch (property)
                            {
                                case "CallData":
                                    if (obj != null)
                                    {
                                        bindings.Update_CallData(obj.CallData, DATA_CHANGED);
                                    }
                                    break;
                                case "CallAddressSingleLine":
                                    if (obj != null)
                                    {
                                        bindings.Update_CallAddressSingleLine(obj.CallAddressSingleLine, DATA_CHANGED);
                                    }
                                    break;
                                // Changes to any other property are ignored; those values only
                                // refresh through a full update or phase 0.
                                default:
                                    break;
                            }
                        }
                    }
                }

                public void UpdateChildListeners_(global::SeltaVo.ViewModel.MySchedule.VMCalendarItem obj)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.DayView_obj87_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        // The old item is unsubscribed before a new one is stored, so no item
                        // keeps two live handlers on this tracker.
                        if ((bindings.dataRoot) != null)
                        {
                            ((INotifyPropertyChanged)bindings.dataRoot).PropertyChanged -= this.PropertyChanged_;
                        }
                        // For a null item dataRoot keeps its old value but has no listener, which
                        // is how ReleaseAllListeners works.
                        if (obj != null)
                        {
                            bindings.dataRoot = obj;
                            ((INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_;
                        }
                    }
                }

                public void PropertyChanged_CallData(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    global::SeltaVo.View.Controls.Scheduler.DayView.DayView_obj87_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        string property = e.PropertyName;
                        global::SeltaVo.Model.MCall obj = sender as global::SeltaVo.Model.MCall;
                        if (string.IsNullOrEmpty(property))
                        {
                            if (obj != null)
                            {
                                bindings.Update_CallData_child_account_id__v(obj.child_account_id__v, DATA_CHANGED);
                            }
                        }
                        else
                        {
                            switch (property)
                            {
                                case "child_account_id__v":
                                    if (obj != null)
                                    {
                                        bindings.Update_CallData_child_account_id__v(obj.child_account_id__v, DATA_CHANGED);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

                public void UpdateChildListeners_CallData(global::SeltaVo.Model.MCall obj)
                {
                    // Reassigning the same call is a no-op, so repeated updates never add a
                    // duplicate handler.
                    if (obj != cache_CallData)
                    {
                        if (cache_CallData != null)
                        {
                            ((INotifyPropertyChanged)cache_CallData).PropertyChanged -= this.PropertyChanged_CallData;
                            // Cleared right after unsubscribing, so a following null keeps the
                            // state consistent.
                            cache_CallData = null;
                        }
                        if (obj != null)
                        {
                            cache_CallData = obj;
                            ((INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_CallData;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// DayView_obj128_Bindings.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IDataTemplateExtension")]
        [global::WinRT.WinRTExposedType(typeof(global::WinRT.VelreVoVtableClasses.SeltaVo_View_Controls_Scheduler_DayView_DayView_obj20_BindingsWinRTTypeDetails))]
        private partial class DayView_obj128_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, IDayView_Bindings
        {
            /// <summary>
            /// This second template also displays a VMCalendarItem; its buttons open the calendar
            /// and the medical event.
            /// </summary>
            private global::SeltaVo.ViewModel.MySchedule.VMCalendarItem dataRoot;
            private bool initialized = false;
            /// <summary>
            /// Bit 31: a full update that passes every phase check.
            /// </summary>
            private const int NOT_PHASED = (1 << 31);
            /// <summary>
            /// Bit 30: marks updates caused by a property change.
            /// </summary>
            private const int DATA_CHANGED = (1 << 30);
            private global::Microsoft.UI.Xaml.ResourceDictionary localResources;
            private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot;
            private bool removedDataContextHandler = false;

            /// <summary>
            /// Held weakly for the same reason as obj87: only needed once, to detach
            /// DataContextChanged.
            /// </summary>
            private global::System.WeakReference obj128;
            private global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton obj129;
            private global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton obj130;
            private global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton obj132;
            private global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton obj133;
            private global::Microsoft.UI.Xaml.RoutedEventHandler obj129Click;
            private global::Microsoft.UI.Xaml.RoutedEventHandler obj132Click;
            private global::Microsoft.UI.Xaml.RoutedEventHandler obj133Click;

        /// <summary>
        /// Connect
        /// </summary>
        public void Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 128:
                this.obj128 = new global::System.WeakReference(WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target));
                break;
                case 129:
                    this.obj129 = (global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)WinRT.CastExtensions.As<global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton>(target);
                this.obj129Click = (global::Microsoft.UI.Xaml.RoutedEventHandler)((object p0, Microsoft.UI.Xaml.RoutedEventArgs p1) =>
                {
                    // Read at click time, so the button always acts on the current item; does
                    // nothing before an item is set.
                    if ((dataRoot) != null)
                    {
                        dataRoot.ViewMultiChannelCalendar();
                    }
                });
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)global::WinRT.CastExtensions.As<global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton>(target)).Click += this.obj129Click;
                break;
                case 130:
                    this.obj130 = (global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)WinRT.CastExtensions.As<global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton>(target);
                break;
                case 132:
                    this.obj132 = (global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)WinRT.CastExtensions.As<global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton>(target);
                this.obj132Click = (global::Microsoft.UI.Xaml.RoutedEventHandler)((object p0, Microsoft.UI.Xaml.RoutedEventArgs p1) =>
                {
                    if ((dataRoot) != null)
                    {
                        dataRoot.OpenMedicalEventInView();
                    }
                });
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)global::WinRT.CastExtensions.As<global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton>(target)).Click += this.obj132Click;
                break;
                case 133:
                    this.obj133 = (global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)WinRT.CastExtensions.As<global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton>(target);
                this.obj133Click = (global::Microsoft.UI.Xaml.RoutedEventHandler)((object p0, Microsoft.UI.Xaml.RoutedEventArgs p1) =>
                {
                    if ((dataRoot) != null)
                    {
                        dataRoot.OpenMedicalEventUserAccount();
                    }
                });
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)global::WinRT.CastExtensions.As<global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton>(target)).Click += this.obj133Click;
                break;
                }
            }

            /// <summary>
            /// GetBindingConnector(int connectionId, object target)
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                // Always null: no element in this template has its own binding connector.
                global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;

                return returnValue;
            }

            /// <summary>
            /// DataContextChangedHandler
            /// </summary>
            public void DataContextChangedHandler(Microsoft.UI.Xaml.FrameworkElement sender, Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (this.SetDataRoot(args.NewValue))
                {
                    this.Update();
                }
            }

            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                this.ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
                return nextPhase;
            }

            public void ResetTemplate()
            {
                this.Recycle();
            }

            public void ProcessBindings(object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                if (phase == 0)
                {
                    nextPhase = -1;
                    // Unlike obj87, this template subscribes to no change events, so storing the
                    // item is all that is needed before the update.
                    this.SetDataRoot(item);
                    if (!this.removedDataContextHandler)
                    {
                        this.removedDataContextHandler = true;
                        global::Microsoft.UI.Xaml.Controls.StackPanel rootElement = this.obj128.Target as global::Microsoft.UI.Xaml.Controls.StackPanel;
                        if (rootElement != null)
                        {
                            rootElement.DataContextChanged -= this.DataContextChangedHandler;
                        }
                    }
                    this.initialized = true;
                }
                this.Update_(WinRT.CastExtensions.As<global::SeltaVo.ViewModel.MySchedule.VMCalendarItem>(item), 1 << phase);
            }

            /// <summary>
            /// Empty because this template holds no change subscriptions to release.
            /// </summary>
            public void Recycle()
            {
            }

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
            /// Empty: there are no listeners to release. The initialized flag is left set, so
            /// Initialize after this does nothing.
            /// </summary>
            public void StopTracking()
            {
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            public bool SetDataRoot(object newDataRoot)
            {
                // Null keeps the previous item and returns false, so the caller skips the update.
                if (newDataRoot != null)
                {
                    this.dataRoot = WinRT.CastExtensions.As<global::SeltaVo.ViewModel.MySchedule.VMCalendarItem>(newDataRoot);
                    return true;
                }
                return false;
            }

            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement)
            {
                this.converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);
            }

            /// <summary>
            /// Same lookup rule as the other template: template-root resources first, then
            /// application resources, with the root read only once.
            /// </summary>
            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key)
            {
                if (this.localResources == null)
                {
                    global::Microsoft.UI.Xaml.FrameworkElement rootElement;
                    this.converterLookupRoot.TryGetTarget(out rootElement);
                    this.localResources = rootElement.Resources;
                    this.converterLookupRoot = null;
                }
                return (global::Microsoft.UI.Xaml.Data.IValueConverter)(this.localResources.ContainsKey(key) ? this.localResources[key] : global::Microsoft.UI.Xaml.Application.Current.Resources[key]);
            }
        }
}
