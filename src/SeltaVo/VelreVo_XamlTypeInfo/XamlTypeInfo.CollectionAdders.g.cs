#pragma warning disable 169
#pragma warning disable 414
#pragma warning disable 649
#pragma warning disable 1998

#nullable enable
namespace SeltaVo.VelreVo_XamlTypeInfo
{
    partial class XamlTypeInfoProvider
    {

    private void StaticInitializer_1416_VWarning()
    {
        global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.VWarning).TypeHandle);
    }
    private void StaticInitializer_1417_VMWarning()
    {
        global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.VMWarning).TypeHandle);
    }
    private void StaticInitializer_1418_TreeViewNode()
    {
        global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode).TypeHandle);
    }
    private void StaticInitializer_1419_IList()
    {
        global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>).TypeHandle);
    }
    private void VectorAdd_72_BehaviorCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.DependencyObject>)instance;
        var newItem = (global::Microsoft.UI.Xaml.DependencyObject)item;
        collection.Add(newItem);
    }
    private void VectorAdd_77_ActionCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.DependencyObject>)instance;
        var newItem = (global::Microsoft.UI.Xaml.DependencyObject)item;
        collection.Add(newItem);
    }
    private void VectorAdd_118_ObservableCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>)instance;
        var newItem = (global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)item;
        collection.Add(newItem);
    }
    private void VectorAdd_119_Collection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>)instance;
        var newItem = (global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)item;
        collection.Add(newItem);
    }
    private void VectorAdd_124_ObservableCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Style>)instance;
        var newItem = (global::Microsoft.UI.Xaml.Style)item;
        collection.Add(newItem);
    }
    private void VectorAdd_125_Collection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Style>)instance;
        var newItem = (global::Microsoft.UI.Xaml.Style)item;
        collection.Add(newItem);
    }
    private void VectorAdd_266_ObservableCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<double>)instance;
        var newItem = (double)item;
        collection.Add(newItem);
    }
    private void VectorAdd_267_Collection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<double>)instance;
        var newItem = (double)item;
        collection.Add(newItem);
    }
    private void VectorAdd_272_ObservableCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.View.Controls.AccountOverview.SectionNavigatorIndicator>)instance;
        var newItem = (global::SeltaVo.View.Controls.AccountOverview.SectionNavigatorIndicator)item;
        collection.Add(newItem);
    }
    private void VectorAdd_273_Collection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.View.Controls.AccountOverview.SectionNavigatorIndicator>)instance;
        var newItem = (global::SeltaVo.View.Controls.AccountOverview.SectionNavigatorIndicator)item;
        collection.Add(newItem);
    }
    private void VectorAdd_361_IList(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.Call.VMCallEntity>)instance;
        var newItem = (global::SeltaVo.ViewModel.Call.VMCallEntity)item;
        collection.Add(newItem);
    }
    private void VectorAdd_369_List(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.Model.MAddress>)instance;
        var newItem = (global::SeltaVo.Model.MAddress)item;
        collection.Add(newItem);
    }
    private void MapAdd_370_ObservableDictionary(object instance, object key, object item)
    {
        var collection = (global::System.Collections.Generic.IDictionary<string, object>)instance;
        var newKey = (string)key;
        var newItem = item;
        collection.Add(newKey, newItem);
    }
    private void MapAdd_371_IDictionary(object instance, object key, object item)
    {
        var collection = (global::System.Collections.Generic.IDictionary<string, global::SeltaVo.Model.SObject>)instance;
        var newKey = (string)key;
        var newItem = (global::SeltaVo.Model.SObject)item;
        collection.Add(newKey, newItem);
    }
    private void MapAdd_372_IDictionary(object instance, object key, object item)
    {
        var collection = (global::System.Collections.Generic.IDictionary<string, global::System.Collections.Generic.List<global::SeltaVo.Model.SObject>>)instance;
        var newKey = (string)key;
        var newItem = (global::System.Collections.Generic.List<global::SeltaVo.Model.SObject>)item;
        collection.Add(newKey, newItem);
    }
    private void VectorAdd_373_List(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.Model.SObject>)instance;
        var newItem = (global::SeltaVo.Model.SObject)item;
        collection.Add(newItem);
    }
    private void VectorAdd_374_HashSet(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<string>)instance;
        var newItem = (string)item;
        collection.Add(newItem);
    }
    private void VectorAdd_375_BatchObservableCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.Model.MAddress>)instance;
        var newItem = (global::SeltaVo.Model.MAddress)item;
        collection.Add(newItem);
    }
    private void VectorAdd_376_ObservableCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.Model.MAddress>)instance;
        var newItem = (global::SeltaVo.Model.MAddress)item;
        collection.Add(newItem);
    }
    private void VectorAdd_377_Collection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.Model.MAddress>)instance;
        var newItem = (global::SeltaVo.Model.MAddress)item;
        collection.Add(newItem);
    }
    private void VectorAdd_378_ISet(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<string>)instance;
        var newItem = (string)item;
        collection.Add(newItem);
    }
    private void VectorAdd_382_ObservableCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<string>)instance;
        var newItem = (string)item;
        collection.Add(newItem);
    }
    private void VectorAdd_383_Collection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<string>)instance;
        var newItem = (string)item;
        collection.Add(newItem);
    }
    private void VectorAdd_384_ObservableCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.Call.CallDetail>)instance;
        var newItem = (global::SeltaVo.ViewModel.Call.CallDetail)item;
        collection.Add(newItem);
    }
    private void VectorAdd_385_Collection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.Call.CallDetail>)instance;
        var newItem = (global::SeltaVo.ViewModel.Call.CallDetail)item;
        collection.Add(newItem);
    }
    private void VectorAdd_389_ObservableCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.Call.CallKeyMessage>)instance;
        var newItem = (global::SeltaVo.ViewModel.Call.CallKeyMessage)item;
        collection.Add(newItem);
    }
    private void VectorAdd_390_Collection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.Call.CallKeyMessage>)instance;
        var newItem = (global::SeltaVo.ViewModel.Call.CallKeyMessage)item;
        collection.Add(newItem);
    }
    private void VectorAdd_397_List(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::Metadata.SeltaVo.Metadata.VaultObject.PicklistEntry>)instance;
        var newItem = (global::Metadata.SeltaVo.Metadata.VaultObject.PicklistEntry)item;
        collection.Add(newItem);
    }
    private void VectorAdd_400_ObservableCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.Model.MCallObjective>)instance;
        var newItem = (global::SeltaVo.Model.MCallObjective)item;
        collection.Add(newItem);
    }
    private void VectorAdd_401_Collection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.Model.MCallObjective>)instance;
        var newItem = (global::SeltaVo.Model.MCallObjective)item;
        collection.Add(newItem);
    }
    private void VectorAdd_403_ObservableCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.Model.MCallClickstream>)instance;
        var newItem = (global::SeltaVo.Model.MCallClickstream)item;
        collection.Add(newItem);
    }
    private void VectorAdd_404_Collection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.Model.MCallClickstream>)instance;
        var newItem = (global::SeltaVo.Model.MCallClickstream)item;
        collection.Add(newItem);
    }
    private void VectorAdd_406_ObservableCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.Call.CallSample>)instance;
        var newItem = (global::SeltaVo.ViewModel.Call.CallSample)item;
        collection.Add(newItem);
    }
    private void VectorAdd_407_Collection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.Call.CallSample>)instance;
        var newItem = (global::SeltaVo.ViewModel.Call.CallSample)item;
        collection.Add(newItem);
    }
    private void VectorAdd_416_ObservableCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.Call.SampleItem>)instance;
        var newItem = (global::SeltaVo.ViewModel.Call.SampleItem)item;
        collection.Add(newItem);
    }
    private void VectorAdd_417_Collection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.Call.SampleItem>)instance;
        var newItem = (global::SeltaVo.ViewModel.Call.SampleItem)item;
        collection.Add(newItem);
    }
    private void VectorAdd_420_IList(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.Model.MAccount>)instance;
        var newItem = (global::SeltaVo.Model.MAccount)item;
        collection.Add(newItem);
    }
    private void VectorAdd_425_List(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.Model.MObjectType>)instance;
        var newItem = (global::SeltaVo.Model.MObjectType)item;
        collection.Add(newItem);
    }
    private void VectorAdd_449_List(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.Model.MAccount>)instance;
        var newItem = (global::SeltaVo.Model.MAccount)item;
        collection.Add(newItem);
    }
    private void VectorAdd_450_List(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.Call.VMAccountLookup>)instance;
        var newItem = (global::SeltaVo.ViewModel.Call.VMAccountLookup)item;
        collection.Add(newItem);
    }
    private void VectorAdd_559_ObservableCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.Email.RecipientInfo>)instance;
        var newItem = (global::SeltaVo.ViewModel.Email.RecipientInfo)item;
        collection.Add(newItem);
    }
    private void VectorAdd_560_Collection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.Email.RecipientInfo>)instance;
        var newItem = (global::SeltaVo.ViewModel.Email.RecipientInfo)item;
        collection.Add(newItem);
    }
    private void VectorAdd_582_List(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::MelneDor.Common.Applications.Services.ShortLinkResult>)instance;
        var newItem = (global::MelneDor.Common.Applications.Services.ShortLinkResult)item;
        collection.Add(newItem);
    }
    private void VectorAdd_587_IList(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::MelneDor.Common.Applications.Models.LogicalKeyMessage>)instance;
        var newItem = (global::MelneDor.Common.Applications.Models.LogicalKeyMessage)item;
        collection.Add(newItem);
    }
    private void VectorAdd_590_List(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<string>)instance;
        var newItem = (string)item;
        collection.Add(newItem);
    }
    private void MapAdd_591_IDictionary(object instance, object key, object item)
    {
        var collection = (global::System.Collections.Generic.IDictionary<string, string>)instance;
        var newKey = (string)key;
        var newItem = (string)item;
        collection.Add(newKey, newItem);
    }
    private void VectorAdd_592_List(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.Model.MProduct>)instance;
        var newItem = (global::SeltaVo.Model.MProduct)item;
        collection.Add(newItem);
    }
    private void VectorAdd_593_List(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.Model.SampleQuantity>)instance;
        var newItem = (global::SeltaVo.Model.SampleQuantity)item;
        collection.Add(newItem);
    }
    private void VectorAdd_625_ObservableCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::Tortenex.CrmDesktop.Common.Models.Visuals.TortenexPicklistEntry>)instance;
        var newItem = (global::Tortenex.CrmDesktop.Common.Models.Visuals.TortenexPicklistEntry)item;
        collection.Add(newItem);
    }
    private void VectorAdd_626_Collection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::Tortenex.CrmDesktop.Common.Models.Visuals.TortenexPicklistEntry>)instance;
        var newItem = (global::Tortenex.CrmDesktop.Common.Models.Visuals.TortenexPicklistEntry)item;
        collection.Add(newItem);
    }
    private void VectorAdd_631_List(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.View.Controls.ExtField>)instance;
        var newItem = (global::SeltaVo.View.Controls.ExtField)item;
        collection.Add(newItem);
    }
    private void VectorAdd_773_ObservableCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.MySchedule.SchedulerSidebar.VMSchedulerSidebarBookmark>)instance;
        var newItem = (global::SeltaVo.ViewModel.MySchedule.SchedulerSidebar.VMSchedulerSidebarBookmark)item;
        collection.Add(newItem);
    }
    private void VectorAdd_774_Collection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.MySchedule.SchedulerSidebar.VMSchedulerSidebarBookmark>)instance;
        var newItem = (global::SeltaVo.ViewModel.MySchedule.SchedulerSidebar.VMSchedulerSidebarBookmark)item;
        collection.Add(newItem);
    }
    private void VectorAdd_779_List(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.SidebarFilterItem>)instance;
        var newItem = (global::SeltaVo.ViewModel.SidebarFilterItem)item;
        collection.Add(newItem);
    }
    private void VectorAdd_831_IList(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.MyAccounts.AccountDetail>)instance;
        var newItem = (global::SeltaVo.ViewModel.MyAccounts.AccountDetail)item;
        collection.Add(newItem);
    }
    private void MapAdd_833_Dictionary(object instance, object key, object item)
    {
        var collection = (global::System.Collections.Generic.IDictionary<string, global::SeltaVo.Model.MProductMetrics>)instance;
        var newKey = (string)key;
        var newItem = (global::SeltaVo.Model.MProductMetrics)item;
        collection.Add(newKey, newItem);
    }
    private void VectorAdd_881_List(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.View.Controls.Scheduler.TortenexMenuFlyoutItem>)instance;
        var newItem = (global::SeltaVo.View.Controls.Scheduler.TortenexMenuFlyoutItem)item;
        collection.Add(newItem);
    }
    private void VectorAdd_888_List(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.MySchedule.VMCalendarItem>)instance;
        var newItem = (global::SeltaVo.ViewModel.MySchedule.VMCalendarItem)item;
        collection.Add(newItem);
    }
    private void VectorAdd_898_ObservableCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.MySchedule.EnumItemAction>)instance;
        var newItem = (global::SeltaVo.ViewModel.MySchedule.EnumItemAction)item;
        collection.Add(newItem);
    }
    private void VectorAdd_899_Collection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.MySchedule.EnumItemAction>)instance;
        var newItem = (global::SeltaVo.ViewModel.MySchedule.EnumItemAction)item;
        collection.Add(newItem);
    }
    private void VectorAdd_902_List(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.Model.MCall>)instance;
        var newItem = (global::SeltaVo.Model.MCall)item;
        collection.Add(newItem);
    }
    private void VectorAdd_904_ObservableCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.VMMultichannelActivityLine>)instance;
        var newItem = (global::SeltaVo.ViewModel.VMMultichannelActivityLine)item;
        collection.Add(newItem);
    }
    private void VectorAdd_905_Collection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.VMMultichannelActivityLine>)instance;
        var newItem = (global::SeltaVo.ViewModel.VMMultichannelActivityLine)item;
        collection.Add(newItem);
    }
    private void MapAdd_909_IDictionary(object instance, object key, object item)
    {
        var collection = (global::System.Collections.Generic.IDictionary<string, global::System.Collections.ObjectModel.ObservableCollection<global::Tortenex.CrmDesktop.Common.Models.Visuals.TortenexPicklistEntry>>)instance;
        var newKey = (string)key;
        var newItem = (global::System.Collections.ObjectModel.ObservableCollection<global::Tortenex.CrmDesktop.Common.Models.Visuals.TortenexPicklistEntry>)item;
        collection.Add(newKey, newItem);
    }
    private void MapAdd_910_Dictionary(object instance, object key, object item)
    {
        var collection = (global::System.Collections.Generic.IDictionary<string, object>)instance;
        var newKey = (string)key;
        var newItem = item;
        collection.Add(newKey, newItem);
    }
    private void MapAdd_912_Dictionary(object instance, object key, object item)
    {
        var collection = (global::System.Collections.Generic.IDictionary<string, global::SeltaVo.ViewModel.VMField>)instance;
        var newKey = (string)key;
        var newItem = (global::SeltaVo.ViewModel.VMField)item;
        collection.Add(newKey, newItem);
    }
    private void MapAdd_916_Dictionary(object instance, object key, object item)
    {
        var collection = (global::System.Collections.Generic.IDictionary<string, global::System.Collections.ObjectModel.ObservableCollection<string>>)instance;
        var newKey = (string)key;
        var newItem = (global::System.Collections.ObjectModel.ObservableCollection<string>)item;
        collection.Add(newKey, newItem);
    }
    private void MapAdd_917_Dictionary(object instance, object key, object item)
    {
        var collection = (global::System.Collections.Generic.IDictionary<string, string>)instance;
        var newKey = (string)key;
        var newItem = (string)item;
        collection.Add(newKey, newItem);
    }
    private void VectorAdd_919_List(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.Button>)instance;
        var newItem = (global::Microsoft.UI.Xaml.Controls.Button)item;
        collection.Add(newItem);
    }
    private void VectorAdd_929_ObservableCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.NotesAndAttachments.VMAttachment>)instance;
        var newItem = (global::SeltaVo.ViewModel.NotesAndAttachments.VMAttachment)item;
        collection.Add(newItem);
    }
    private void VectorAdd_930_Collection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.NotesAndAttachments.VMAttachment>)instance;
        var newItem = (global::SeltaVo.ViewModel.NotesAndAttachments.VMAttachment)item;
        collection.Add(newItem);
    }
    private void VectorAdd_959_IList(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<object>)instance;
        var newItem = item;
        collection.Add(newItem);
    }
    private void VectorAdd_961_ObservableCollection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.MySchedule.VMCalendarItem>)instance;
        var newItem = (global::SeltaVo.ViewModel.MySchedule.VMCalendarItem)item;
        collection.Add(newItem);
    }
    private void VectorAdd_962_Collection(object instance, object item)
    {  
        var collection = (global::System.Collections.Generic.ICollection<global::SeltaVo.ViewModel.MySchedule.VMCalendarItem>)instance;
        var newItem = (global::SeltaVo.ViewModel.MySchedule.VMCalendarItem)item;
        collection.Add(newItem);
    }
}
}
