/*
 * Supplies the medical insight versions of the generic section, related list and page classes.
 * MedicalInsightSection swaps in a dedicated page field, bound two-way, for object_type__v.
 * MedicalInsightsRelatedList builds a single-selection list view over the SourceColl of a
 * VMTopLevelPLBasedList, sorted by its first configured column in descending order, and shows a
 * no-records text when that collection is empty. VMedicalInsightPage assembles save and submit
 * actions for its action flyout and titlebar, and hides the edit, delete, submit and more actions
 * once the insight's status is submitted__v.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MedicalInsights;
using Tortenex.CrmDesktop.ViewModels.Features;

namespace SeltaVo.View.MedicalInsights
{
    class MedicalInsightSection : TortenexSection
    {
        
        public MedicalInsightSection(TortenexPage parent, DescribeSectionConfig section) : base(parent, section)
        {
            
        }

        /// <summary>
        /// Only object_type__v gets a MedicalInsightRecordTypePageField, with its binding switched
        /// to TwoWay so that values set through the control flow back to the source; every other
        /// field comes from the base factory.
        /// </summary>
        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            TortenexPageField vField;
            switch (descrField.DescribeField.DefnField.Name)
            {
                case "object_type__v":
                    vField = new MedicalInsightRecordTypePageField(descrField);
                    vField.PageFieldBinding.Mode = BindingMode.TwoWay;
                    break;
                default:
                    vField = base.CreateTortenexPageField(descrField);

                    break;
            }
            return vField;
        }
    }

    class MedicalInsightsRelatedList : TortenexRelatedList
    {
        public MedicalInsightsRelatedList() { }

        /// <summary>
        /// Sorting is handed to the data context. A null parameter, such as the one
        /// GetDefaultSortColumn returns when no fields are configured, or a missing data context
        /// leaves the list unsorted.
        /// </summary>
        internal override void Sort(RelatedlistSortCmdParam param)
        {
            if (param == null || DataContext == null)
                return;

            DataContext.Sort(param);
        }

        /// <summary>
        /// The default sort key is the first configured page field, in descending order. With no
        /// configured page fields this returns null, which Sort ignores.
        /// </summary>
        protected override RelatedlistSortCmdParam GetDefaultSortColumn()
        {
            RelatedlistSortCmdParam param = null;

            if (DescribeControl.PageFields.Count > 0)
            {
                param = new RelatedlistSortCmdParam(DescribeControl.PageFields[0].DefnField.Name, "medical_insight__v", "Medical Insight", DescribeControl.PageFields[0].DefnField.RelationshipOutboundName);
                param.Ascending = false;
            }
            return param;
        }

        /// <summary>
        /// Sort runs before the items source is assigned, so the view first shows items in
        /// CurrentSortColumn order. The cast relies on InitDataContext, which stores null for any
        /// view model that is not a VMTopLevelPLBasedList.
        /// </summary>
        internal override void BindItemsSource()
        {
            if (DataContext != null)
            {
                Sort(CurrentSortColumn);
                this.View.ItemsSource = (this.DataContext as VMTopLevelPLBasedList).SourceColl;
            }
        }

        internal override void InitDataContext(TortenexObservableObject vmbase)
        {
            // A view model of any other type becomes null here, which makes Sort and
            // BindItemsSource skip their work.
            DataContext = vmbase as VMTopLevelPLBasedList;
        }

        protected override System.Xml.Linq.XElement CreateTextBlockElement(DescribeFieldConfig field, int gridCount)
        {
            var element = base.CreateTextBlockElement(field, gridCount);

            // Sets black foreground text on each text block element that the base builder produces
            // for this list.
            element.SetAttributeValue(XName.Get("Foreground"), "Black");

            return element;
        }

        /// <summary>
        /// Builds the whole list control: a Grid holding the header and the list view, plus a
        /// no-records text in the same Grid when the bound collection is empty. _isFullListView
        /// holds the passed value only while the build runs and is reset to false before returning.
        /// </summary>
        internal override FrameworkElement buildFullRelatedList(bool isFullListView)
        {
            
            _isFullListView = isFullListView;
            _rlControl = new Grid();            
            _rl = new TortenexListView
            {
                IsSwipeEnabled = false
            };
            _rl.ItemContainerStyle = Application.Current.Resources["RelatedListListViewItemStyle"] as Style;
            _rl.Style = Application.Current.Resources["SunriseRelatedListView"] as Style;

            _rl.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            _rlFullLoadedEventHandled = true;
            _rl.SelectionMode = ListViewSelectionMode.Single;
            _rl.SelectionChanged += RelatedList_SelectionChanged;

            SetupHeader();
            _rlControl.Children.Add(_rl);
            buildRelatedListForView();
            BindItemsSource();
            // The emptiness check runs after BindItemsSource and reads SourceColl through a direct
            // cast, so a VMTopLevelPLBasedList must already be the data context.
            if ((this.DataContext as VMTopLevelPLBasedList).SourceColl.Count == 0)
            {
                _noRecordsCtrl = buildNoRecordsText();
                _rlControl.Children.Add(_noRecordsCtrl);
            }
            _isFullListView = false;
            return _rlControl;
        }

        /// <summary>
        /// Every record in this list counts as viewable, whatever its type or state.
        /// </summary>
        protected override bool IsViewableFromRL(SObject sObject)
        {
            return true;
        }

        /// <summary>
        /// description__v is rendered as rich text; all other fields use the base element builder.
        /// </summary>
        internal override System.Xml.Linq.XElement CreateElement(DescribeFieldConfig field, int count)
        {
            if (field.DefnField.Name == "description__v")
            {
                return CreateRichTextBlockElement(field, count);
            }
            return base.CreateElement(field, count);
        }

    }

    class VMedicalInsightPage : TortenexPage
    {
        public VMedicalInsightPage(DescribePageConfigBase descr) : base(descr) { }

        /// <summary>
        /// Outside view mode, the flyout view model is replaced by a new VMActionItems holding at
        /// most Save and Submit, which discards whatever the base call set up. In view mode the
        /// base flyout is kept, and Submit is appended when the layout has a submit__v action that
        /// DisplayButton allows.
        /// </summary>
        internal override void InitVMActionFlyout()
        {
            base.InitVMActionFlyout();

            
            if (!this.DataContext.IsViewMode())
            {
                
                var flyoutItems = new List<ActionItem>();
                var saveLayoutAction = DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "save__v");
                // Unlike Submit below, Save is offered only when the layout action carries a
                // command binding and DisplayButton allows it.
                if (saveLayoutAction != null && saveLayoutAction.CommandBinding != null && DisplayButton(saveLayoutAction.DescribeLayoutAction))
                {

                    var saveItem = new ActionItem(null)
                    {
                        DisplayName = saveLayoutAction.DescribeLayoutAction.Label,
                        ActionItemClick = SaveBtnClick,
                        DSButtonStyle = Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Flyout,
                        DSButtonType = Tortenex.CrmDesktop.Common.Features.DSButtonType.ButtonOnly
                    };

                    flyoutItems.Add(saveItem);
                }

                var submitLayoutAction = DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "submit__v");
                if (submitLayoutAction != null && DisplayButton(submitLayoutAction.DescribeLayoutAction))
                {

                    var submitItem = new ActionItem(null)
                    {
                        DisplayName = submitLayoutAction.DescribeLayoutAction.Label,
                        ActionItemClick = submitBtn_Click,
                        DSButtonStyle = Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Flyout,
                        DSButtonType = Tortenex.CrmDesktop.Common.Features.DSButtonType.ButtonOnly
                    };

                    flyoutItems.Add(submitItem);
                }

                this.DataContext.ActionFlyoutVM = new VMActionItems(DataContext, flyoutItems);
            }
            else
            {
                var submit = DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "submit__v");
                if (submit != null && DisplayButton(submit.DescribeLayoutAction))
                {
                   
                    var submitItem = new ActionItem(null)
                    {
                        DisplayName = submit.DescribeLayoutAction.Label,
                        ActionItemClick = submitBtn_Click,
                        DSButtonStyle = Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Flyout,
                        DSButtonType = Tortenex.CrmDesktop.Common.Features.DSButtonType.ButtonOnly
                    };
                    // If the base flyout has no item list, the Submit item is not added anywhere.
                    if (this.DataContext.ActionFlyoutVM != null && this.DataContext.ActionFlyoutVM.ActionItems != null)
                    {
                        this.DataContext.ActionFlyoutVM.ActionItems.Add(submitItem);
                    }
                }
                
            }

        }

        /// <summary>
        /// The right panel of the titlebar gets Cancel in edit mode and a More button only when the
        /// flyout built by InitVMActionFlyout has items. For example, in view mode with an empty
        /// flyout the panel gets no actions at all.
        /// </summary>
        internal override void ConstructTitlebar(TortenexTitlebar titlebar)
        {
            base.ConstructTitlebar(titlebar);

            List<ActionItem> rightPanelActions = new List<ActionItem>();

            if (IsEditMode)
            {
                rightPanelActions.Add(buildTitleCancelItem());
            }

          
            if (this.DataContext != null && 
                this.DataContext.ActionFlyoutVM != null && 
                this.DataContext.ActionFlyoutVM.ActionItems.Count > 0)
            {
                var moreButton = this.buildTitleMoreButton();
                rightPanelActions.Add(moreButton);
            }
            // The new actions view model is stored on the data context and bound to the panel, and
            // only then does the titlebar's own ClearButonsFromRightPlanel run.
            titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = new VMActionItems(DataContext, rightPanelActions);

            titlebar.ClearButonsFromRightPlanel();
        }

        /// <summary>
        /// Runs the view model's submit command through ExecuteSafe; the cast expects the page's
        /// data context to be a VMMedicalInsight.
        /// </summary>
        private void submitBtn_Click(object s, RoutedEventArgs e)
        {
            (DataContext as VMMedicalInsight).SubmitCmdVM.Command.ExecuteSafe();
        }

        /// <summary>
        /// PreSaveStamp runs on a VMMedicalInsight before the base save logic; any other data
        /// context goes straight to the base save.
        /// </summary>
        internal override void SaveBtnClick(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                if (DataContext as VMMedicalInsight is VMMedicalInsight vmMedicalInsigth)
                {
                    vmMedicalInsigth.PreSaveStamp();

                }
            }
            base.SaveBtnClick(sender, e);
        }

        /// <summary>
        /// Returns false for every action when there is no VMMedicalInsight or it holds no
        /// MedicalInsight record. Once the status is submitted__v, more_actions__v, edit__v,
        /// delete__v and submit__v are hidden; any other action, and every action on an unsubmitted
        /// insight, falls through to the base rule.
        /// </summary>
        internal override bool DisplayButton(DescribeLayoutAction detail)
        {
            var vmMedicalInsight = DataContext as VMMedicalInsight;


            if (vmMedicalInsight == null || vmMedicalInsight.MedicalInsight == null)
                return false;

            if (vmMedicalInsight.MedicalInsight.medical_insight_status__v == "submitted__v")
            {
                // Cannot display these actions if Medical Insight is submitted
                if (detail.Name == "more_actions__v" || detail.Name == "edit__v" || detail.Name == "delete__v" || detail.Name == "submit__v")
                    return false;
            }

            return base.DisplayButton(detail);
        }

    }
}
