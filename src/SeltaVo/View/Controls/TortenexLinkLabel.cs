/*
 * Renders one reference field of a record page as a lookup button when editable, or else as a
 * hyperlink to the referenced record, bound read-only text, or a "Not Available" notice.
 * CreateControlInstance makes this choice once and also records the referenced object name and the
 * offline-warning flag, which later calls read. Clicking the button queues AfterTapped, which
 * opens a new Lookup backed by a new VMLinkLabel. A chosen item reaches lookup_SearchCompleted,
 * and typed text reaches SearchTextChanged. Both end in UpdateModelReferenceField, which writes
 * the id into the model and clears the field's lookup errors. Cleanup detaches the handlers and
 * releases the current lookup and view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using MelneDor.Common.Wrappers;
using SeltaVo.Common;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using Windows.System;

namespace SeltaVo.View.Controls
{
    public class TortenexLinkLabel : TortenexPageField
    {
        /// <summary>
        /// The most recently created Lookup. AfterTapped and Keypressed replace it each time they
        /// open a lookup, SearchTextChanged reads its table name, and Cleanup closes it.
        /// </summary>
        private Lookup _lookup;
        /// <summary>
        /// Set only when a non-empty id could not be loaded as a record and the single referenced
        /// object is layoutable. GetViewOnlineWarning returns a message only while this is true.
        /// </summary>
        private bool _hasViewOnlineWarning;
        public bool IsPersonOnly { get; set; }
        public bool IsBusinessOnly { get; set; }
        protected TextBox _textBx;
        protected DSButton _lookupBox;
        /// <summary>
        /// Set only when CreateControlInstance builds the editable lookup button. AfterTapped,
        /// Keypressed and SearchTextChanged use it as the table to search, so they rely on that
        /// branch having run first.
        /// </summary>
        protected string _refName;
        private string _searchText = string.Empty;
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Fields named here get no lookup button even when editable, unless the field has a DCR
        /// field type definition. Such fields fall through to the read-only displays.
        /// </summary>
        protected static readonly ISet<string> _noLookup = new HashSet<string>
        {
            ConstantsAPI.OBJ_OBJECT_TYPE,
            ConstantsAPI.OBJ_REMOTE_MEETING,
            ConstantsAPI.OBJ_MS_TEAMS_REMOTE_MEETING
        };

        private Binding _textBinding;

        /// <summary>
        /// The view model behind lookup searches. GetLookupVM cleans up the previous instance
        /// before making a new one, so at most one is held here at a time.
        /// </summary>
        protected VMLinkLabel _vmLinkLabel;

        public TortenexLinkLabel(DescribeFieldConfig descr) :
            base(descr)
        {
        }

        protected virtual IValueConverter GetValueConverter()
        {
            return new TortenexLinkLabelConverter();
        }

        protected virtual Binding TextBinding
        {
            get
            {
                // The binding is built on first read and then reused for the lookup button and the
                // read-only text. The converter parameter keeps the model the data context held at
                // that first read. GetDataContext must not return null here, because its Model is
                // read.
                if (_textBinding == null)
                {
                    VMBase dataContext = GetDataContext();
                    _textBinding = new Binding();
                    _textBinding.Path = new PropertyPath(VMField.DescribeControl.BindProperty);
                    _textBinding.Converter = GetValueConverter();
                    _textBinding.ConverterParameter = new TortenexLinkLabelConverterParameter
                    {
                        Model = dataContext.Model,
                        Field = VMField.DescribeControl.DefnField
                    };
                    _textBinding.Mode = BindingMode.OneWay;
                }
                return _textBinding;
            }
        }

        protected virtual SObject GetObjectFromId(string sobj, string id, ICollection<string> fields)
        {
            return DataServiceUtils.GetObjectFromId(sobj, id, fields);
        }

        internal override FrameworkElement CreateControlInstance()
        {
            // Determine if this link should be read only
            string refName = VMField.DescribeControl.DefnField.RelationshipOutboundName;
            // Outbound relationship not found
            if (string.IsNullOrEmpty(refName))
            {
                return null;
            }
            VMBase dataContext = GetDataContext();
            if (dataContext == null || dataContext.Model == null)
            {
                return null;
            }
            // An attendee's account field searches person accounts only, unless the setting equals
            // 1. For example, a missing setting gives the default 0, so IsPersonOnly stays true.
            // GetLookupVM passes this flag to account searches.
            if (dataContext.SObjectName == ConstantsAPI.OBJ_EVENT_ATTENDEE && VMField.DescribeControl.DefnField.Name == ConstantsAPI.FIELD_ACCOUNT)
            {
                IsPersonOnly = true;
                if (TortenexSettings.GetIntegerWithDefault("business_account_attendee_mode__v", string.Empty, string.Empty, 0) == 1)
                {
                    IsPersonOnly = false;
                }
            }
            if (string.IsNullOrEmpty(VMField.DescribeControl.DefnField.ReferenceTo))
            {
                return null;
            }
            // Get the object name we reference to from the field defn, lookups are populated off this
            DescribeObjectResult defnRef = _metadataProvider.GetDescribeObjectResult(VMField.DescribeControl.DefnField.ReferenceTo);
            if (defnRef == null)
            {
                return null;
            }
            // Get whether we should show a text box or a combo box (e.g. an NA with 2 possible references = combo box)
            var references = new List<DescribeObjectResult> { defnRef };

            // On an existing record, an editable field becomes read-only when the metadata treats
            // this field as the child side of a master relationship to the referenced object. New
            // records skip this check. It must run before the ReadOnly checks below, because it
            // changes which control is built.
            if (!VMField.ReadOnly)
            {
                if (!dataContext.Model.IsNew_vod)
                {
                    if (_metadataProvider.IsMasterChild(references[0].Name, dataContext.SObjectName, VMField.DescribeControl.DefnField.Name))
                    {
                        VMField.ReadOnly = true;
                    }
                }
            }

            Border control = new Border();
            SObject parentObj = null;
            string pb = VMField.DescribeControl.BindProperty;
            // Strip off end of binding path so we can get the sobj from the dataContext to get the id
            if (pb != null)
            {
                int lastIdx = pb.LastIndexOf('.');
                if (lastIdx > 1)
                {
                    pb = pb.Substring(0, lastIdx);
                    var temp = dataContext.GetValue(new PropertyPath(pb));
                    if (temp != null)
                    {
                        parentObj = temp as SObject;
                    }
                }
            }
            parentObj ??= dataContext.Model;
            var parentRef = parentObj.GetParent(refName);
            string id;
            // A reference already loaded on the parent supplies the id directly. Otherwise the raw
            // field value is used as the id, and the record is fetched with id, name__v,
            // CaseNumber and any extra fields listed for that object. The first object that
            // returns a record wins.
            if (parentRef != null)
            {
                id = parentRef.id;
            }
            else
            {
                object obj = parentObj.GetValue(VMField.DescribeControl.DefnField.Name);
                // A field value that is not a string gives a null id. The later checks treat that
                // as "no id".
                id = obj != null ? obj as string : null;
                if (!string.IsNullOrWhiteSpace(id))
                {
                    foreach (var obj1 in references)
                    {
                        var fields = new HashSet<string> { "id", "name__v", "CaseNumber" };
                        if (ConstantsAPI.AdditionalSelectFieldsByObjectName.TryGetValue(obj1.Name, out var additionalFields))
                        {
                            fields.UnionWith(additionalFields);
                        }

                        parentRef = GetObjectFromId(obj1.Name, id, fields);
                        if (parentRef != null)
                        {
                            break;
                        }
                    }
                }
            }
            if (!VMField.ReadOnly)
            {
                if (!_noLookup.Contains(VMField.DescribeControl.DefnField.Name) || VMField.DCRFieldTypeDefn != null)
                {
                    _lookupBox = new DSButton
                    {
                        DSButtonType = DSButtonType.TextOnly,
                        DSButtonStyle = DSButtonStyle.PageField,
                        DSIconType = DSIconType.MagnifyingGlass,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        HorizontalContentAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Center,
                        TextBlockStyle = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.NormalTextSmall)
                    };

                    string autoId = GetAutomationId();
                    AutomationProperties.SetAutomationId(_lookupBox, autoId);

                    // When no enable binding was supplied and a rule makes the field read-only,
                    // the button's IsEnabled follows the negated ReadOnly of this field's VMFields
                    // entry. This disables the button whenever that rule marks the field
                    // read-only.
                    if ((EnableBinding == null) && VMField.DescribeControl.AddReadOnlyBecauseOfRule)
                    {
                        EnableBinding = new Binding
                        {
                            Path = new PropertyPath("VMFields[" + VMField.DescribeControl.DefnField.Name + "].ReadOnly"),
                            Converter = new BooleanNegationConverter()
                        };
                    }

                    if (EnableBinding != null)
                    {
                        _lookupBox.SetBinding(Control.IsEnabledProperty, EnableBinding);
                    }

                    // The button text comes from the shared TextBinding, and AfterTapped reads
                    // that text back as the initial search string.
                    _lookupBox.SetBinding(DSButton.TextProperty, TextBinding);

                    _lookupBox.Click += LookupBoxClick;

                    string refname = references[0].Name;
                    _refName = refname;

                    if (references.Count == 1)
                    {
                        return _lookupBox;
                    }
                    Grid grid = new Grid()
                    {
                        ColumnDefinitions =
                        {
                            new ColumnDefinition
                            {
                                Width = new GridLength(3, GridUnitType.Star)
                            },
                            new ColumnDefinition
                            {
                                Width = new GridLength(7, GridUnitType.Star)
                            }
                        }
                    };

                    ComboBox cb = new ComboBox()
                    {
                        Style = Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle] as Style,
                        SelectedValuePath = "Name",
                        ItemsSource = references,
                        SelectedItem = references.First(x => x.Name == refname),
                        VerticalAlignment = VerticalAlignment.Stretch
                    };

                    cb.SelectionChanged += (s, e) =>
                    {
                        _lookup.ReferenceTableName = (s as ComboBox).SelectedValue as string;
                    };
                    grid.Children.Add(cb);
                    control.Margin = Thickness5_0;
                    grid.Children.Add(control);
                    Grid.SetColumn(control, 1);

                    return grid;
                }
            }
            if (parentRef != null)
            {
                // A hyperlink is shown only when the data context does not disable the link, the
                // record's object is layoutable, and the page is not in edit mode. Otherwise the
                // record is shown as bound read-only text.
                if (!dataContext.IsLinkDisabled(VMField.DescribeControl.DefnField.Name))
                {
                    if (references.First(x => x.Name == parentRef.SObjName).Layoutable && !dataContext.IsEditMode())
                    {
                        HyperlinkButton hb = new HyperlinkButton
                        {
                            Padding = new Thickness(0),
                            VerticalAlignment = VerticalAlignment.Stretch,
                            VerticalContentAlignment = VerticalAlignment.Top,
                            HorizontalAlignment = HorizontalAlignment.Left
                        };

                        // Case records show their case number and other records show their display
                        // name. A subclass can replace either through
                        // OverrideDisplayContentInReadOnlyMode.
                        var content = parentRef.SObjName == ConstantsAPI.OBJ_CASE ? parentRef.CaseNumber : parentRef.DisplayName;
                        if (OverrideDisplayContentInReadOnlyMode(parentRef, out string displayContent))
                        {
                            content = displayContent;
                        }

                        hb.Content = new TextBlock()
                        {
                            Text = content,
                            Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.NormalTextSmall)
                        };

                        // ctrl_Tapped reads the CommandParameter set on the next line and runs the
                        // data context's open command with it.
                        hb.Tapped += ctrl_Tapped;

                        hb.CommandParameter = new TortenexOpenObjectCmdParam(parentRef.id, parentRef.SObjName, parentRef.object_type__v);
                        control.Child = hb;

                        return control;
                    }
                }
                return GetReadonlyTextControl(TextBinding);
            }
            // With no loaded reference and no id, the field is empty, so only the bound text is
            // shown.
            if (string.IsNullOrWhiteSpace(id))
            {
                return GetReadonlyTextControl(TextBinding);
            }
            // Reached when an id exists but no record could be loaded for it. The notice is always
            // shown. The offline warning is raised only for a single layoutable referenced object.
            if (references.Count == 1)
            {
                if (references[0].Layoutable)
                {
                    _hasViewOnlineWarning = true;
                }
            }
            // Object not available offline
            TextBlock block = new TextBlock
            {
                Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NOT_AVAILABLE, MessageCatalogConstants.MSG_CAT_TABLET, "Not Available"),
                Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.NormalTextSmall),
                Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.TextDisabledBrush)
            };
            control.Child = block;
            return control;
        }

        protected virtual bool OverrideDisplayContentInReadOnlyMode(SObject sobj, out string displayContent)
        {
            // The default leaves the content unchanged: it returns false, so the caller keeps the
            // case number or display name.
            displayContent = string.Empty;
            return false;
        }

        private void LookupBoxClick(object sender, RoutedEventArgs e)
        {
            // The lookup is opened on the UI thread at low priority instead of inside the click
            // handler itself.
            ThreadingUtil.RunOnUILow(AfterTapped);
        }

        // Logic after tapped, Creates Lookup to search the table and populate it with records
        protected virtual void AfterTapped()
        {
            // The button's current text becomes the initial search, with null treated as empty.
            // Each click builds a new Lookup and replaces _lookup.
            var prev = _lookupBox.Text ?? string.Empty;
            _lookup = CreateLookup(_refName);
            _lookup.open(prev);

        }

        protected virtual void Keypressed(string TextboxText, KeyRoutedEventArgs e)
        {
            // Only the Enter key opens a lookup, seeded with the text box text. All other keys are
            // ignored.
            if (e.Key == VirtualKey.Enter)
            {
                _lookup = CreateLookup(_refName);
                _lookup.open(TextboxText);
            }
        }

        protected virtual void SearchTextChanged(string searchText)
        {
            // Empty text clears the reference by writing empty id and name, and skips the search.
            // Otherwise the table is taken from the open lookup, or from _refName when no lookup
            // has been opened. GetLookupVM replaces the held view model.
            _searchText = searchText;
            if (string.IsNullOrEmpty(searchText))
            {
                UpdateModelReferenceField(string.Empty, string.Empty);
                return;
            }
            string referenceTable = _lookup == null ? _refName : _lookup.ReferenceTableName;
            VMLinkLabel vmLinkLabel = GetLookupVM(referenceTable, VMField.DescribeControl.GetFieldName());

            string refName = VMField.DescribeControl.DefnField.RelationshipOutboundName;
            var dataContext = GetDataContext();
            // When the typed text equals the current reference's shown value, the search is
            // skipped and that reference is kept. The shown value is the formatted name for an
            // account, the case number for a case, and name__v for any other record.
            if (dataContext.Model.References.ContainsKey(refName))
            {
                if (dataContext.Model.References[refName] is MAccount)
                {
                    if (((MAccount)dataContext.Model.References[refName]).formatted_name__v == searchText)
                    {
                        // Nothing has changed continue to use current reference
                        return;
                    }
                }
                else if (dataContext.Model.References[refName] != null)
                {
                    if (dataContext.Model.References[refName] is SObject sObj)
                    {
                        if (sObj.SObjName == ConstantsAPI.OBJ_CASE)
                        {
                            if (sObj.CaseNumber == searchText)
                            {
                                return;
                            }
                        }
                        else if (sObj.name__v == searchText)
                        {
                            return;
                        }
                    }
                }
            }
            vmLinkLabel.filter(searchText, true, 0, false);

            // resultSize stays -1 when exactly one match was written to the model, and no error is
            // set. A count of 0 stores the "no matches" message. A larger count stores the
            // "multiple found" message.
            int resultSize = -1;
            if (vmLinkLabel.UseResults)
            {
                if (vmLinkLabel.Results.Count == 1)
                {
                    UpdateModelReferenceField(vmLinkLabel.Results[0].Id, vmLinkLabel.Results[0].Name);
                }
                else
                {
                    resultSize = vmLinkLabel.Results.Count;
                }
            }
            else if (vmLinkLabel.Results.Count == 1)
            {
                UpdateModelReferenceField(vmLinkLabel.Results[0].Id, vmLinkLabel.Results[0].Name);
            }
            else
            {
                resultSize = vmLinkLabel.Results.Count;
            }

            if (resultSize == 0)
            {
                string error = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_LOOKUPSERVER_NO_MATCHES_FOUND, MessageCatalogConstants.MSG_CAT_LOOKUPSERVER, "<b>Error:</b> No matches found.");
                error = StringUtils.RemoveHtmlTextFormattingTags(error);
                if (dataContext != null)
                {
                    // Errors are keyed by field name. UpdateModelReferenceField resets this entry
                    // to empty once a value is chosen.
                    dataContext.LookUpTextErrors[VMField.DescribeControl.DefnField.Name] = error;
                }
            }
            else if (resultSize > 0)
            {
                string error = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_LOOKUPSERVER_MSG_MULTIPLE_FOUND, MessageCatalogConstants.MSG_CAT_LOOKUPSERVER, "Multiple {0} found. Please refine search.");
                DescribeObjectResult describeDisplayResult = _metadataProvider.GetDescribeObjectResult(referenceTable);
                // The plural label fills the {0} placeholder. For example, 3 results for an object
                // without a describe result use the table name itself in the message.
                string labelPlural = referenceTable;
                if (describeDisplayResult != null)
                {
                    labelPlural = describeDisplayResult.LabelPlural;
                }
                string errMsg = string.Format(error, labelPlural);
                if (dataContext != null)
                {
                    dataContext.LookUpTextErrors[VMField.DescribeControl.DefnField.Name] = errMsg;
                }
            }
        }

        private Lookup CreateLookup(string referenceTable)
        {
            // The describe result must exist, because its plural label becomes the lookup title.
            // The new lookup gets its own view model from GetLookupVM, which cleans up the one
            // held before.
            DescribeObjectResult describeDisplayResult = _metadataProvider.GetDescribeObjectResult(referenceTable);
            Lookup lookup = new Lookup(describeDisplayResult.LabelPlural, referenceTable)
            {
                ShowClearButton = true,
            };
            lookup.SearchCompleted += lookup_SearchCompleted;
            lookup.VMLinkLabel = GetLookupVM(referenceTable, VMField.DescribeControl.GetFieldName());
            return lookup;
        }

        protected virtual void lookup_SearchCompleted(object sender, SelectionChangedEventArgs e)
        {
            // Id and Name are read by reflection, so any item type exposing those properties
            // works. A missing or non-string property becomes an empty string. For example, an
            // item with Id "x" and a null Name calls UpdateModelReferenceField("x", "").
            if (e.AddedItems.Count > 0)
            {
                var properties = e.AddedItems[0].GetType().GetRuntimeProperties();
                var elId = properties.FirstOrDefault(x => x.Name == "Id");
                var id = elId?.GetValue(e.AddedItems[0]) as string ?? string.Empty;
                var elName = properties.FirstOrDefault(x => x.Name == "Name");
                var name = elName?.GetValue(e.AddedItems[0]) as string ?? string.Empty;
                UpdateModelReferenceField(id, name);
            }
        }

        protected virtual VMLinkLabel GetLookupVM(string referenceTable, string fieldName)
        {
            // The previous view model is cleaned up first so that only one search model is held.
            // Accounts are searched with the person/business flags, contracts and object types use
            // the three-argument form, and all other objects use the form with an empty string
            // argument.
            if (_vmLinkLabel != null)
            {
                _vmLinkLabel.Cleanup();
                _vmLinkLabel = null;
            }
            if (referenceTable == ConstantsAPI.OBJ_ACCOUNT)
            {
                _vmLinkLabel = new VMLinkLabel(ConstantsAPI.OBJ_ACCOUNT, IsPersonOnly, IsBusinessOnly, fieldName, false, GetDataContext());
            }
            else if (referenceTable == ConstantsAPI.OBJ_CONTRACT || referenceTable == ConstantsAPI.OBJ_OBJECT_TYPE)
            {
                _vmLinkLabel = new VMLinkLabel(referenceTable, GetDataContext(), fieldName);
            }
            else
            {
                _vmLinkLabel = new VMLinkLabel(referenceTable, "", fieldName, GetDataContext());
            }

            UpdateVmLinkLabel();

            return _vmLinkLabel;
        }

        private void UpdateVmLinkLabel()
        {
            // There's a controlling field value, update the VMLinkLabel accordingly
            string controllingFieldValue = GetControllingFieldValue();
            // The search is narrowed only when the controlling field has a value and supplies a
            // corrected reference target. The two are stored as a (reference, value) pair.
            if (!string.IsNullOrEmpty(controllingFieldValue))
            {
                string correctReferenceTo = VMField.DescribeControl.ControllingField?.GetFieldCorrectReferenceTo();
                if (!string.IsNullOrEmpty(correctReferenceTo))
                {
                    _vmLinkLabel.ControllingFieldNameValue = (correctReferenceTo, controllingFieldValue);
                }
            }
        }

        protected virtual void UpdateModelReferenceField(string id, string name)
        {
            var dataContext = GetDataContext();
            // send lookup selection to model
            dataContext.SetValue(VMField.DescribeControl.DefnField.Name, id);
            VMField.IsChanged = true;

            string refName = VMField.DescribeControl.DefnField.RelationshipOutboundName;
            if (DataEntryField)
            {
                dataContext.Model.ForceRaisePropertyChangedForReferences(refName);
            }

            if (dataContext != null)
            {
                // Clears both the lookup-text error stored by SearchTextChanged and the field's
                // own error.
                dataContext.LookUpTextErrors[VMField.DescribeControl.DefnField.Name] = string.Empty;
                dataContext.ClearFieldError(VMField.DescribeControl.DefnField.Name);
            }
        }

        protected void ctrl_Tapped(object sender, TappedRoutedEventArgs e)
        {
            var button = sender as HyperlinkButton;
            // The view model comes from the button's DataContext. Nothing happens when that is not
            // a VMBase.
            var vm = button.DataContext as VMBase;
            if (vm == null)
            {
                return;
            }

            var parameter = button.CommandParameter;
            vm.OpenRefObjectCommand.Execute(parameter);
        }

        protected override string GetViewOnlineWarning()
        {
            // Returns null unless CreateControlInstance flagged an id whose record could not be
            // loaded.
            if (!_hasViewOnlineWarning)
            {
                return null;
            }

            return MessageManager.getMessageCatalogWithDefault("LOOKUP_REFERENCE_NOT_AVAILABLE", MessageCatalogConstants.MSG_CAT_COMMON, "The referenced record is not available offline.");
        }

        public override void Cleanup()
        {
            // The base cleanup runs first. Then the current lookup is unsubscribed and closed, the
            // search view model is cleaned up, and the click handler is removed.
            base.Cleanup();
            if (_lookup != null)
            {
                _lookup.SearchCompleted -= lookup_SearchCompleted;
                _lookup.Close();
            }
            if (_vmLinkLabel != null)
            {
                _vmLinkLabel.Cleanup();
            }
            if (_lookupBox != null)
            {
                _lookupBox.Click -= LookupBoxClick;
            }
        }
    }
}
