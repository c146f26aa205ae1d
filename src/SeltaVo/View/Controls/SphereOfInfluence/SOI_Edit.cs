/*
 * Builds and runs an editor for one affiliation between a parent and a child record. On load it
 * fills labels and combo boxes from the view model and the child's stored values, and creates one
 * control per custom attribute. Each field is shown as editable or read-only according to
 * view-model flags, field-access checks and the out-of-territory mode. Influence and relationship
 * strength drive a line-and-arrowhead drawing on a canvas, which is redrawn whenever either combo
 * box changes. On save, the chosen values are written onto the child's affiliation model and
 * copied onto a new or loaded affiliation view model, which is validated and saved before the
 * hosting flyout is hidden. Custom multi-picklist selections are kept in a dictionary keyed by
 * field name that the load step fills, the selection handler replaces and the save step reads;
 * other custom values are found again at save by control name.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using Windows.Foundation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using SeltaVo.View.Controls.SphereOfInfluence;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.SphereOfInfluence;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultObject;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Exceptions;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.Model;
using SeltaVo.ViewModel.Interfaces;
using System.Text.Json;
using Tortenex.CrmDesktop.Common.Constants;
using SeltaVo.Model.Interfaces;
using SeltaVo.Utils;

namespace SeltaVo.View.Controls.SphereOfInfluence
{
        public sealed partial class SOI_Edit : Microsoft.UI.Xaml.Controls.UserControl
    {
        /// <summary>
        /// Set to true near the end of btnSave_Click, after the validate-and-save attempt and just
        /// before the flyout is hidden; it stays false when the new-record path returns early.
        /// </summary>
        public bool IsSaved = false;

        /// <summary>
        /// Hosting flyout; hidden after a save or before adding an account, and released by
        /// Cleanup.
        /// </summary>
        Flyout flyCaller;
        /// <summary>
        /// The affiliation being edited; its Affiliation model receives the edited values on save
        /// and supplies the initial role, influence, strength, comments and custom values.
        /// </summary>
        ViewModel.SphereOfInfluence.SOI_Affiliation dataChild;
        /// <summary>
        /// The other side of the affiliation; supplies the main account name and icon, and its
        /// out-of-territory flag helps decide whether the save buttons are shown.
        /// </summary>
        ViewModel.SphereOfInfluence.IAffiliation dataParent;
        private TortenexMultiPicklistControl _mpTherapeuticArea;

        /// <summary>
        /// When true, editable combo boxes are swapped for read-only text, the save button is
        /// hidden and the add-account button may be shown instead.
        /// </summary>
        private bool _isOutOfTerritory = false;
        /// <summary>
        /// Resolved from the service locator when the instance is created; used for the default
        /// affiliation object type and the comments field's maximum length.
        /// </summary>
        private  readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        private ViewModel.VMSOI _viewModel;

        /// <summary>
        /// Only used to forward Button_Click.
        /// </summary>
        private SOI _soi;

        /// <summary>
        /// Therapeutic-area options whose keys appear in the child's stored value; bound as the
        /// multi-select's selected items and joined into the read-only text.
        /// </summary>
        private List<MyKeyValue> therapeuticAreasSelected;
        /// <summary>
        /// All therapeutic-area options as MyKeyValue pairs, rebuilt on each load when the section
        /// is shown; it is left unset when ShowTherapeuticArea is false but is still assigned as
        /// the multi-select's source.
        /// </summary>
        private ObservableCollection<MyKeyValue> allTherapeuticItems;
        /// <summary>
        /// Current selection per editable custom multi-picklist, keyed by field name; created on
        /// the first such field during load, replaced by CustomMSPOnSelectionChangedEvent and read
        /// by GetCustomFieldValue at save.
        /// </summary>
        private Dictionary<string, List<TortenexPicklistEntry>> customSelectedEntries;

        /// <summary>
        /// Only stores its arguments; all UI filling waits for UserControl_Loaded. With
        /// isOutOfTerritory left at false, the full editable layout is used.
        /// </summary>
        public SOI_Edit(Flyout flyCaller, ViewModel.SphereOfInfluence.IAffiliation dataParent, ViewModel.SphereOfInfluence.SOI_Affiliation dataChild, ViewModel.VMSOI viewModel, SOI soi, bool isOutOfTerritory = false)
        {
            _viewModel = viewModel;
            _isOutOfTerritory = isOutOfTerritory;
            this.flyCaller = flyCaller;
            this.dataChild = dataChild;
            this.dataParent = dataParent;
            this.InitializeComponent();
            this._soi = soi;
        }

        /// <summary>
        /// Drops the held records and flyout and cleans up the multi-picklist view model when both
        /// it and the control are set. The save and add-account handlers dereference dataChild and
        /// flyCaller, so they must not run after this.
        /// </summary>
        public void Cleanup()
        {
            dataChild = null;
            dataParent = null;
            if (flyCaller != null)
            {
                flyCaller = null;
            }

            if (_mpTherapeuticArea != null && _mpTherapeuticArea.VM != null)
            {
                _mpTherapeuticArea.VM.Cleanup();
            }
        }

        /// <summary>
        /// The order of steps matters: therapeutic options and selections are built before being
        /// bound, and GetCustomFieldsInfo must run before the custom-field loop because it loads
        /// the static attribute list that loop and btnSave_Click iterate.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            labelTitle.Text = dataChild.Name;

            btnSave.Content = _viewModel.LabelSave;
            btnAddAccount.Content = _viewModel.LabelAddAccount;

            labelInfluence.Text = _viewModel.LabelInfluence;
            labelRelationshipStrength.Text = _viewModel.LabelRelationshipStrength;
            labelRole.Text = _viewModel.LabelRole;
            labelTherapeuticArea.Text = _viewModel.LabelTherapeuticArea;
            labelComments.Text = _viewModel.LabelComments;

            // The strength section appears only when the view model allows it; the combo box is
            // used when the field is editable and the control is not in out-of-territory mode,
            // otherwise a read-only text shows the label.
            if (_viewModel.ShowRelationshipStrength)
            {
                sectionRelationshipStrength.Visibility = Visibility.Visible;
                if (_viewModel.RelationshipStrengthEditable && !_isOutOfTerritory)
                {
                    cbRelationshipStrength.Visibility = Visibility.Visible;
                    txtRelationshipStrength.Visibility = Visibility.Collapsed;
                }
                else
                {
                    cbRelationshipStrength.Visibility = Visibility.Collapsed;
                    txtRelationshipStrength.Visibility = Visibility.Visible;
                }
            }
            else
            {
                sectionRelationshipStrength.Visibility = Visibility.Collapsed;
            }

            if (_viewModel.ShowTherapeuticArea)
            {
                if(therapeuticAreasSelected == null)
                {
                    therapeuticAreasSelected = new List<MyKeyValue>();
                }

                sectionTherapeuticArea.Visibility = Visibility.Visible;
 
                // Each picklist entry becomes a MyKeyValue with the entry's Value as key and its
                // Label as value, the same shape the other combo boxes use.
                ObservableCollection<TortenexPicklistEntry> picklistEntries = _viewModel.DataAffiliationTherapeuticArea;
                allTherapeuticItems = new ObservableCollection<SeltaVo.ViewModel.MyKeyValue>();
                foreach (TortenexPicklistEntry entry in picklistEntries)
                {
                    allTherapeuticItems.Add(new SeltaVo.ViewModel.MyKeyValue(entry.Value,entry.Label));
                }

                if(dataChild.TherapeuticArea != null)
                {
                    // The stored value is a semicolon-separated key list. For example, "onc;card"
                    // checked against options onc and neuro selects only onc. Each key adds its
                    // first matching option, keys with no option are dropped, and the selection
                    // follows the order of the stored string.
                    string[] selectedItems = dataChild.TherapeuticArea.Split(";");
                    foreach(string selected in selectedItems)
                    {
                        foreach (SeltaVo.ViewModel.MyKeyValue val in allTherapeuticItems)
                        {
                            if (val.Key.Equals(selected))
                            {
                                therapeuticAreasSelected.Add(val);
                                break;
                            }
                        }
                    }
                }
                // The editable multi-select is used only when the view model marks the area
                // editable and the control is not in out-of-territory mode; otherwise the
                // read-only text is shown.
                if(_viewModel.TherapeuticAreaEditable && !_isOutOfTerritory)
                {
                    txtTherapeuticArea.Visibility = Visibility.Collapsed;
                    TherapeuticAreaMSP.Visibility = Visibility.Visible;
                }
                else
                {
                    TherapeuticAreaMSP.Visibility = Visibility.Collapsed;
                    txtTherapeuticArea.Visibility = Visibility.Visible;
                }
            }
            else
            {
                sectionTherapeuticArea.Visibility = Visibility.Collapsed;
            }
            // Source, selection and placeholder are assigned whether or not the section is
            // visible.
            TherapeuticAreaMSP.MultiSelectComboBoxSource = allTherapeuticItems;
            TherapeuticAreaMSP.SelectedItems = therapeuticAreasSelected;
            TherapeuticAreaMSP.DefaultText = _viewModel.LabelSelect;

            if (dataChild != null && dataChild.Affiliation != null){ 
                // Decl.. Affiliation Type/Business Rules
                var objectType = string.IsNullOrEmpty(dataChild.Affiliation.object_type__v)
                    ? _metadataProvider.GetDefaultObjectTypeId("affiliation__v")
                    : dataChild.Affiliation.object_type__v;
                // The object type comes from the affiliation, or the metadata default for
                // "affiliation__v" when it is empty. If there is no affiliation, this call is
                // skipped and the loop below uses whatever attribute list was last loaded.
                SeltaVo.ViewModel.SphereOfInfluence.SOI_Utils.GetCustomFieldsInfo(objectType);
            }
            
            // Custom Fields
            foreach (SOI_Affiliation_CustomAttribute item in SeltaVo.ViewModel.SphereOfInfluence.SOI_Utils.DataAffiliationCustomAttributes)
            {
                // Each custom attribute gets a two-row grid: an auto-height label row and a star
                // row for the value control.
                Grid gridCustomField = new Grid();
                gridCustomField.Margin = new Thickness(16, 0, 16, 12);
         
                gridCustomField.RowDefinitions.AddAll(new []
                {
                    new RowDefinition() {Height = GridLength.Auto},
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
                });

                var fieldLabelControl = new TextBlock
                {
                    Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey
                        .BodySmall),
                    Text = item.fieldLabel,
                    Margin = new Thickness(0,0,0,8),
                };
                Grid.SetRow(fieldLabelControl, 0);
                gridCustomField.Children.Add(fieldLabelControl);

                // Editable attributes become a multi-select or a single combo box only when not in
                // out-of-territory mode; every other case gets a read-only text box.
                if (item.CustomAttributeEditable && !_isOutOfTerritory)
                {
                    // Editable => PL Combobox
                    if (item.IsMultiPicklist)
                    {
                        if(customSelectedEntries == null){
                            customSelectedEntries = new Dictionary<string, List<TortenexPicklistEntry>>();
                        }

                        // Picklist entries form the outer loop, so the selection follows picklist
                        // order, not stored order. Each match is copied into a new entry with the
                        // same label and value. An empty or null stored value yields an empty
                        // selection.
                        var value = dataChild.GetCustomValueByName(item.fieldName);
                        var selectedValues = new List<TortenexPicklistEntry>();
                        if (!string.IsNullOrEmpty(value))
                        {
                            var fieldValues = value.Split(';');
                            foreach (var pickListValue in item.DataPicklistEntries)
                            {
                                foreach (var fieldValue in fieldValues)
                                {
                                    if (pickListValue.Value.Equals(fieldValue))
                                    {
                                        selectedValues.Add(new TortenexPicklistEntry(pickListValue.Label, pickListValue.Value, false));
                                        break;
                                    }
                                }
                            } 
                        }

                        // The same list instance becomes the control's SelectedItems; the
                        // selection handler later replaces the dictionary entry with a new list.
                        customSelectedEntries[item.fieldName] = selectedValues;

                        var mpCustom = new Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox.MultiSelectComboBox()
                        {
                            DisplayMemberPath = "Label",
                            MultiSelectComboBoxSource = item.DataPicklistEntries,
                            SelectedItems = customSelectedEntries[item.fieldName],
                            Tag = item.fieldName,
                            DefaultText = _viewModel.LabelSelect
                        };
                        // The Tag holds the field name so the single shared handler knows which
                        // dictionary entry to replace.
                        mpCustom.SelectionChangedEvent += CustomMSPOnSelectionChangedEvent;
                        
                        Grid.SetRow(mpCustom, 1);
                        gridCustomField.Children.Add(mpCustom);
                    }
                    else
                    {
                        // The name "Custom_PL_" plus field name is what GetCustomFieldValue looks
                        // up with FindName at save. The selected item is the first entry whose
                        // Value equals the stored value; with no match it stays null and the
                        // placeholder shows.
                        ComboBox comboBox = new ComboBox
                        {
                            Name = "Custom_PL_" + item.fieldName,
                            ItemsSource = item.DataPicklistEntries,
                            SelectedItem = item.DataPicklistEntries.FirstOrDefault(x =>
                                x.Value.Equals(
                                    dataChild.GetCustomValueByName(item.fieldName))),
                            Style = Application.Current.Resources["PageFieldComboBoxStyle"] as Microsoft.UI.Xaml.Style,
                            VerticalAlignment = VerticalAlignment.Center,
                            PlaceholderText = _viewModel.LabelSelect,
                        };
                        Grid.SetRow(comboBox, 1);
                        gridCustomField.Children.Add(comboBox);
                    }
                }
                else
                {
                    // Read only => Text Box
                    string fieldValue = dataChild.GetCustomValueByName(item.fieldName);
                    // Named "Custom_TX_" plus field name for lookup at save. Its text holds the
                    // labels that SOI_Utils matches to the stored keys, not the raw keys.
                    TextBox txBox = new TextBox
                    {
                        Name = "Custom_TX_" + item.fieldName,
                        Style = Application.Current.Resources["TortenexValueTextBoxStyle"] as Microsoft.UI.Xaml.Style,
                        VerticalAlignment = VerticalAlignment.Top,
                        Text = SOI_Utils.GetMatchingPicklistValuesFromKeys(item.DataPicklistEntries, fieldValue)
                    };
                    Grid.SetRow(txBox, 1);
                    gridCustomField.Children.Add(txBox);
                }

                // Add to UI
                sectionCustomFields.Children.Add(gridCustomField);
            }

            // In normal mode, save is shown only when neither the parent nor the child is out of
            // territory, and add-account is hidden. In out-of-territory mode, save is hidden, and
            // add-account with its button grid appears only when network customer master mode is
            // enabled.
            if (!_isOutOfTerritory)
            {
                //send buttons only available in regular flyout. out of flyout is very small and I don't have the room. this function is available in list anyway
                if (!dataParent.IsOutofTerritory && !dataChild.IsOutofTerritory)
                {
                    this.DialogButtonGrid.Visibility = btnSave.Visibility = Visibility.Visible;
                }
                else
                {
                    this.DialogButtonGrid.Visibility = btnSave.Visibility = Visibility.Collapsed;
                }

                this.btnAddAccount.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnSave.Visibility = Visibility.Collapsed;
                btnAddAccount.Visibility = DialogButtonGrid.Visibility =
                    ServiceLocator.Current.GetInstance<ITortenexAccountSettingsProvider>().IsNetworkCustomerMasterModeEnabled ? Visibility.Visible : Visibility.Collapsed;
            }

            // Main Account
            acctNameMain.Text = dataParent.Name;

            // Child Account.
            acctNameChild.Text = dataChild.Name;

            // The image sources reuse the URIs of the parent's and child's own icons.
            imgMainImage.UriSource = dataParent.Icon.UriSource;
            imgChildImage.UriSource = dataChild.Icon.UriSource;


            // Roles.
            cbRole.ItemsSource = _viewModel.DataAffiliationRole;

            // Uses the FirstOrDefault overload with an explicit default: the option whose key
            // equals the child's role, or else the first option. For example, a stored role
            // missing from the list preselects the first role. The result is null only when the
            // list is empty, which is why txtRole uses ?. for its mirror text.
            MyKeyValue firstRole = _viewModel.DataAffiliationRole.FirstOrDefault(x => x?.Key == dataChild.Role, _viewModel.DataAffiliationRole.FirstOrDefault());
            cbRole.SelectedItem = firstRole;
            cbRole.PlaceholderText = _viewModel.LabelSelect;
            txtRole.Text = firstRole?.Value;

            // Influences.
            cbInfluence.ItemsSource = _viewModel.DataAffiliationInfluence;

            // Same lookup rule as role: the matching influence key, or else the first influence
            // option.
            MyKeyValue firstInfluence = _viewModel.DataAffiliationInfluence.FirstOrDefault(x => x?.Key == dataChild.Influence, _viewModel.DataAffiliationInfluence.FirstOrDefault());
            cbInfluence.SelectedItem  = firstInfluence;
            cbInfluence.PlaceholderText = _viewModel.LabelSelect;
            txtInfluence.Text = firstInfluence?.Value;

            //Strengths.
            cbRelationshipStrength.ItemsSource = _viewModel.DataAffiliationRelationshipStrength;

            // Same rule for strength; txtRelationshipStrength shows the label for the read-only
            // layout.
            MyKeyValue firstRelationshipStrength = _viewModel.DataAffiliationRelationshipStrength.FirstOrDefault(x => x?.Key == dataChild.RelationshipStrength, _viewModel.DataAffiliationRelationshipStrength.FirstOrDefault());
            cbRelationshipStrength.SelectedItem = firstRelationshipStrength;
            cbRole.PlaceholderText = _viewModel.LabelSelect;
            cbRelationshipStrength.PlaceholderText = _viewModel.LabelSelect;
            txtRelationshipStrength.Text = firstRelationshipStrength?.Value;

            // Comments picklist.
            textCommentsPicklist.ItemsSource = _viewModel.DataAffiliationCommentsPicklist;
            // Same rule for the comments picklist; its label is reused below for the read-only
            // comment text.
            MyKeyValue firstComment = _viewModel.DataAffiliationCommentsPicklist.FirstOrDefault(x => x?.Key == dataChild.Comment, _viewModel.DataAffiliationCommentsPicklist.FirstOrDefault());
            textCommentsPicklist.SelectedItem = firstComment;
            textCommentsPicklist.PlaceholderText = _viewModel.LabelSelect;

            // Comments text.
            textComments.Text = dataChild.Affiliation.comments__v ?? string.Empty;
            // Read-only therapeutic text joins the selected labels with ", ", giving an empty
            // string when nothing is selected.
            txtTherapeuticArea.Text = string.Join(", ", therapeuticAreasSelected?.Select(x => x.Value) ?? Enumerable.Empty<string>());

            // The read-only comment shows the picklist label in picklist mode, otherwise the raw
            // stored comment.
            if (_viewModel.IsCommentsPicklist)
            {
                textCommentsOT.Text = firstComment?.Value;
            }
            else
            {
                textCommentsOT.Text = dataChild.Affiliation.comments__v ?? string.Empty;
            }

            // no more button for out of territory or new accounts
            if (_isOutOfTerritory || dataChild.IsNew)
                btnMore.Visibility = Visibility.Collapsed;

            // Comments (Picklist or TextField)
            if (SOI_Utils.IsCommentFieldAccessable(out bool isEnabled))
            {
                // The return value of IsCommentFieldAccessable decides visibility, while its out
                // value only enables or disables the inputs, so an accessible but non-editable
                // comment is shown disabled.
                textCommentsPicklist.IsEnabled = isEnabled;
                textComments.IsEnabled = isEnabled;
                labelComments.Visibility = Visibility.Visible;
                if (!_isOutOfTerritory) 
                {
                    // In normal mode only one comment input is visible; GetSoiComment relies on
                    // the picklist's visibility to decide which one to read.
                    if (_viewModel.IsCommentsPicklist)
                    {
                        textComments.Visibility = Visibility.Collapsed;
                        textCommentsPicklist.Visibility = Visibility.Visible;
                        textCommentsOT.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        textComments.Visibility = Visibility.Visible;
                        // The text box's MaxLength comes from field metadata when the field
                        // exists; otherwise the control keeps its own default.
                        Field commentObject = _metadataProvider.GetObjectField("comments__v", "affiliation__v");
                        if (commentObject != null)
                            textComments.MaxLength = commentObject.MaxLength;

                        textCommentsPicklist.Visibility = Visibility.Collapsed;
                        textCommentsOT.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    textComments.Visibility = Visibility.Collapsed;
                    textCommentsPicklist.Visibility = Visibility.Collapsed;
                    textCommentsOT.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // Comments hidden
                textCommentsPicklist.IsEnabled = false;
                textCommentsPicklist.Visibility = Visibility.Collapsed;
                textComments.IsEnabled = false;
                textComments.Visibility = Visibility.Collapsed;
                labelComments.Visibility = Visibility.Collapsed;
                textCommentsOT.Visibility = Visibility.Collapsed;
            }

            // Influence
            if (SOI_Utils.IsInfluenceFieldAccessable(out isEnabled) && isEnabled)
            {
                // Reached only when the influence field is both accessible and enabled; unlike
                // role and comments, an accessible but disabled influence falls to the else branch
                // and is hidden completely.
                if (!_isOutOfTerritory)
                {
                    cbInfluence.IsEnabled = isEnabled;
                    cbInfluence.Visibility = Visibility.Visible;
                    labelInfluence.Visibility = Visibility.Visible;
                    txtInfluence.Visibility = Visibility.Collapsed;
                }
                else
                {
                    labelInfluence.Visibility = Visibility.Visible;
                    cbInfluence.Visibility = Visibility.Collapsed;
                    txtInfluence.Visibility = Visibility.Visible;
                }
            }
            else
            {
                cbInfluence.IsEnabled = false;
                cbInfluence.Visibility = Visibility.Collapsed;
                labelInfluence.Visibility = Visibility.Collapsed;
                txtInfluence.Visibility = Visibility.Collapsed;
            }

            // Role
            if (SOI_Utils.IsRoleFieldAccessable(out isEnabled))
            {
                // An accessible role is shown; in normal mode the combo box is enabled only if the
                // out value allows it, and in out-of-territory mode the read-only text is used.
                if (!_isOutOfTerritory)
                {
                    cbRole.IsEnabled = isEnabled;
                    cbRole.Visibility = Visibility.Visible;
                    labelRole.Visibility = Visibility.Visible;
                    txtRole.Visibility = Visibility.Collapsed;
                }
                else
                {
                    cbRole.Visibility = Visibility.Collapsed;
                    labelRole.Visibility = Visibility.Visible;
                    txtRole.Visibility = Visibility.Visible;
                }
            }
            else
            {
                cbRole.IsEnabled = false;
                cbRole.Visibility = Visibility.Collapsed;
                labelRole.Visibility = Visibility.Collapsed;
                txtRole.Visibility = Visibility.Collapsed;
            }

            // The first drawing uses the stored influence and strength, not the combo selections.
            // The strength key sets the thickness: "0__v" gives 2, "1__v" 6, "2__v" 10, and any
            // other value 2. RenderArrow reads the canvas's actual size, so it needs the canvas
            // laid out; here the call is passed to ThreadingUtil.ForceOnUILow instead of running
            // inline.
            int arrowDirection = GetArrowDirection(dataChild.Influence);
            string arrowStrength = dataChild.RelationshipStrength;
            ThreadingUtil.ForceOnUILow(() =>
            {
                switch (arrowStrength)
                {
                    case "0__v":
                        RenderArrow(arrowDirection, 2);
                        break;
                    case "1__v":
                        RenderArrow(arrowDirection, 6);
                        break;
                    case "2__v":
                        RenderArrow(arrowDirection, 10);
                        break;
                    default:
                        RenderArrow(arrowDirection, 2);
                        break;
                }
            });
        }

        /// <summary>
        /// Ignores senders that are not the multi-select or have no string Tag. A null selection
        /// list is stored as an empty list, so the field saves as an empty string.
        /// </summary>
        private void CustomMSPOnSelectionChangedEvent(object sender, IList e)
        {
            if (!(sender is Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox.MultiSelectComboBox mspPickListCombo) ||
                !(mspPickListCombo.Tag is string fieldName))
                return;
            var selectedValues = e?.OfType<TortenexPicklistEntry>().ToList() ?? new List<TortenexPicklistEntry>();
            customSelectedEntries[fieldName] = selectedValues;
        }
        /// <summary>
        /// Gets the Relationship Strength Arrow Direction.
        /// </summary>
        /// <param name="influence">SOI Influence.</param>
        /// <returns>The Arrow Direction.</returns>
        private int GetArrowDirection(string influence)
        {
            // Maps influence keys to arrow directions: "no_influence__v" gives 0 (no head),
            // "is_influenced__v" gives 1 (head on the left) and "has_influence__v" gives 2 (head
            // on the right). Null or unknown keys also give 0; Equals is called on the literal, so
            // null does not throw.
            int arrowDirection = 0;
            if ("no_influence__v".Equals(influence))
            {
                arrowDirection = 0;
            }
            else if ("is_influenced__v".Equals(influence))
            {
                arrowDirection = 1;
            }
            else if ("has_influence__v".Equals(influence))
            {
                arrowDirection = 2;
            }
            return arrowDirection;
        }

        /// <summary>
        /// Clears the canvas and draws a horizontal line at mid-height from x=2 to width-2, grey
        /// for direction 0 and blue otherwise. Directions 1 and 2 add a filled triangle 10 wide and
        /// 10 tall at the left or right end. At that end the line is pulled back by 5 for thickness
        /// 6 and by 10 for other thicknesses except 2, so the thick stroke does not run past the
        /// tip.
        /// </summary>
        private void RenderArrow(int direction, double arrowThichness = 2)
        {
            myCanvas.Children.Clear();

            Microsoft.UI.Xaml.Shapes.Line myLine = new Microsoft.UI.Xaml.Shapes.Line();
            myLine.X1 = 2;
            myLine.Y1 = myCanvas.ActualHeight / 2;
            myLine.X2 = myCanvas.ActualWidth-2;
            myLine.Y2 = myCanvas.ActualHeight / 2;
            if (direction == 0)
            {
                myLine.Stroke = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.CR_Gray177);
            } 
            else
            {
                myLine.Stroke = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.CR_VibrantBlue);
            }
            
            myLine.StrokeThickness = arrowThichness;
            // The line is added before its endpoints are adjusted below; the adjustments change
            // the same object, so the final coordinates are the ones rendered.
            myCanvas.Children.Add(myLine);

            if (direction == 1)
            {
                if (arrowThichness == 2)
                {
                    myLine.X1 = 2;
                    myLine.Y1 = myCanvas.ActualHeight / 2;
                    myLine.X2 = myCanvas.ActualWidth - 2;
                    myLine.Y2 = myCanvas.ActualHeight / 2;
                } 
                else if (arrowThichness == 6)
                {
                    // Thickness 6 pulls the left end in by 5; any thickness other than 2 or 6
                    // takes the next branch and pulls it in by 10.
                    myLine.X1 = 2+5;
                    myLine.Y1 = myCanvas.ActualHeight / 2;
                    myLine.X2 = myCanvas.ActualWidth - 2;
                    myLine.Y2 = myCanvas.ActualHeight / 2;
                }
                else
                {
                    myLine.X1 = 2+10;
                    myLine.Y1 = myCanvas.ActualHeight / 2;
                    myLine.X2 = myCanvas.ActualWidth - 2;
                    myLine.Y2 = myCanvas.ActualHeight / 2;
                }
     
                Microsoft.UI.Xaml.Shapes.Polygon myArrow = new Microsoft.UI.Xaml.Shapes.Polygon();
                myArrow.Stroke = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.CR_VibrantBlue);
                myArrow.StrokeThickness = arrowThichness;
                myArrow.Fill = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.CR_VibrantBlue);
                
                // Tip at the line's left end, with the base 10 to the right and 5 above and below,
                // so the head points left.
                Point point1 = new Point(myLine.X1, myLine.Y1);
                Point point2 = new Point(point1.X + 10, point1.Y - 5);
                Point point3 = new Point(point1.X + 10, point1.Y + 5);

                myArrow.Points.Add(point1);
                myArrow.Points.Add(point2);
                myArrow.Points.Add(point3);

                myCanvas.Children.Add(myArrow);
            }

            if (direction == 2)
            {
                if (arrowThichness == 2)
                {
                    myLine.X1 = 2;
                    myLine.Y1 = myCanvas.ActualHeight / 2;
                    myLine.X2 = myCanvas.ActualWidth - 2;
                    myLine.Y2 = myCanvas.ActualHeight / 2;
                }
                else if (arrowThichness == 6)
                {
                    myLine.X1 = 2;
                    myLine.Y1 = myCanvas.ActualHeight / 2;
                    // Example: canvas 200 wide and 20 high at thickness 6 gives a line from (2,10)
                    // to (193,10).
                    myLine.X2 = myCanvas.ActualWidth - 2 -5;
                    myLine.Y2 = myCanvas.ActualHeight / 2;
                }
                else
                {
                    myLine.X1 = 2;
                    myLine.Y1 = myCanvas.ActualHeight / 2;
                    myLine.X2 = myCanvas.ActualWidth - 2-10;
                    myLine.Y2 = myCanvas.ActualHeight / 2;
                }


                Microsoft.UI.Xaml.Shapes.Polygon myArrow = new Microsoft.UI.Xaml.Shapes.Polygon();
                myArrow.Stroke = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.CR_VibrantBlue);
                myArrow.StrokeThickness = arrowThichness;
                myArrow.Fill = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.CR_VibrantBlue);

                // Tip at the line's right end, with the base 10 to the left; in the example above
                // the triangle is (193,10), (183,5), (183,15).
                Point point1 = new Point(myLine.X2, myLine.Y2);
                Point point2 = new Point(point1.X - 10, point1.Y - 5);
                Point point3 = new Point(point1.X - 10, point1.Y + 5);

                myArrow.Points.Add(point1);
                myArrow.Points.Add(point2);
                myArrow.Points.Add(point3);

                myCanvas.Children.Add(myArrow);
            }
        }

        /// <summary>
        /// Nothing happens on pure deselection. Direction comes from the newly added influence, and
        /// thickness from GetRelationshipStrength, which reads the strength combo or the stored
        /// value.
        /// </summary>
        private void cbInfluence_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count < 1)
            {
                return;
            }

            if (e.AddedItems[0] is MyKeyValue influence)
            {
                switch (GetRelationshipStrength())
                {
                    case "0__v":
                        RenderArrow(GetArrowDirection(influence.Key), 2);
                        break;
                    case "1__v":
                        RenderArrow(GetArrowDirection(influence.Key), 6);
                        break;
                    case "2__v":
                        RenderArrow(GetArrowDirection(influence.Key), 10);
                        break;
                    default:
                        RenderArrow(GetArrowDirection(influence.Key), 2);
                        break;
                }
            }
        }

        /// <summary>
        /// Redraws only when an influence is already selected and a new strength is added; here the
        /// thickness comes straight from the new strength key, using the same 2/6/10 mapping.
        /// </summary>
        private void cbRelationshipStrength_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count < 1)
            {
                return;
            }

            if (cbInfluence.SelectedItem != null)
            {
                if (cbInfluence.SelectedItem is MyKeyValue MyKeyValue)
                {
                    if (e.AddedItems[0] is MyKeyValue MyRelationshipStrength)
                    {
                        switch (MyRelationshipStrength.Key)
                        {
                            case "0__v":
                                RenderArrow(GetArrowDirection(MyKeyValue.Key), 2);
                                break;
                            case "1__v":
                                RenderArrow(GetArrowDirection(MyKeyValue.Key), 6);
                                break;
                            case "2__v":
                                RenderArrow(GetArrowDirection(MyKeyValue.Key), 10);

                                break;
                            default:
                                RenderArrow(GetArrowDirection(MyKeyValue.Key), 2);

                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the Comment field value.
        /// </summary>
        /// <returns>Returns the Comment field value.</returns>
        private string GetSoiComment()
        {
            // The picklist key is used only in picklist mode, with the picklist visible and
            // holding a MyKeyValue. Otherwise the text box's text is returned trimmed; for example
            // "  note " becomes "note", and a null text becomes an empty string.
            if (_viewModel.IsCommentsPicklist &&
                textCommentsPicklist.Visibility == Visibility.Visible &&
                textCommentsPicklist.SelectedItem is MyKeyValue commentPicklist)
            {
                return commentPicklist.Key;
            }

            if (textComments.Text == null)
            {
                return string.Empty;
            }

            return textComments.Text.Trim();
        }

        /// <summary>
        /// Gets the relationship strength field value.
        /// </summary>
        /// <returns>The relationship strength value.</returns>
        private string GetRelationshipStrength()
        {
            // Starts from "0__v", which is returned when the section is hidden or no option is ==
            // the combo's selected item. A non-editable strength returns the child's stored value
            // unchanged.
            string relationshipStrengthKey = "0__v";
            if (_viewModel.ShowRelationshipStrength)
            {
                if (_viewModel.RelationshipStrengthEditable)
                {
                    foreach (MyKeyValue item in _viewModel.DataAffiliationRelationshipStrength)
                    {
                        if (item == cbRelationshipStrength.SelectedItem)
                        {
                            relationshipStrengthKey = item.Key;
                            break;
                        }
                    }
                }
                else
                {
                    // Use default
                    relationshipStrengthKey = dataChild.RelationshipStrength;
                }
            }

            return relationshipStrengthKey;
        }

        /// <summary>
        /// Gets the therapeutic area field value.
        /// </summary>
        /// <returns>The therapeutic area.</returns>
        private string GetTherapeuticArea()
        {
            // When the area is shown and editable, the selected keys are joined with ";"; for
            // example onc and card give "onc;card", and no selection gives "". Otherwise the
            // stored value is returned as is, which may be null.
            string therapeuticAreaKeys = string.Empty;
            if (_viewModel.ShowTherapeuticArea && _viewModel.TherapeuticAreaEditable)
            {
                therapeuticAreaKeys = string.Join(";", TherapeuticAreaMSP?.SelectedItems?.OfType<MyKeyValue>()?.Select(x => x.Key) ?? Array.Empty<string>());
            }
            else
            {
                therapeuticAreaKeys = dataChild.TherapeuticArea;
            }
            return therapeuticAreaKeys;
        }

        /// <summary>
        /// Saves the Child SOI.
        /// </summary>
        /// <param name="sender">Interface sender.</param>
        /// <param name="e">Click event arguments.</param>
        private void btnSave_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // SelectedValue/SelectedItem are not always populated at this point when you click multiple comboboxes.  Safer outside of EventArgs.
            var selectedRole = (MyKeyValue)cbRole.SelectedValue;
            // A null selection saves as an empty string; a selected value that is not a MyKeyValue
            // would make the cast throw.
            var selectedInfluence = (MyKeyValue)cbInfluence.SelectedValue;

            // The child's own model is updated first, so it carries the edits whatever the outcome
            // of the save below; those values are then copied onto the record being saved.
            dataChild.Affiliation.IsChanged_vod = true;
            dataChild.Affiliation.role__v = selectedRole == null ? string.Empty : selectedRole.Key;
            dataChild.Affiliation.influence__v = selectedInfluence == null ? string.Empty : selectedInfluence.Key;
            dataChild.Affiliation.relationship_strength__v = GetRelationshipStrength();

            dataChild.Affiliation.therapeutic_area__v = GetTherapeuticArea();


            //validate before setting, or let VC validation fire, gets user more familiar with types of errors
            dataChild.Affiliation.comments__v = GetSoiComment();

            SeltaVo.ViewModel.VMBase affDetail;
            MAffiliation MAffiliation;

            // Create
            if (dataChild.Affiliation.IsNew_vod)
            {
                // A new record is built with no id in the New state. If its model is not an
                // MAffiliation, the handler returns at once, leaving the flyout open and IsSaved
                // false.
                affDetail = ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>()
                    .CreateInstance(null, "affiliation__v", null,
                        SeltaVo.Metadata.eObjectState.New, null);

                SeltaVo.Model.MAffiliation newAffiliation = affDetail.Model as SeltaVo.Model.MAffiliation;
                if (newAffiliation == null)
                    return;

                // set fields missing from vmsoi
                newAffiliation.from_account__v = dataChild.Affiliation.from_account__v;
                newAffiliation.to_account__v = dataChild.Affiliation.to_account__v;
                newAffiliation.from_person__v = dataChild.Affiliation.from_person__v;
                newAffiliation.to_person__v = dataChild.Affiliation.to_person__v;
                // The account and person links are copied from the child because the blank record
                // does not have them; the child link is cleared and disable_trigger__v is set on
                // the new record only.
                newAffiliation.child_affiliation__v = string.Empty;

                // workaround for a bug in this flow, otherwise probably not normally needed
                newAffiliation.disable_trigger__v = true;

                MAffiliation = newAffiliation;
            }
            else // Update
            {
                // An existing record is loaded by the child affiliation's id in the Edit state.
                affDetail = ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>()
                    .CreateInstance(dataChild.Affiliation.id, "affiliation__v", null,
                        SeltaVo.Metadata.eObjectState.Edit, null);

                MAffiliation = affDetail.Model as SeltaVo.Model.MAffiliation;
            }

            // From here both paths share the same copy of edited values onto the record.
            MAffiliation.IsChanged_vod = true;
            MAffiliation.parent__v = dataChild.Affiliation.parent__v;

            MAffiliation.role__v = dataChild.Affiliation.role__v;
            MAffiliation.influence__v = dataChild.Affiliation.influence__v;
            MAffiliation.comments__v = dataChild.Affiliation.comments__v; // set in the view
            MAffiliation.relationship_strength__v = dataChild.Affiliation.relationship_strength__v;
            MAffiliation.therapeutic_area__v = dataChild.Affiliation.therapeutic_area__v;
            foreach (SOI_Affiliation_CustomAttribute item in SeltaVo.ViewModel.SphereOfInfluence.SOI_Utils.DataAffiliationCustomAttributes)
            {
                // Each custom value is read from its control once and written to both the child
                // model and the record. For a multi-picklist with values A and B, the stored
                // string is "A;B;".
                var temp = GetCustomFieldValue(item);
                dataChild.Affiliation.SetValue(item.fieldName, temp);
                MAffiliation.SetValue(item.fieldName, temp);
            }

            if (affDetail != null && affDetail.DataSvc != null)
            {
                // These field names are added to the data service's SelectFields set; UnionWith
                // keeps the names it already holds and adds no duplicates.
                var fieldstoSelectManually = new HashSet<string>(new string[]
                {
                    "from_account__v",
                    "to_account__v",
                    "from_person__v",
                    "to_person__v",
                    "child_affiliation__v",
                    "disable_trigger__v",
                    "IsChanged_vod",
                    "parent__v",
                    "role__v",
                    "influence__v",
                    "therapeutic_area__v",
                    "relationship_strength__v",
                    "comments__v",
                    "account__v"
                });

                affDetail.DataSvc.SelectFields.UnionWith(fieldstoSelectManually);
            }

            // Try-Save
            if (affDetail.Validate(false, true))
            {
                // The record is saved only if Validate succeeds; otherwise the validation errors
                // are shown in a dialog.
                affDetail.DoSave(true);
            }
            else
            {
                if (affDetail.RecordErrors != null && affDetail.RecordErrors.Count > 0)
                {
                    // Errors are joined one per line, cleared from the view model so they are not
                    // shown twice, and shown in a scrollable warning dialog.
                    string allErrors = string.Empty;
                    foreach (string err in affDetail.RecordErrors)
                    {
                        allErrors = allErrors + err + Environment.NewLine;
                    }

                    affDetail.RecordErrors.Clear();

                    new SeltaVo.ViewModel.ScrollableDialogBox(string.Empty, allErrors).ShowWarning();
                }
            }

            // Reached after either branch, so the flag is set and the flyout closes even when
            // validation failed.
            IsSaved = true;

            flyCaller.Hide();
        }

        /// <summary>
        /// Gets the custom field value.
        /// </summary>
        /// <param name="item">The custom field item.</param>
        /// <returns>The custom field value.</returns>
        private string GetCustomFieldValue(SOI_Affiliation_CustomAttribute item)
        {
            // Returns "" for a null item. Editable multi-picklists concatenate each selected value
            // followed by ";" (for example "A;B;"), or give "" with no dictionary entry. Editable
            // single picklists return the Value of the selected entry in the control named
            // "Custom_PL_". Read-only attributes return the text of the "Custom_TX_" box.
            var fieldValue = string.Empty;
            if (item != null)
            {
                if (item.CustomAttributeEditable) // Read-Write
                {
                    if (item.IsMultiPicklist)
                    {
                        fieldValue = string.Empty;
                        if (customSelectedEntries.TryGetValue(item.fieldName, out var selectedValues))
                        {
                            foreach (var entry in selectedValues)
                            {
                                fieldValue += entry.Value + ";";
                            }
                        }
                    }
                    else
                    {
                        if (FindName("Custom_PL_" + item.fieldName) is ComboBox objComboBox &&
                            objComboBox.SelectedItem != null && 
                            objComboBox.SelectedItem is TortenexPicklistEntry entry)
                        {
                            fieldValue = entry.Value;
                        }
                    }
                }
                else
                {
                    if (FindName("Custom_TX_" + item.fieldName) is TextBox textBox)
                    {
                        fieldValue = textBox.Text;
                    }
                }
            }

            return fieldValue;
        }

        /// <summary>
        /// Adds an account with an affiliation.
        /// </summary>
        /// <param name="sender">Interface element.</param>
        /// <param name="e">Click event arguments.</param>
        private async void btnAddAccount_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Acts only when the affiliation has a target account. The flyout is hidden first,
            // then that account is added to the territory asynchronously.
            if (dataChild.Affiliation != null && !string.IsNullOrEmpty(dataChild.Affiliation.to_account__v))
            {
                flyCaller.Hide();

                VMOutOfTerritoryAccount outOfTerritoryAccount = new VMOutOfTerritoryAccount(dataChild.Affiliation.to_account__v);
                await outOfTerritoryAccount.AddAccountToTerritoryAsync();
            }
        }
        /// <summary>
        /// Forwards the click to the owning SOI, passing the sender as a Button, which is null if
        /// it is some other element.
        /// </summary>
        public void Button_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            _soi.Button_Click(button, e);
        }
    }
}
