/*
 * Builds a full-window dialog for editing an order's split delivery dates, with one row per date
 * holding a date picker, an optional ship-to drop-down and bound error and warning texts. The
 * constructor puts a bordered add button into the Dates list and then subscribes to the view
 * model's date collection, so rows are built and removed only as that collection changes. Each row
 * is inserted at its date's index in the collection, which keeps rows ahead of the add button
 * while every date has a row. When delivery rules apply, closing a picker runs the view model's
 * check command and then shows that date's messages in a popup. A converter at the end maps a
 * date's state to the picker's border brush.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Views.Controls;
using SeltaVo.Common;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using Button = Microsoft.UI.Xaml.Controls.Button;
using Binding = Microsoft.UI.Xaml.Data.Binding;
using ComboBox = Microsoft.UI.Xaml.Controls.ComboBox;
using SeltaVo.Settings;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.View.OrderManagement
{
    public sealed partial class DeliverySplitDates
    {
        
        /// <summary>
        /// Serves as DataContext and as the source of every command, label and collection the rows
        /// use.
        /// </summary>
        private VMOrder _vm;
        Button _addSplitDateButton;
     /// <summary>
     /// Holds the most recent popup and is replaced on each check. TortenexMessageOK instances are
     /// stored here too, so that type must derive from TortenexWarning.
     /// </summary>
     TortenexWarning _dateErrorPopup;
        /// <summary>
        /// While false, checks show only warnings. Once true, errors are merged in as well. The
        /// first row's Loaded handler sets it, and UserControl_Loaded resets it from the view
        /// model.
        /// </summary>
        bool _showDateWarnings = false;
        public event EventHandler<PropertyChangedEventArgs> Completed;
        public void RaiseCompleted(PropertyChangedEventArgs e)
        {
            // Copies the delegate to a local first, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            var handler = Completed;
            handler?.Invoke(this, e);
        }
        public DeliverySplitDates(VMOrder vm)
        {
            InitializeComponent();
           
            DataContext = _vm = vm;
            _vm.SelectedLine = null;

            // The size is taken from the window once, at construction.
            Width = App.Window.Bounds.Width;
            Height = App.Window.Bounds.Height;
         Cancel.Content = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, "Common", "Cancel");
         Save.Content = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, "Common", "Save");

            _addSplitDateButton = new Button
         {
                Style = Microsoft.UI.Xaml.Application.Current.Resources["AddButtonOrangeStyle"] as Microsoft.UI.Xaml.Style,
                Margin = TortenexPageField.Thickness0_5_0_0
            };
            // The button runs the view model's add command. Its enabled state comes one-way from
            // OldSplitAddDateEnabled, which resolves against the view model through the inherited
            // DataContext.
            _addSplitDateButton.Command = _vm.OldSplitAddDateCommand;

            Binding bindingAddSplitDate = new Binding {
                Path = new Microsoft.UI.Xaml.PropertyPath("OldSplitAddDateEnabled"),
                Mode = Microsoft.UI.Xaml.Data.BindingMode.OneWay
            };
            _addSplitDateButton.SetBinding(IsEnabledProperty, bindingAddSplitDate);

            Microsoft.UI.Xaml.Controls.Border border = new Microsoft.UI.Xaml.Controls.Border
         {
                BorderThickness = new Microsoft.UI.Xaml.Thickness(0, 1, 0, 0),
                BorderBrush = Microsoft.UI.Xaml.Application.Current.Resources["ColorV"] as Microsoft.UI.Xaml.Media.Brush,
                Margin = TortenexPageField.Thickness0_5_0_0,
            };
            border.Child = _addSplitDateButton;

            // The add button goes in before any date row exists, and rows are later inserted ahead
            // of it.
            Dates.Items.Add(border);
           
            // Only dates added after this subscription get rows. Dates already in the collection
            // at this point are not rendered here.
            _vm.OldSplitDeliveryDates.CollectionChanged += DeliveryDetails_CollectionChanged;
        }


        /// <summary>
        /// Removed dates are matched by reference against each item's DataContext. On a Reset
        /// notification both lists are null, so no rows are added or removed.
        /// </summary>
        private void DeliveryDetails_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (var item in e.OldItems)
                {
                    // Every item in Dates must be a FrameworkElement for this cast, which holds
                    // for the Border and StackPanel items built in this class.
                    var dateItem = Dates.Items.FirstOrDefault(x => ((FrameworkElement)x).DataContext == item);
                    if (dateItem != null)
                        Dates.Items.Remove(dateItem);
                }
            if (e.NewItems != null)
                foreach (var item in e.NewItems)
                {
                    AddDeliveryDatePicklist(item as DeliveryDate);
                }
        }

        /// <summary>
        /// Builds one row whose DataContext is the given date, so every binding below without an
        /// explicit source reads from that DeliveryDate.
        /// </summary>
        void AddDeliveryDatePicklist(DeliveryDate deliveryDate)
        {
            Microsoft.UI.Xaml.Controls.StackPanel panel = new Microsoft.UI.Xaml.Controls.StackPanel
         {
                Margin = new Microsoft.UI.Xaml.Thickness(0, 5, 0, 5)
            };
            panel.DataContext = deliveryDate;
            // This runs inside the collection-changed handler after the date is already in the
            // collection. For example, a third date gives i = 2 and its row lands at
            // Dates.Items[2], just before the add button.
            var i = _vm.OldSplitDeliveryDates.IndexOf(deliveryDate);
            Microsoft.UI.Xaml.Controls.TextBlock tb;
            // The first date (i == 0) gets no separator and no remove button, so it cannot be
            // removed from this view.
            if (i > 0)
            {
                // Border
                Microsoft.UI.Xaml.Controls.Border border = new Microsoft.UI.Xaml.Controls.Border
             {
                    BorderThickness = new Microsoft.UI.Xaml.Thickness(0, 0, 0, 1),
                    BorderBrush = (Microsoft.UI.Xaml.Application.Current.Resources["ColorV"] as SolidColorBrush)
                };

                panel.Children.Add(border);

                // Remove button
                Microsoft.UI.Xaml.Controls.Button but = new Microsoft.UI.Xaml.Controls.Button
             {
                    Style = Microsoft.UI.Xaml.Application.Current.Resources["RemoveButtonStyle2"] as Microsoft.UI.Xaml.Style,
                    IsEnabled = !deliveryDate.Locked,
                    Command = _vm.OldSplitRemoveDateCommand,
                    CommandParameter = deliveryDate,
                    Margin = new Microsoft.UI.Xaml.Thickness(0, 5, 0, 0)
                };

                panel.Children.Add(but);
            }

            // Date Label
            tb = new Microsoft.UI.Xaml.Controls.TextBlock
            {
                Style = Microsoft.UI.Xaml.Application.Current.Resources["FieldLabelOnTop"] as Microsoft.UI.Xaml.Style,
            };
            panel.Children.Add(tb);

            tb.Inlines.Add(new Microsoft.UI.Xaml.Documents.Run { Text = _vm.OldSplitLabelDate });
            // The RUN XAML is parsed again for every label, so each TextBlock gets its own Run
            // bound to the row's LabelIndex.
            tb.Inlines.Add(Microsoft.UI.Xaml.Markup.XamlReader.Load(RUN) as Microsoft.UI.Xaml.Documents.Run);

            // Date Picker
            TortenexDateTimePicker tp = new TortenexDateTimePicker(DateTimeEntryMode.Date)
            {
                DataContext = deliveryDate
            };
            // The two-way binding writes the picked date back to DeliveryDate.Date. Locked dates
            // get a disabled picker.
            tp.SetBinding(TortenexDateTimePicker.DateProperty, new Binding { Path = new Microsoft.UI.Xaml.PropertyPath("Date"), Mode = Microsoft.UI.Xaml.Data.BindingMode.TwoWay });
            tp.IsEnabled = !deliveryDate.Locked;

            Binding tpDateColor = new Binding
            {
                Path = new Microsoft.UI.Xaml.PropertyPath("DateState"),
                Mode = Microsoft.UI.Xaml.Data.BindingMode.OneWay,
                Converter = new DateStateToBrushConverter()
            };
            // The border colour follows DateState through DateStateToBrushConverter.
            tp.SetBinding(BorderBrushProperty, tpDateColor);
            tp.Height = 32;
            if (_vm.OldSplitHasDeliveryRules)
            {
                // The view model command runs before CheckAddDate, so the messages read afterwards
                // reflect whatever that command changed.
                tp.FlyoutClosed += (s, e) => { TortenexDateTimePicker dtCtl = s as TortenexDateTimePicker; _vm.DateFlyoutClosed.Execute(null); CheckAddDate(dtCtl); };
                // Only the first row hooks Loaded. It runs the check command once and then turns
                // on error reporting for later checks.
                if (i == 0) tp.Loaded += (s, e) => { _vm.DateFlyoutClosed.Execute(null); _showDateWarnings = true; };

            }
            panel.Children.Add(tp);

            // Date Error Text
            Microsoft.UI.Xaml.Controls.TextBlock tbErrorDate = new Microsoft.UI.Xaml.Controls.TextBlock
         {   
                Style = Microsoft.UI.Xaml.Application.Current.Resources["ErrorTextBlock"] as Microsoft.UI.Xaml.Style,
            };
            // Text and visibility are both bound to ErrorDate, and StringToVisibility derives the
            // visibility from that same string.
            tbErrorDate.SetBinding(Microsoft.UI.Xaml.Controls.TextBlock.TextProperty, new Binding {
                Path = new Microsoft.UI.Xaml.PropertyPath("ErrorDate"),
                Mode = Microsoft.UI.Xaml.Data.BindingMode.OneWay
            });

            tbErrorDate.SetBinding(Microsoft.UI.Xaml.UIElement.VisibilityProperty, new Binding {
                Path = new Microsoft.UI.Xaml.PropertyPath("ErrorDate"),
                Converter = new StringToVisibility(),
                Mode = Microsoft.UI.Xaml.Data.BindingMode.OneWay
            });

            panel.Children.Add(tbErrorDate);

            // Date Warning Text
            Microsoft.UI.Xaml.Controls.TextBlock tbWarningDate = new Microsoft.UI.Xaml.Controls.TextBlock
         {   
                Style = Microsoft.UI.Xaml.Application.Current.Resources["WarningTextBlock"] as Microsoft.UI.Xaml.Style
            };
            tbWarningDate.SetBinding(Microsoft.UI.Xaml.Controls.TextBlock.TextProperty, new Binding {
                Path = new Microsoft.UI.Xaml.PropertyPath("WarningDate"),
                Mode = Microsoft.UI.Xaml.Data.BindingMode.OneWay
            });
            tbWarningDate.SetBinding(Microsoft.UI.Xaml.UIElement.VisibilityProperty, new Binding {
                Path = new Microsoft.UI.Xaml.PropertyPath("WarningDate"),
                Converter = new StringToVisibility(),
                Mode = Microsoft.UI.Xaml.Data.BindingMode.OneWay
            });
            panel.Children.Add(tbWarningDate);



            // The ship-to section is built only when the view model provides a ship-to label.
            if (_vm.OldSplitLabelShipTo != null)
            {
                // Ship-to Label
                tb = new Microsoft.UI.Xaml.Controls.TextBlock
            {   
                    Style = Microsoft.UI.Xaml.Application.Current.Resources["FieldLabelOnTop"] as Microsoft.UI.Xaml.Style,
                    Margin = new Microsoft.UI.Xaml.Thickness(0, 10, 0, 0)
                };
                panel.Children.Add(tb);

                tb.Inlines.Add(new Microsoft.UI.Xaml.Documents.Run { Text = _vm.OldSplitLabelShipTo });
                tb.Inlines.Add(Microsoft.UI.Xaml.Markup.XamlReader.Load(RUN) as Microsoft.UI.Xaml.Documents.Run);

                // Ship-to drop-down
                ComboBox cb = new ComboBox { Style = Microsoft.UI.Xaml.Application.Current.Resources[StaticConstants.TortenexComboBox] as Microsoft.UI.Xaml.Style, 
                    ItemsSource = _vm.ShipAddresses };
                // Every row's drop-down lists the same ShipAddresses, and the selection is written
                // two-way to the row's Address.
                cb.SetBinding(ComboBox.SelectedItemProperty, new Binding { Path = new Microsoft.UI.Xaml.PropertyPath("Address"), Mode = Microsoft.UI.Xaml.Data.BindingMode.TwoWay });
                cb.IsEnabled = !deliveryDate.Locked;
                panel.Children.Add(cb);

                // Address Error Text
                tbErrorDate = new Microsoft.UI.Xaml.Controls.TextBlock
                {
                    Style = Microsoft.UI.Xaml.Application.Current.Resources["ErrorTextBlock"] as Microsoft.UI.Xaml.Style,
                };
                tbErrorDate.SetBinding(Microsoft.UI.Xaml.Controls.TextBlock.TextProperty, new Binding {
                    Path = new Microsoft.UI.Xaml.PropertyPath("ErrorAddress"),
                    Mode = Microsoft.UI.Xaml.Data.BindingMode.OneWay
                });
                tbErrorDate.SetBinding(Microsoft.UI.Xaml.UIElement.VisibilityProperty, new Binding {
                    Path = new Microsoft.UI.Xaml.PropertyPath("ErrorAddress"),
                    Converter = new StringToVisibility(),
                    Mode = Microsoft.UI.Xaml.Data.BindingMode.OneWay
                });

                panel.Children.Add(tbErrorDate);
            }

            Dates.Items.Insert(i, panel);
        }

        /// <summary>
        /// Collects messages for the date behind the given picker and anchors the popup to that
        /// picker. The picker's DataContext must be a DeliveryDate.
        /// </summary>
        private void CheckAddDate(TortenexDateTimePicker dtCtl)
        {
            var dd = dtCtl.DataContext as DeliveryDate;
            List<string> messages = new List<string>();

            if (_showDateWarnings == false)
            {
                messages.AddRange(dd.WarningMessages);
            }
            else
            {
                // Merged lists put one kind first and add the other kind without duplicates. For
                // example, errors ["E1"] and warnings ["W1","E1"] give ["E1","W1"] when errors
                // come first, and ["W1","E1"] otherwise.
                if (_vm.OldSplitShowErrorsFirst)
                {
                    messages.AddRange(dd.ErrorMessages);
                    foreach (string s in dd.WarningMessages)
                        if (messages.Contains(s) == false)
                            messages.Add(s);
                }
                else
                {
                    messages.AddRange(dd.WarningMessages);
                    foreach (string s in dd.ErrorMessages)
                        if (messages.Contains(s) == false)
                            messages.Add(s);
                }
            }

            if (messages.Count > 0)
            {
                // A single message gets a plain OK box. With more messages, the first becomes the
                // title and the rest form the body, so three messages give one title and a
                // two-line list.
                if (messages.Count == 1)
                    _dateErrorPopup = new TortenexMessageOK(messages[0]);
                else
                {
                    string title = messages[0];
                    messages.RemoveAt(0);

                    _dateErrorPopup = new TortenexWarning(title, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, "Common", "Ok"), null, null, null, messages);
                }

                _dateErrorPopup.Show(dtCtl);
            }
        }

        /// <summary>
        /// Works like CheckAddDate but over every date, appending each date's list in collection
        /// order. Duplicates are removed only within a date, so the same text from two dates
        /// appears twice. The popup is anchored to s.
        /// </summary>
        private void CheckAllDate(object s)
        {
            List<string> messages = new List<string>();
            foreach (DeliveryDate dd in _vm.OldSplitDeliveryDates)
            {
                List<string> datemessages = new List<string>();

                if (_showDateWarnings == false)
                {
                    datemessages.AddRange(dd.WarningMessages);
                }
                else
                {
                    if (_vm.OldSplitShowErrorsFirst)
                    {
                        datemessages.AddRange(dd.ErrorMessages);
                        foreach (string m in dd.WarningMessages)
                            if (datemessages.Contains(m) == false)
                                datemessages.Add(m);
                    }
                    else
                    {
                        datemessages.AddRange(dd.WarningMessages);
                        foreach (string m in dd.ErrorMessages)
                            if (datemessages.Contains(m) == false)
                                datemessages.Add(m);
                    }
                }
                messages.AddRange(datemessages);
            }

            if (messages.Count > 0)
            {
                if (messages.Count == 1)
                    _dateErrorPopup = new TortenexMessageOK(messages[0]);
                else
                {
                    string title = messages[0];
                    messages.RemoveAt(0);

                    _dateErrorPopup = new TortenexWarning(title, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, "Common", "Ok"), null, null, null, messages);
                }

                _dateErrorPopup.Show(s);
            }
        }

        private void UserControl_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Runs each time the control loads and overwrites the flag with
            // OldSplitAddedFirstDate.
            _showDateWarnings = _vm.OldSplitAddedFirstDate;
        }

        private void Cancel_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            
            // Only _vm is null-checked here. The cancel command itself must be set.
            _vm?.OldSplitDatesCancelCommand.Execute(null);
        }

        /// <summary>
        /// XamlReader.Load needs the default presentation namespace declared. The binding has no
        /// source, so it resolves against the DataContext inherited from the row.
        /// </summary>
        private static string RUN = "<Run xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" " +
            @"xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" Text=""{Binding LabelIndex}"" />";
    }

    /// <summary>
    /// Turns a DateState into a brush for the picker border, for one-way use only.
    /// </summary>
    public class DateStateToBrushConverter : Microsoft.UI.Xaml.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is DateState)
            {
                DateState d = (DateState)value;
                // Warning and Error use the app's ColorWarning and ColorError resources. Any other
                // state, or a value that is not a DateState, gets a new black brush. A missing or
                // non-SolidColorBrush resource makes the `as` cast return null.
                switch (d)
                {
                    case DateState.Warning:
                        return Microsoft.UI.Xaml.Application.Current.Resources["ColorWarning"] as SolidColorBrush;
                    case DateState.Error:
                        return Microsoft.UI.Xaml.Application.Current.Resources["ColorError"] as SolidColorBrush;
                }
                return new SolidColorBrush(Microsoft.UI.Colors.Black);
            }
            return new SolidColorBrush(Microsoft.UI.Colors.Black);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Converting back is not supported, so this converter must not be used in a two-way
            // binding.
            throw new System.NotSupportedException();
        }
    }
}
