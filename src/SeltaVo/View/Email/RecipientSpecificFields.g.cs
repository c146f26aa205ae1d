#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

namespace SeltaVo.View.Email
{
    public sealed partial class RecipientSpecificFields : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        private readonly global::Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = global::CommonServiceLocator.ServiceLocator.Current.GetInstance<global::Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

        private global::SeltaVo.ViewModel.Email.VMRecipientSpecificField vm;

        private global::System.Action _notifyMediator;

        private global::SeltaVo.View.Email.IEmailPageMediator _mediatorAction;

        public System.Action NotifyMediator
        {
            get
            {
                return _notifyMediator;
            }
            set
            {
            }
        }

        public RecipientSpecificFields()
        {
            this.InitializeComponent();
        }

        public void InitializeFields(Action NotifyMediator, string recordType)
        {
            _notifyMediator = NotifyMediator;
            vm = DataContext as SeltaVo.ViewModel.Email.VMRecipientSpecificField;
            if (vm?.Account?.ispersonaccount__v != true) {
                return;
            }

            var idCallView = vm?.CallReportSendEmail?.DescrPageControl;
            Dictionary<global::Metadata.SeltaVo.Metadata.VaultObject.Field, Dictionary<string, global::Metadata.SeltaVo.Metadata.VaultObject.PicklistEntry>> pickValMap = new Dictionary<global::Metadata.SeltaVo.Metadata.VaultObject.Field, Dictionary<string, global::Metadata.SeltaVo.Metadata.VaultObject.PicklistEntry>>();
            foreach (var item in idCallView?.VSections ?? Array.Empty<SeltaVo.View.Metadata.DescribeSectionConfig>())
            {
                if (item.DescrSection?.Name == "attendee_specific_fields__c")
                {
                    List<global::Metadata.SeltaVo.Metadata.VaultObject.Field> layoutFields = _metadataProvider.GetFieldsOnLayout("sent_email__v", recordType, false).ToList<global::Metadata.SeltaVo.Metadata.VaultObject.Field>();
                    foreach (var item2 in item.PageFields.OfType<SeltaVo.View.Metadata.DescribeFieldConfig>())
                    {
                        var fieldName = item2.DefnField.Name;
                        var targetField = _metadataProvider.GetFieldDefn("sent_email__v", fieldName, true);
                        if (layoutFields.Contains(targetField))
                        {
                            // Go through list of call to get list of attendee types
                            // Go through call describe view and find item that matches idtype and has value of the same
                            var attendeeTypes = vm?.CallReportSendEmail?.AvailableReceivers;
                            if (attendeeTypes != null)
                            {
                                var recordTypePickValWithAccId = new Dictionary<string, global::Metadata.SeltaVo.Metadata.VaultObject.PicklistEntry>();
                                foreach (var attendee in attendeeTypes)
                                {
                                    if (attendee.AttendeeCall?.Call?.CustomFields?.TryGetValue(fieldName, out var callFieldVal) == true)
                                    {
                                        var callPage = idCallView as SeltaVo.View.Metadata.Call.DescribeCallPageConfig;
                                        var pageFields = callPage == null ? null : callPage?.AttendeeSpecificFields?.PageFields;
                                        if (pageFields != null)
                                        {
                                            foreach (var callField in pageFields.OfType<SeltaVo.View.Metadata.DescribeFieldConfig>())
                                            {
                                                var field = callField.DefnField;
                                                if (field.Name == targetField.Name)
                                                {
                                                    foreach (var VaultValues in field.ActivePicklistValues)
                                                    {
                                                        if (VaultValues.Name == callFieldVal as string)
                                                        {
                                                            string attendeeName = attendee.AttendeeCall.Call.account__v;
                                                            recordTypePickValWithAccId.Add(attendeeName, VaultValues);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                pickValMap.Add(targetField, recordTypePickValWithAccId);
                            }
                        }
                    }
                }
            }

            foreach (KeyValuePair<string, string> item in vm.Results)
            {
                string apiName = item.Key.Split('.')[1];
                var field = _metadataProvider.GetFieldDefn("sent_email__v", apiName, true);
                string accId = ((SeltaVo.Model.SObject)vm.Account).id;

                var tb = new TextBlock {
                    Text = field.Label,
                    Style = Application.Current.Resources["FieldLabel"] as Style,
                    Margin = new Thickness(0, 12, 0, 6)
                };
                tb.SetBinding(TextBlock.ForegroundProperty, new Microsoft.UI.Xaml.Data.Binding {
                    Path = new PropertyPath(path: "FieldForeground"),
                });
                parentStackPanel.Children.Add(tb);
                Grid dataGrid = new Grid();

                var cb = new ComboBox {
                    ItemsSource = field.ActivePicklistValues,
                    Name = apiName,
                    ItemContainerStyle = (Style)Application.Current.Resources[SeltaVo.Common.StaticConstants.TortenexComboBoxItemContainerStyle],
                    Style = (Style)Application.Current.Resources[SeltaVo.Common.StaticConstants.TortenexComboBox],
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };

                cb.SelectionChanged += cb_SelectionChanged;
                dataGrid.Children.Add(cb);
                parentStackPanel.Children.Add(dataGrid);
                if (pickValMap.TryGetValue(field, out var accDict) && accDict.TryGetValue(accId, out var suggestedVal))
                {
                    bool suggestedValExists = false;
                    var pickEntries = (global::Metadata.SeltaVo.Metadata.VaultObject.PicklistEntry[])cb.ItemsSource;
                    for (int i = 0; i < pickEntries.Length; i++)
                    {
                        if (pickEntries[i].Label == suggestedVal.Label)
                        {
                            cb.SelectedValue = pickEntries[i];
                            suggestedValExists = true;
                        }
                    }
                    if (suggestedVal != null && !suggestedValExists)
                    {
                        List<global::Metadata.SeltaVo.Metadata.VaultObject.PicklistEntry> pListEntries = field.ActivePicklistValues.OfType<global::Metadata.SeltaVo.Metadata.VaultObject.PicklistEntry>().ToList<global::Metadata.SeltaVo.Metadata.VaultObject.PicklistEntry>();
                        pListEntries.Add(suggestedVal);
                        cb.ItemsSource = pListEntries;
                        cb.SelectedValue = suggestedVal;
                    }
                }
                var responseField = new ViewModel.Email.RField();
                responseField.ApiName = apiName;
                responseField.FieldGrid = dataGrid;
                responseField.Field = field;
                responseField.Cb = cb;
                responseField.Tb = tb;
                responseField.Account = vm.Account;
                responseField.Required = vm.RsfRequiredFields.Contains(apiName) && string.IsNullOrEmpty(cb.SelectedValue?.ToString());
                if (vm.FieldsResponses.TryGetValue(key: field.Name, value: out var RFieldInRFieldGrid))
                {
                    cb.SelectedItem = RFieldInRFieldGrid.Cb.SelectedValue;
                }
                else
                {
                    vm.FieldsResponses[apiName] = responseField;
                }
                if (vm.RsfRequiredFields.Contains(apiName))
                {
                    var line = new Line { 
                    X1 = 0, 
                    X2 = 0, 
                    Y1 = 0, 
                    Y2 = 1, 
                    Margin = new Thickness(2, 3, 0, 5), 
                    Stroke = Tortenex.CrmDesktop.Common.Features.ResourceLookup
                        .GetThemeBrush(Tortenex.CrmDesktop.Common.Features.ColorThemeResourceKey.Ransom), 
                    StrokeStartLineCap = PenLineCap.Round, 
                    StrokeEndLineCap = PenLineCap.Round, 
                    StrokeThickness = 4, 
                    HorizontalAlignment = HorizontalAlignment.Left, 
                    Stretch = Microsoft.UI.Xaml.Media.Stretch.Fill 
                    }; 
                    dataGrid.Children.Add(line);

                    var requiredFieldError = SeltaVo.Settings.MessageManager.getMessageCatalog(SeltaVo.Settings.MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_TABLET);
                    var requiredErrorText = new TextBlock {
                        Text = requiredFieldError,
                        Style = Application.Current.Resources["FieldLabel"] as Style,
                        Foreground = new SolidColorBrush(Colors.Red)
                    };
                    requiredErrorText.SetBinding(TextBlock.VisibilityProperty, new Microsoft.UI.Xaml.Data.Binding() {
                        Path = new PropertyPath(path: $"FieldsResponses[{apiName}].Required"),
                        Converter = new Converter.BooleanToVisibilityConverter(),
                    });

                    requiredErrorText.FontSize = (double)Application.Current.Resources["ThirteenPT"];
                    requiredErrorText.HorizontalAlignment = HorizontalAlignment.Left;
                    parentStackPanel.Children.Add(requiredErrorText);
                }
            }
            vm.RaiseInitChanges();
        }
        public void cb_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            var vm = ((sender as ComboBox).DataContext as ViewModel.Email.VMRecipientSpecificField);
            var combo = sender as ComboBox;

            if (vm != null && vm.FieldsResponses.ContainsKey(combo.Name)) {
                var rField = vm.FieldsResponses[combo.Name];
                if (rField.Required)
                {
                    rField.Required = false;
                    _notifyMediator();
                }
                rField.Cb.SelectedItem = combo.SelectedItem;
            }
        }
    };
}
