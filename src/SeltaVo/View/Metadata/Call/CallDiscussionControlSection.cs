/*
 * Builds and maintains the list of call discussion rows on a call report page, one row for each
 * discussion view model in the call data. At construction it finds the discussion record type that
 * matches the call's record type, then keeps the layout's information detail section as a
 * template. Each row is built from that template, bound to its discussion view model and wrapped
 * in a grid with optional copy and delete buttons. All rows live in one shared items control. Each
 * row grid's Tag holds its discussion, and each button's Tag holds its row grid, so click handlers
 * go from button to row to model. Add, copy, delete and the product-added or product-removed calls
 * change the items control and the call data's discussion list together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Services;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.Call;
using SeltaVo.View.Call.CallDiscussion;
using SeltaVo.View.Metadata.Call.CallDiscussion;
using SeltaVo.ViewModel;
using SeltaVo.View.Converter;
using SeltaVo.ViewModel.Call;
using SeltaVo.View.Controls;
using Tortenex.CrmDesktop.Common.Features;
namespace SeltaVo.View.Metadata.Call
{
    public class CallDiscussionControlSection: CallControlSection
    {
        /// <summary>
        /// Template section described from the discussion layout. It stays null when the object,
        /// record type, layout or information section is missing, and then no rows are built
        /// anywhere.
        /// </summary>
        private readonly DescribeCallDiscussionSection _describeSection;
        /// <summary>
        /// Taken from the parent page state at construction; in View or PageFlow state, rows get no
        /// copy or delete buttons.
        /// </summary>
        private readonly bool _viewMode;
        /// <summary>
        /// Count of rows now in the items control, which is the index the next appended row takes.
        /// </summary>
        internal int CurrentItemIndex => _itemsControl.Items.Count;

        /// <summary>
        /// Read from the parent page's DataContext on every access, so it is null whenever that
        /// context is not a call report view model; most handlers check it first.
        /// </summary>
        public VMCallReport CallData => ParentPage?.DataContext as VMCallReport;

        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Single container for all discussion rows, shared by every build and handler; rows are
        /// added and removed directly through its Items.
        /// </summary>
        private readonly global::Microsoft.UI.Xaml.Controls.ItemsControl _itemsControl = new global::Microsoft.UI.Xaml.Controls.ItemsControl();

        public CallDiscussionControlSection(TortenexPage parentPage, DescribeSectionConfig section): base(parentPage, section)
        {
            // All discussion setup depends on the discussion object being described; without it
            // _describeSection stays null and HasTortenexControl is false.
            if (_metadataProvider.GetDescribeObjectResult("call2_discussion__v") != null)
            {
                _viewMode = ParentPage.VMState == eObjectState.View || ParentPage.VMState == eObjectState.PageFlow;
                string recordTypeId = null;
                if (CallData?.RecordTypeId != null)
                {
                    // Maps the call's record type id to its API name on the call object and looks
                    // up the discussion type with the same API name, falling back to the
                    // discussion object's default type. So a call of type X gets discussions of
                    // type X when such a type exists.
                    var objectType = _metadataProvider.GetObjectTypeApiNameById(CallData.RecordTypeId, "call2__v");
                    recordTypeId = _metadataProvider.GetObjectTypeIdByApi(objectType, "call2_discussion__v") ?? _metadataProvider.GetDefaultObjectTypeId("call2_discussion__v", true);
                }

                // With no matching or default type, the constructor returns before
                // UpdateControllingFields, which would do nothing anyway without a template.
                if (recordTypeId == null)
                {
                    return;
                }

                var describeLayout = _metadataProvider.GetDescribeLayout("call2_discussion__v", recordTypeId);
                if (describeLayout == null)
                {
                    return;
                }

                // Only the first detail-type section named information_vod__c becomes the
                // template; other sections of the layout are ignored.
                foreach (DescribeLayoutDetailSection detailSection in describeLayout.DetailSections)
                {
                    if (detailSection.DescribeLayoutSectionType == DescribeLayoutSectionType.Detail && detailSection.Name.Equals("information_vod__c"))
                    {
                        DescribePageConfigBase basePageConfig = new DescribePageConfigBase("call2_discussion__v", recordTypeId, describeLayout, _viewMode);
                        _describeSection = new DescribeCallDiscussionSection(basePageConfig, detailSection);
                        break;
                    }
                }
            }
            // Runs after the template is set, so its field configs point at their controlling
            // fields before any row is built from it.
            UpdateControllingFields();
        }

        /// <summary>
        /// Requires the template, the described object and call data, so GetTortenexControl is only
        /// reached when all three exist.
        /// </summary>
        protected override bool HasTortenexControl => _describeSection != null && _metadataProvider.GetDescribeObjectResult("call2_discussion__v") != null && CallData != null;

        /// <summary>
        /// Collapses the whole section and returns no control when the discussion object is not
        /// described; otherwise builds the rows and the add button.
        /// </summary>
        protected override global::Microsoft.UI.Xaml.FrameworkElement GetTortenexControl()
        {
            if (_metadataProvider.GetDescribeObjectResult("call2_discussion__v") == null)
            {
                this.Visible = global::Microsoft.UI.Xaml.Visibility.Collapsed;
                return null;
            }
            return BuildSectionControls();
        }


        /// <summary>
        /// Appends one row for each discussion in the call data to the shared items control,
        /// skipping any for which buildSection returns null. It then adds the add button unless the
        /// call data reports view mode. That check is separate from the page-state flag that
        /// decides the row buttons.
        /// </summary>
        private global::Microsoft.UI.Xaml.FrameworkElement BuildSectionControls()
        {
            if (CallData == null)
            {
                return null;
            }
            var panel = new global::Microsoft.UI.Xaml.Controls.StackPanel();
            panel.Orientation = global::Microsoft.UI.Xaml.Controls.Orientation.Vertical;

            foreach (var vmCallDiscussion in CallData.CallDisucssions)
            {
                var item = buildSection(vmCallDiscussion);
                if (item != null)
                {
                    _itemsControl.Items.Add(item);
                }
                
            }
            panel.Children.Add(_itemsControl);
            if (!CallData.IsViewMode())
            {
                // The button text comes from the message catalog and is also set as its automation
                // name.
                string addSectionTextMessage = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_CALLREPORT_PRODDISC_ADD_SECTION_BTN, MessageCatalogConstants.MSG_CAT_CALLREPORT);
                var addNewDiscussionButton = new DSButton()
                {
                    Text = addSectionTextMessage,
                    Style = global::Microsoft.UI.Xaml.Application.Current.Resources["AddIconBeforeHyperlinkDSButtonStyle"] as global::Microsoft.UI.Xaml.Style,
                    VerticalAlignment = global::Microsoft.UI.Xaml.VerticalAlignment.Center,
                    HorizontalAlignment = global::Microsoft.UI.Xaml.HorizontalAlignment.Left,
                    Margin = new global::Microsoft.UI.Xaml.Thickness(0, 0, 0, 16)
                };
                addNewDiscussionButton.Click += AddDiscussionButtonOnClick;
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(addNewDiscussionButton, addSectionTextMessage);
                panel.Children.Add(addNewDiscussionButton);
            }
            return panel;
        }

        /// <summary>
        /// Creates a discussion with no product key, appends its row and, when the generator
        /// returns a container for it, scrolls that row into view. No row is appended when
        /// buildSection returns null.
        /// </summary>
        private void AddDiscussionButtonOnClick(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            VMCallDiscussion vmCallDiscussion = CallData.addNewCallDiscussionSection(null);
            var section = buildSection(vmCallDiscussion);
            if (section != null)
            {
                _itemsControl.Items.Add(section);
                var addedContainer = _itemsControl.ItemContainerGenerator.ContainerFromItem(section) as global::Microsoft.UI.Xaml.FrameworkElement;
                if (addedContainer != null)
                {
                    addedContainer.StartBringIntoView(); 
                }
            }
        }

        /// <summary>
        /// Builds a new section from the template for the given discussion, sets up its controls
        /// and builds its content. It then hands the discussion a map of its field view models
        /// keyed by field definition name, where a later field with the same name overwrites an
        /// earlier one. Returns null only when there is no template.
        /// </summary>
        private global::Microsoft.UI.Xaml.FrameworkElement buildSection(VMCallDiscussion vmDiscussion)
        {
            if (_describeSection == null)
            {
                return null;
            }
            var tortenexSection = _describeSection.CreateTortenexSection(ParentPage);
            tortenexSection.DataContext = vmDiscussion;
            tortenexSection?.InitControls();
            var control = ((CallDiscussionSection)tortenexSection).BuildSection(vmDiscussion);

            var fieldsDictionary = new Dictionary<string, VMField>();
            foreach (var pageField in tortenexSection.PageFields)
            {
                VMField vmField = pageField.GetVMField();
                if (vmField != null)
                {
                    fieldsDictionary[vmField.DescribeControl.DefnField.Name] = vmField;
                }
            }

            vmDiscussion.SetVMFields(fieldsDictionary);
            // Row layout: an auto-width column 0 for the buttons and a star column 1 for the
            // content, which takes all remaining width; a bottom border and margin separate rows.
            var panel = new global::Microsoft.UI.Xaml.Controls.Grid()
            {
                BorderThickness = new global::Microsoft.UI.Xaml.Thickness(0, 0, 0, 1),
                BorderBrush = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.Neutral20),
                Margin = new global::Microsoft.UI.Xaml.Thickness(0, 0, 0, 16)
            };
            panel.ColumnDefinitions.Add(new global::Microsoft.UI.Xaml.Controls.ColumnDefinition()
            {
                Width = new global::Microsoft.UI.Xaml.GridLength(0, global::Microsoft.UI.Xaml.GridUnitType.Auto)
            });
            panel.ColumnDefinitions.Add(new global::Microsoft.UI.Xaml.Controls.ColumnDefinition()
            {
                Width = new global::Microsoft.UI.Xaml.GridLength(90, global::Microsoft.UI.Xaml.GridUnitType.Star)
            });

            global::Microsoft.UI.Xaml.Controls.Grid.SetColumn(control, 1);
            panel.Children.Add(control);
            if (!_viewMode)
            {
                // Copy is stacked above delete. Both carry the row grid in Tag, so the handlers
                // can find the row and, through its Tag, the discussion.
                var buttonsPanel = new global::Microsoft.UI.Xaml.Controls.StackPanel();
                buttonsPanel.Margin = new global::Microsoft.UI.Xaml.Thickness(0, 0, 16, 0);
                buttonsPanel.Orientation = global::Microsoft.UI.Xaml.Controls.Orientation.Vertical;
                buttonsPanel.HorizontalAlignment = global::Microsoft.UI.Xaml.HorizontalAlignment.Left;
                var removeButton = new DSButton()
                {
                    DSButtonStyle = DSButtonStyle.Link,
                    DSButtonType = DSButtonType.Primary,
                    DSIconType = DSIconType.TrashBin,
                    Tag = panel,
                    Margin = new global::Microsoft.UI.Xaml.Thickness(0)
                };
                removeButton.Click += removeButton_Click;
                // Delete is visible only while the discussion's EditableProduct is true, and it
                // updates one way as that value changes.
                removeButton.SetBinding(global::Microsoft.UI.Xaml.UIElement.VisibilityProperty, new global::Microsoft.UI.Xaml.Data.Binding
                {
                    Source = vmDiscussion,
                    Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay,
                    Path = new global::Microsoft.UI.Xaml.PropertyPath("EditableProduct"),
                    Converter = new BooleanToVisibilityConverter()
                });

                var copyButton = new DSButton()
                {
                    DSButtonStyle = DSButtonStyle.Link,
                    DSButtonType = DSButtonType.Primary,
                    DSIconType = DSIconType.CopyContent,
                    Tag = panel,
                    Margin = new global::Microsoft.UI.Xaml.Thickness(0, 0, 0, 8)
                };
                copyButton.Click += copyButton_Click;
                buttonsPanel.Children.Add(copyButton);
                buttonsPanel.Children.Add(removeButton);
                global::Microsoft.UI.Xaml.Controls.Grid.SetColumn(buttonsPanel, 0);
                panel.Children.Add(buttonsPanel);
            }

            // The row's Tag is the discussion view model; removal, copy and product removal all
            // read it back from here.
            panel.Tag = vmDiscussion;
            return panel;
        }

        /// <summary>
        /// Links each field config in the template to the config of the field named as its
        /// controlling field, finding names in a map built from the same section's field configs. A
        /// field whose controlling field is empty or not in this section keeps its current
        /// ControllingField.
        /// </summary>
        private void UpdateControllingFields()
        {
            if (_describeSection == null) 
            {
                return;
            }

            Dictionary<string, DescribeFieldConfig> nameToConfig = _describeSection.PageFields.OfType<DescribeFieldConfig>().ToDictionarySafe(f => f.GetFieldName(), f => f);

            foreach (var pageField in _describeSection.PageFields)
            {
                if (pageField is DescribeFieldConfig fieldConfig)
                {
                    string controllingField = fieldConfig.DefnField?.ControllingField;
                    if (!string.IsNullOrEmpty(controllingField) && nameToConfig.TryGetValue(controllingField, out var controllingFieldConfig))
                    {
                        fieldConfig.ControllingField = controllingFieldConfig;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a row, asking first when its discussion has an account tactic that some call
        /// objective references and HasAccountTacticAlreadySelected returns false. Yes removes the
        /// row and no does nothing. Any other row, including one without a tactic, is removed at
        /// once.
        /// </summary>
        private void removeButton_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            var button = sender as global::Microsoft.UI.Xaml.Controls.Button;
            if (button == null)
            {
                return;
            }
            var section = button.Tag as global::Microsoft.UI.Xaml.FrameworkElement;
            if (section != null)
            {
                string accountTacticId = null;
                MCallDiscussion callDiscussion = null;
                var vmCallDiscussion = section.Tag as VMCallDiscussion;
                if (vmCallDiscussion != null)
                {
                    callDiscussion = vmCallDiscussion.Model as MCallDiscussion;
                    if (callDiscussion != null)
                    {
                        accountTacticId = callDiscussion.account_tactic__v;
                    }
                }

                if (!string.IsNullOrEmpty(accountTacticId) && HasCallObjectivesRelatedToAccountTactic(accountTacticId) && !CallData.HasAccountTacticAlreadySelected(accountTacticId))
                {
                    // Fallback text, used when the message catalog has no entry for this key.
                    string titleMessage = "Selected Call Objectives will be removed from this Call Report.  Would you like to continue?";
                    TortenexWarningYesNo removeCallDiscussionConfirmation = new TortenexWarningYesNo(msg: MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ALERT_TO_REMOVE_CALLOBJECTIVE, MessageCatalogConstants.MSG_CAT_CALLREPORT, titleMessage), action: (obj, arg) => { RemoveCallDiscussion(section); }, noAction: (obj, arg) => { return; });
                    removeCallDiscussionConfirmation.Show(button);
                    return;
                }
    
                RemoveCallDiscussion(section);
            }
        }

        /// <summary>
        /// Removes the row from the items control even when its Tag is not a discussion. For a
        /// discussion it then drops it from the call data. When the call data says the tactic is
        /// not already selected, it also clears that tactic's relation on call objectives. Finally
        /// it refreshes the discussions' product read-only state. A missing model gives an empty
        /// tactic id.
        /// </summary>
        private void RemoveCallDiscussion(global::Microsoft.UI.Xaml.FrameworkElement section)
        {

            if(CallData == null)
            {
                return;
            }
            _itemsControl.Items.Remove(section);
            var vmCallDiscussion = section.Tag as VMCallDiscussion;
            if (vmCallDiscussion != null)
            {
                string accountTacticId = ((vmCallDiscussion.Model as MCallDiscussion)?.account_tactic__v) ?? string.Empty;
                if (!CallData.HasAccountTacticAlreadySelected(accountTacticId))
                {
                    CallData.CallDisucssions.Remove((VMCallDiscussion)section.Tag);
                    CallData.RemoveAccountTacticRelationOnCallObjective(accountTacticId);
                }
                else
                {
                    CallData.CallDisucssions.Remove((VMCallDiscussion)section.Tag);
                }
                CallData.UpdateCallDiscProdReadOnly();        
            }
        }

        /// <summary>
        /// Scans the call objectives for one whose model has the same account tactic id, compared
        /// with string equality; false when there is no call data.
        /// </summary>
        private Boolean HasCallObjectivesRelatedToAccountTactic(string accountTacticId)
        {
            if (CallData != null)
            {
                foreach (VMCallObjectiveInCallReport vmCallObjective in CallData.CallObjectives)
                {
                    var callObjectiveModel = vmCallObjective.Model as MCallObjective;
                    if (callObjectiveModel?.account_tactic__v == accountTacticId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Appends a row for a clone of the clicked row's discussion. buildSection cannot return
        /// null here, because copy buttons exist only on rows built from a template and the
        /// template never changes after construction.
        /// </summary>
        private void copyButton_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if(CallData == null)
            {
                return;
            }
            var button = sender as global::Microsoft.UI.Xaml.Controls.Button;
            if (button == null)
            {
                return;
            }
            var section = button.Tag as global::Microsoft.UI.Xaml.FrameworkElement;
            if (section != null)
            {
                var vmCallDiscussion = section.Tag as VMCallDiscussion;
                if (vmCallDiscussion != null)
                {
                    var copyItem = buildSection(this.CallData.CloneCallDiscussionSection(vmCallDiscussion));
                    _itemsControl.Items.Add(copyItem);
                }
            }

        }

        /// <summary>
        /// Drops every row whose discussion's product key equals one of the removed products' keys.
        /// Each such discussion is removed from the call data, and its tactic relation is removed
        /// from call objectives without the already-selected check used on delete. Rows are
        /// collected in a set and taken out of the items control only after the scan, since Items
        /// is being enumerated. All removed keys, matched or not, are then passed to the call data.
        /// Example: removing product A with rows keyed A, B, A removes the first and third rows and
        /// passes {A}.
        /// </summary>
        public void ProductsRemoved(IList<CallProduct> products)
        {
            if(CallData == null)
            {
                return;
            }
            if (products == null || products.Count == 0)
            {
                return;
            }

            var wereRemovedFromDiscussionsSections = new HashSet<global::Microsoft.UI.Xaml.FrameworkElement>();
            var removeFromAllSections = new HashSet<string>();

            foreach (var product in products)
            {
                foreach (var item in _itemsControl.Items)
                {
                    var itemFramework = item as global::Microsoft.UI.Xaml.FrameworkElement;
                    if (itemFramework != null)
                    {
                        var callDiscussion = itemFramework.Tag as VMCallDiscussion;
                        if (callDiscussion != null)
                        {
                            string productKey = ((callDiscussion.Model as MCallDiscussion)?.ProductKey);
                            if (productKey != null && productKey.Equals(product.Product.ProductKey))
                            {
                                wereRemovedFromDiscussionsSections.Add(item as global::Microsoft.UI.Xaml.FrameworkElement);
                                CallData.CallDisucssions.Remove(callDiscussion);
                                // The cast cannot be null here, because a non-null product key was
                                // just read from the same model.
                                CallData.RemoveAccountTacticRelationOnCallObjective((callDiscussion.Model as MCallDiscussion).account_tactic__v);
                            }              
                        }
                    }
                }
                removeFromAllSections.Add(product.Product.ProductKey);
            }

            //Remove from UI all discussions that product was removed
            foreach (var section in wereRemovedFromDiscussionsSections)
            {
                _itemsControl.Items.Remove(section);
            }

            CallData.RemoveProductFromDiscussions(removeFromAllSections);           
        }

        /// <summary>
        /// For each product, adds it to every discussion in the call data at that moment. Then,
        /// when a template exists, it creates a new discussion keyed to that product and appends
        /// its row. Does nothing without call data, products or a described discussion object.
        /// </summary>
        internal void ProductsAdded(List<CallProduct> products)
        {
            if (CallData == null)
            {
                return;
            }
            if (products == null || products.Count == 0)
            {
                return;
            }
            if (_metadataProvider.GetDescribeObjectResult("call2_discussion__v") == null)
            {
                return;
            }

            foreach (CallProduct product in products)
            {

                // The discussion created below for this product is created after this loop, so it
                // is not among those receiving the product here.
                foreach (var CallDiscussion in CallData.CallDisucssions)
                {
                    CallDiscussion.AddProduct(product.Product);
                }
                if (_describeSection != null)
                {
                    var addedDiscussion = CallData.addNewCallDiscussionSection(product.Product.ProductKey);
                    var section = buildSection(addedDiscussion);
                    if (section != null)
                    {
                        _itemsControl.Items.Add(section);
                    }
                }
            }
        }    
    }
}
