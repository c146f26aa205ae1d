#pragma warning disable 1591

namespace SeltaVo.VelreVo_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private object get_1521_SidebarItemContainerStyleSelector_NonSidebarModeItemContainerStyle(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.Converters.SidebarItemContainerStyleSelector)instance).NonSidebarModeItemContainerStyle;
        }

        private void set_1521_SidebarItemContainerStyleSelector_NonSidebarModeItemContainerStyle(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.Scheduler.Converters.SidebarItemContainerStyleSelector)instance).NonSidebarModeItemContainerStyle = (global::Microsoft.UI.Xaml.Style) Value;
        }

        private object get_1522_BooleanToSelectableForegroundConverter_TrueBrush(object instance)
        {
            return ((global::SeltaVo.View.Converter.BooleanToSelectableForegroundConverter)instance).TrueBrush;
        }

        private void set_1522_BooleanToSelectableForegroundConverter_TrueBrush(object instance, object Value)
        {
            ((global::SeltaVo.View.Converter.BooleanToSelectableForegroundConverter)instance).TrueBrush = (global::Microsoft.UI.Xaml.Media.Brush) Value;
        }

        private object get_1523_BooleanToSelectableForegroundConverter_FalseBrush(object instance)
        {
            return ((global::SeltaVo.View.Converter.BooleanToSelectableForegroundConverter)instance).FalseBrush;
        }

        private void set_1523_BooleanToSelectableForegroundConverter_FalseBrush(object instance, object Value)
        {
            ((global::SeltaVo.View.Converter.BooleanToSelectableForegroundConverter)instance).FalseBrush = (global::Microsoft.UI.Xaml.Media.Brush) Value;
        }

        private object get_1524_Expander_Header(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).Header;
        }

        private void set_1524_Expander_Header(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).Header = Value;
        }

        private object get_1525_Expander_HeaderTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplate;
        }

        private void set_1525_Expander_HeaderTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate) Value;
        }

        private object get_1526_Expander_IsExpanded(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).IsExpanded;
        }

        private void set_1526_Expander_IsExpanded(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).IsExpanded = (bool) Value;
        }

        private object get_1527_Expander_ExpandDirection(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).ExpandDirection;
        }

        private void set_1527_Expander_ExpandDirection(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).ExpandDirection = (global::Microsoft.UI.Xaml.Controls.ExpandDirection) Value;
        }

        private object get_1528_Expander_HeaderTemplateSelector(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplateSelector;
        }

        private void set_1528_Expander_HeaderTemplateSelector(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplateSelector = (global::Microsoft.UI.Xaml.Controls.DataTemplateSelector) Value;
        }

        private object get_1529_Expander_TemplateSettings(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).TemplateSettings;
        }

        private object get_1530_ValuePickerWithGroupsUserControl_ItemsSource(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.ValuePickerWithGroupsUserControl)instance).ItemsSource;
        }

        private void set_1530_ValuePickerWithGroupsUserControl_ItemsSource(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SchedulerSidebar.ValuePickerWithGroupsUserControl)instance).ItemsSource = Value;
        }

        private object get_1531_ValuePickerWithGroupsUserControl_DisplayMemberPath(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.ValuePickerWithGroupsUserControl)instance).DisplayMemberPath;
        }

        private void set_1531_ValuePickerWithGroupsUserControl_DisplayMemberPath(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SchedulerSidebar.ValuePickerWithGroupsUserControl)instance).DisplayMemberPath = (string) Value;
        }

        private object get_1532_ValuePickerWithGroupsUserControl_SelectedTextPath(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.ValuePickerWithGroupsUserControl)instance).SelectedTextPath;
        }

        private void set_1532_ValuePickerWithGroupsUserControl_SelectedTextPath(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SchedulerSidebar.ValuePickerWithGroupsUserControl)instance).SelectedTextPath = (string) Value;
        }

        private object get_1533_ValuePickerWithGroupsUserControl_IsHeaderMemberPath(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.ValuePickerWithGroupsUserControl)instance).IsHeaderMemberPath;
        }

        private void set_1533_ValuePickerWithGroupsUserControl_IsHeaderMemberPath(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SchedulerSidebar.ValuePickerWithGroupsUserControl)instance).IsHeaderMemberPath = (string) Value;
        }

        private object get_1534_ValuePickerWithGroupsUserControl_SelectedItem(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.ValuePickerWithGroupsUserControl)instance).SelectedItem;
        }

        private void set_1534_ValuePickerWithGroupsUserControl_SelectedItem(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SchedulerSidebar.ValuePickerWithGroupsUserControl)instance).SelectedItem = Value;
        }

        private object get_1535_ValuePickerWithGroupsUserControl_PlaceholderText(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.ValuePickerWithGroupsUserControl)instance).PlaceholderText;
        }

        private void set_1535_ValuePickerWithGroupsUserControl_PlaceholderText(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SchedulerSidebar.ValuePickerWithGroupsUserControl)instance).PlaceholderText = (string) Value;
        }

        private object get_1536_SidebarFilterRegularCtrl_MaxContentHeight(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterRegularCtrl)instance).MaxContentHeight;
        }

        private void set_1536_SidebarFilterRegularCtrl_MaxContentHeight(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterRegularCtrl)instance).MaxContentHeight = (double) Value;
        }

        private object get_1537_SidebarFilterMccpCtrl_MaxContentHeight(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterMccpCtrl)instance).MaxContentHeight;
        }

        private void set_1537_SidebarFilterMccpCtrl_MaxContentHeight(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterMccpCtrl)instance).MaxContentHeight = (double) Value;
        }

        private object get_1538_SidebarFilterCtrl_AddFilterString(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.SidebarFilterCtrl)instance).AddFilterString;
        }

        private object get_1539_SidebarFilterCtrl_IsApplyFilter(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.SidebarFilterCtrl)instance).IsApplyFilter;
        }

        private object get_1540_SidebarFilterCtrl_PanelWidth(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.SidebarFilterCtrl)instance).PanelWidth;
        }

        private object get_1541_SidebarFilterCtrl_PanelHeight(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.SidebarFilterCtrl)instance).PanelHeight;
        }

        private object get_1542_SidebarFilterItemCtrl_FilterItem(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterItemCtrl)instance).FilterItem;
        }

        private void set_1542_SidebarFilterItemCtrl_FilterItem(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterItemCtrl)instance).FilterItem = (global::SeltaVo.ViewModel.SidebarFilterItem) Value;
        }

        private object get_1543_SidebarFilterItemCtrl_SelectedFieldItem(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterItemCtrl)instance).SelectedFieldItem;
        }

        private void set_1543_SidebarFilterItemCtrl_SelectedFieldItem(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterItemCtrl)instance).SelectedFieldItem = (global::SeltaVo.ViewModel.SidebarFilterItem) Value;
        }

        private object get_1544_SidebarFilterItemCtrl_SelectedOperatorIndex(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterItemCtrl)instance).SelectedOperatorIndex;
        }

        private void set_1544_SidebarFilterItemCtrl_SelectedOperatorIndex(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterItemCtrl)instance).SelectedOperatorIndex = (int) Value;
        }

        private object get_1545_SidebarFilterItemCtrl_PanelWidth(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterItemCtrl)instance).PanelWidth;
        }

        private void set_1545_SidebarFilterItemCtrl_PanelWidth(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterItemCtrl)instance).PanelWidth = (double) Value;
        }

        private object get_1546_SidebarFilterItemCtrl_ParentCtrl(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterItemCtrl)instance).ParentCtrl;
        }

        private object get_1547_SidebarFilterItemCtrl_IsMccpFilter(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterItemCtrl)instance).IsMccpFilter;
        }

        private object get_1548_SidebarFilterMccpConfigCtrl_MccpFilterItem(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterMccpConfigCtrl)instance).MccpFilterItem;
        }

        private void set_1548_SidebarFilterMccpConfigCtrl_MccpFilterItem(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterMccpConfigCtrl)instance).MccpFilterItem = (global::SeltaVo.ViewModel.SidebarFilterItem) Value;
        }

        private object get_1549_SidebarFilterMccpConfigCtrl_MaxContentHeight(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterMccpConfigCtrl)instance).MaxContentHeight;
        }

        private void set_1549_SidebarFilterMccpConfigCtrl_MaxContentHeight(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterMccpConfigCtrl)instance).MaxContentHeight = (double) Value;
        }

        private object get_1550_SidebarFilterMccpConfigCtrl_SelectedPlanIndex(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterMccpConfigCtrl)instance).SelectedPlanIndex;
        }

        private void set_1550_SidebarFilterMccpConfigCtrl_SelectedPlanIndex(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterMccpConfigCtrl)instance).SelectedPlanIndex = (int) Value;
        }

        private object get_1551_SidebarFilterMccpConfigCtrl_SelectedChannelIndex(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterMccpConfigCtrl)instance).SelectedChannelIndex;
        }

        private void set_1551_SidebarFilterMccpConfigCtrl_SelectedChannelIndex(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterMccpConfigCtrl)instance).SelectedChannelIndex = (int) Value;
        }

        private object get_1552_SidebarFilterMccpConfigCtrl_IsChannelVisible(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterMccpConfigCtrl)instance).IsChannelVisible;
        }

        private object get_1553_SidebarFilterMccpConfigCtrl_IsProductVisible(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterMccpConfigCtrl)instance).IsProductVisible;
        }

        private object get_1554_SidebarFilterMccpConfigCtrl_IsFieldValueVisible(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.SidebarFilterMccpConfigCtrl)instance).IsFieldValueVisible;
        }

        private object get_1555_DisplayTextConverter_Owner(object instance)
        {
            return ((global::SeltaVo.View.Controls.SchedulerSidebar.DisplayTextConverter)instance).Owner;
        }

        private void set_1555_DisplayTextConverter_Owner(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SchedulerSidebar.DisplayTextConverter)instance).Owner = (global::SeltaVo.View.Controls.SchedulerSidebar.ValuePickerWithGroupsUserControl) Value;
        }

        private object get_1556_ApplyCallCycleWeekFlyout_ParentCtrl(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.ApplyCallCycleWeekFlyout)instance).ParentCtrl;
        }

        private void set_1556_ApplyCallCycleWeekFlyout_ParentCtrl(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.Scheduler.ApplyCallCycleWeekFlyout)instance).ParentCtrl = (global::SeltaVo.View.Controls.Scheduler.WeekDay) Value;
        }

        private object get_1557_ApplyCallCycleWeekFlyout_LABEL_CANCEL(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.ApplyCallCycleWeekFlyout)instance).LABEL_CANCEL;
        }

        private object get_1558_ApplyCallCycleWeekFlyout_LABEL_APPLY_CALL_CYCLES(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.ApplyCallCycleWeekFlyout)instance).LABEL_APPLY_CALL_CYCLES;
        }

        private object get_1559_ApplyCallCycleWeekFlyout_VMApplyCallCycle(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.ApplyCallCycleWeekFlyout)instance).VMApplyCallCycle;
        }

        private object get_1560_CallAttendeeCount_UseCompactMode(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.CallAttendeeCount)instance).UseCompactMode;
        }

        private void set_1560_CallAttendeeCount_UseCompactMode(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.Scheduler.CallAttendeeCount)instance).UseCompactMode = (bool) Value;
        }

        private object get_1561_CallAttendeeCount_ButtonStyle(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.CallAttendeeCount)instance).ButtonStyle;
        }

        private object get_1562_CallScheduler_AccountList(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.CallScheduler)instance).AccountList;
        }

        private void set_1562_CallScheduler_AccountList(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.Scheduler.CallScheduler)instance).AccountList = (global::System.Collections.Generic.IList<global::SeltaVo.ViewModel.MyAccounts.AccountDetail>) Value;
        }

        private object get_1563_AccountDetail_Account(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).Account;
        }

        private void set_1563_AccountDetail_Account(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).Account = (global::SeltaVo.Model.MAccount) Value;
        }

        private object get_1564_AccountDetail_account__v(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).account__v;
        }

        private void set_1564_AccountDetail_account__v(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).account__v = (global::SeltaVo.Model.MAccount) Value;
        }

        private object get_1565_AccountDetail_ChildAccount(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).ChildAccount;
        }

        private void set_1565_AccountDetail_ChildAccount(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).ChildAccount = (global::SeltaVo.Model.MChildAccount) Value;
        }

        private object get_1566_AccountDetail_address__v(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).address__v;
        }

        private void set_1566_AccountDetail_address__v(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).address__v = (global::SeltaVo.Model.MAddress) Value;
        }

        private object get_1567_AccountDetail_tsf__v(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).tsf__v;
        }

        private void set_1567_AccountDetail_tsf__v(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).tsf__v = (global::SeltaVo.Model.MTSF) Value;
        }

        private object get_1568_AccountDetail_objectType(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).objectType;
        }

        private void set_1568_AccountDetail_objectType(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).objectType = (global::SeltaVo.Model.MObjectType) Value;
        }

        private object get_1569_AccountDetail_PreferredAddressRecord(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).PreferredAddressRecord;
        }

        private void set_1569_AccountDetail_PreferredAddressRecord(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).PreferredAddressRecord = (bool) Value;
        }

        private object get_1570_AccountDetail_product_metrics__v(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).product_metrics__v;
        }

        private void set_1570_AccountDetail_product_metrics__v(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).product_metrics__v = (global::System.Collections.Generic.Dictionary<string, global::SeltaVo.Model.MProductMetrics>) Value;
        }

        private object get_1571_MProductMetrics_account__v(object instance)
        {
            return ((global::SeltaVo.Model.MProductMetrics)instance).account__v;
        }

        private void set_1571_MProductMetrics_account__v(object instance, object Value)
        {
            ((global::SeltaVo.Model.MProductMetrics)instance).account__v = (string) Value;
        }

        private object get_1572_MProductMetrics_Awareness__c(object instance)
        {
            return ((global::SeltaVo.Model.MProductMetrics)instance).Awareness__c;
        }

        private void set_1572_MProductMetrics_Awareness__c(object instance, object Value)
        {
            ((global::SeltaVo.Model.MProductMetrics)instance).Awareness__c = (string) Value;
        }

        private object get_1573_MProductMetrics_Selling_Stage__c(object instance)
        {
            return ((global::SeltaVo.Model.MProductMetrics)instance).Selling_Stage__c;
        }

        private void set_1573_MProductMetrics_Selling_Stage__c(object instance, object Value)
        {
            ((global::SeltaVo.Model.MProductMetrics)instance).Selling_Stage__c = (string) Value;
        }

        private object get_1574_MProductMetrics_Movement__c(object instance)
        {
            return ((global::SeltaVo.Model.MProductMetrics)instance).Movement__c;
        }

        private void set_1574_MProductMetrics_Movement__c(object instance, object Value)
        {
            ((global::SeltaVo.Model.MProductMetrics)instance).Movement__c = Value;
        }

        private object get_1575_MProductMetrics_products__v(object instance)
        {
            return ((global::SeltaVo.Model.MProductMetrics)instance).products__v;
        }

        private void set_1575_MProductMetrics_products__v(object instance, object Value)
        {
            ((global::SeltaVo.Model.MProductMetrics)instance).products__v = (string) Value;
        }

        private object get_1576_MProductMetrics_Segment__c(object instance)
        {
            return ((global::SeltaVo.Model.MProductMetrics)instance).Segment__c;
        }

        private void set_1576_MProductMetrics_Segment__c(object instance, object Value)
        {
            ((global::SeltaVo.Model.MProductMetrics)instance).Segment__c = (string) Value;
        }

        private object get_1577_MProductMetrics_location__v(object instance)
        {
            return ((global::SeltaVo.Model.MProductMetrics)instance).location__v;
        }

        private void set_1577_MProductMetrics_location__v(object instance, object Value)
        {
            ((global::SeltaVo.Model.MProductMetrics)instance).location__v = (string) Value;
        }

        private object get_1578_MProductMetrics_location_child__v(object instance)
        {
            return ((global::SeltaVo.Model.MProductMetrics)instance).location_child__v;
        }

        private void set_1578_MProductMetrics_location_child__v(object instance, object Value)
        {
            ((global::SeltaVo.Model.MProductMetrics)instance).location_child__v = (string) Value;
        }

        private object get_1579_MProductMetrics_location_parent__v(object instance)
        {
            return ((global::SeltaVo.Model.MProductMetrics)instance).location_parent__v;
        }

        private void set_1579_MProductMetrics_location_parent__v(object instance, object Value)
        {
            ((global::SeltaVo.Model.MProductMetrics)instance).location_parent__v = (string) Value;
        }

        private object get_1580_MProductMetrics_detail_group__v(object instance)
        {
            return ((global::SeltaVo.Model.MProductMetrics)instance).detail_group__v;
        }

        private void set_1580_MProductMetrics_detail_group__v(object instance, object Value)
        {
            ((global::SeltaVo.Model.MProductMetrics)instance).detail_group__v = (string) Value;
        }

        private object get_1581_AccountDetail_AccountIconSource(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).AccountIconSource;
        }

        private object get_1582_AccountDetail_AccountImageSource(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).AccountImageSource;
        }

        private object get_1583_AccountDetail_HasRelatedAccounts(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).HasRelatedAccounts;
        }

        private object get_1584_AccountDetail_AccountDisplayName(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).AccountDisplayName;
        }

        private object get_1585_AccountDetail_AccountDisplayNameMaxLines(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).AccountDisplayNameMaxLines;
        }

        private object get_1586_AccountDetail_ShowPrimaryParentName(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).ShowPrimaryParentName;
        }

        private object get_1587_AccountDetail_PrimaryParentName(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).PrimaryParentName;
        }

        private object get_1588_AccountDetail_DisplayAddress(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).DisplayAddress;
        }

        private object get_1589_AccountDetail_DisplaySpecility(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).DisplaySpecility;
        }

        private object get_1590_AccountDetail_DisplayPhone(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).DisplayPhone;
        }

        private object get_1591_AccountDetail_DisplayEmail(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).DisplayEmail;
        }

        private object get_1592_AccountDetail_IsEmailLinkActive(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).IsEmailLinkActive;
        }

        private object get_1593_AccountDetail_NavigateToAECommand(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).NavigateToAECommand;
        }

        private object get_1594_AccountDetail_Selectable(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).Selectable;
        }

        private object get_1595_AccountDetail_IsSelected(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).IsSelected;
        }

        private void set_1595_AccountDetail_IsSelected(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).IsSelected = (bool) Value;
        }

        private object get_1596_AccountDetail_IsRowHovered(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).IsRowHovered;
        }

        private void set_1596_AccountDetail_IsRowHovered(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).IsRowHovered = (bool) Value;
        }

        private object get_1597_AccountDetail_SortValue(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).SortValue;
        }

        private object get_1598_AccountDetail_DisplayName(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).DisplayName;
        }

        private object get_1599_AccountDetail_EnableCall(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).EnableCall;
        }

        private object get_1600_AccountDetail_DoNotCall(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).DoNotCall;
        }

        private object get_1601_AccountDetail_IsCallEnabled(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).IsCallEnabled;
        }

        private object get_1602_AccountDetail_IsMediaEnabled(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyAccounts.AccountDetail)instance).IsMediaEnabled;
        }

        private object get_1603_CallScheduler_StartDate(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.CallScheduler)instance).StartDate;
        }

        private object get_1604_CallScheduler_CallsPerDay(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.CallScheduler)instance).CallsPerDay;
        }

        private object get_1605_CycleSelectionPopup_VM(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.CycleSelectionPopup)instance).VM;
        }

        private void set_1605_CycleSelectionPopup_VM(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.Scheduler.CycleSelectionPopup)instance).VM = (global::SeltaVo.ViewModel.MySchedule.VMCycleView) Value;
        }

        private object get_1606_WeekDay_IsCycleViewMode(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.WeekDay)instance).IsCycleViewMode;
        }

        private void set_1606_WeekDay_IsCycleViewMode(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.Scheduler.WeekDay)instance).IsCycleViewMode = (bool) Value;
        }

        private object get_1607_WeekDay_ProxyWeekView(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.WeekDay)instance).ProxyWeekView;
        }

        private void set_1607_WeekDay_ProxyWeekView(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.Scheduler.WeekDay)instance).ProxyWeekView = (global::SeltaVo.View.Controls.Scheduler.IWeekView) Value;
        }

        private object get_1608_WeekDay_WeekCanvas(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.WeekDay)instance).WeekCanvas;
        }

        private object get_1609_WeekDay_Data(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.WeekDay)instance).Data;
        }

        private void set_1609_WeekDay_Data(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.Scheduler.WeekDay)instance).Data = (global::SeltaVo.ViewModel.MySchedule.DayViewData) Value;
        }

        private object get_1610_WeekDay_Date(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.WeekDay)instance).Date;
        }

        private void set_1610_WeekDay_Date(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.Scheduler.WeekDay)instance).Date = (global::System.DateTime) Value;
        }

        private object get_1611_FlyoutHelper_IsOpen(object instance)
        {
            return global::SeltaVo.Utils.FlyoutHelper.GetIsOpen((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_1611_FlyoutHelper_IsOpen(object instance, object Value)
        {
            global::SeltaVo.Utils.FlyoutHelper.SetIsOpen((global::Microsoft.UI.Xaml.DependencyObject)instance, (bool) Value);
        }

        private object get_1612_FlyoutHelper_Parent(object instance)
        {
            return global::SeltaVo.Utils.FlyoutHelper.GetParent((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_1612_FlyoutHelper_Parent(object instance, object Value)
        {
            global::SeltaVo.Utils.FlyoutHelper.SetParent((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::Microsoft.UI.Xaml.FrameworkElement) Value);
        }

        private object get_1613_CycleView_VM(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.CycleView)instance).VM;
        }

        private object get_1614_CycleView_ProxyWeekCanvas(object instance)
        {
            return ((global::SeltaVo.View.Controls.Scheduler.CycleView)instance).ProxyWeekCanvas;
        }

        private object get_1615_CornerRadius_TopLeft(object instance)
        {
            return ((global::Microsoft.UI.Xaml.CornerRadius)instance).TopLeft;
        }

    }
}

#pragma warning restore 1591
