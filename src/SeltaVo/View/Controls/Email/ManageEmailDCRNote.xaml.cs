/*
 * Shows a dialog that lists data change requests and their lines, with one shared notes box whose
 * text is copied into each request on submit. The constructor wraps the incoming note and
 * description pairs into WithObjDescription items kept in _source. Whether to show the notes area,
 * whether notes are required, the notes label and whether to show the lines list are all computed
 * from that list. Labels come from the metadata provider and the message catalog. The host listens
 * to Submitted and Cancelled, and Submitted fires only after validation passes and the note text
 * has been written back.
 */
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Model.Network;
using SeltaVo.Settings;
using SeltaVo.View.Controls.Email;
using SeltaVo.ViewModel.Network;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Input;

namespace SeltaVo.View.Controls.Email
{
    public sealed partial class ManageEmailDCRNote
    {
        /// <summary>
        /// Resolved from the service locator when the instance is created, before the constructor
        /// body runs, so the locator must already be configured.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Created only when at least one request has a notes field; otherwise it stays null, which
        /// BtnSubmit_Tapped and UpdateNotesBackToObj check for.
        /// </summary>
        private TextBox _noteTextBox;
        /// <summary>
        /// Created only when notes are required, so it is null whenever the notes area is optional
        /// or absent.
        /// </summary>
        private TextBlock _errorMsgTextBlk;
        /// <summary>
        /// Filled once in the constructor; every Has, Is and Get helper below reads it.
        /// </summary>
        private List<WithObjDescription> _source;

        public ManageEmailDCRNote(List<Tuple<SeltaVo.ViewModel.Network.VMDCRNotes, string>> notesAndDesc)
        {
            this.InitializeComponent();

            // Must run before the helper calls below, since they all query _source; tuples whose
            // notes item is null are dropped here.
            _source = PrepareItemsSource(notesAndDesc, Visibility.Visible);
            // Set once at construction, e.g. a window 800 high gives a dialog 730 high; later
            // window resizes do not change it.
            this.Height = App.Window.Bounds.Height - 70;
            this.Width = 976;
            // The null-conditional leaves the title null when the object metadata lookup returns
            // null.
            Title.Text = _metadataProvider.GetDescribeObjectResult("data_change_request__v", null)?.Label;
            ErrorText.Title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DCR_APPROVAL_REQUIRED, MessageCatalogConstants.MSG_CAT_DCR, MessageCatalogConstants.MSG_DEF_DCR_APPROVAL_REQUIRED);
            

            // Each column header keeps its XAML text when the field lookup returns null, and f is
            // reused for all three lookups.
            var f = _metadataProvider.GetObjectField("field_name__v", "data_change_request_line__v", true);
            if(f != null)
            {
                ColumnField.Text = f.Label;
            }
             f = _metadataProvider.GetObjectField("old_value__v", "data_change_request_line__v", true);
            if (f != null)
            {
                ColumnCurrentValue.Text = f.Label;
            }
             f = _metadataProvider.GetObjectField("new_value__v", "data_change_request_line__v", true);
            if (f != null)
            {
                ColumnNewValue.Text = f.Label;
            }
            var cancelLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            var submitLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SUBMIT, MessageCatalogConstants.MSG_CAT_COMMON, "Submit");
            BtnCancel.Content = cancelLabel;
            BtnSubmit.Content = submitLabel;
            AutomationProperties.SetName(BtnCancel, cancelLabel);
            AutomationProperties.SetName(BtnSubmit, submitLabel);


            // The approval-required message in ErrorText is shown only together with the notes
            // area; without a notes field it is collapsed below.
            if (HasNotesField())
            {
                Notes.Visibility = Visibility.Visible;

                // Row 0 holds the label, since a Grid child defaults to row 0, and row 1 holds the
                // text box or its wrapper.
                Notes.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Notes.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var txtHead = new TextBlock { Text = GetNoteLabel(), Style = Application.Current.Resources["BodyTextBlockStyle"] as Style, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 0, 0, 7) };
                Notes.Children.Add(txtHead);

                var numofLines = GetNumberOfDisplayLines();
                _noteTextBox = new TortenexTextBox
                {
                    MaxHeight = 100,
                    MaxLength = 255,
                    Height = 52,
                    IsLongText = true,
                    IsCounterEnabled = true,
                    VerticalAlignment = VerticalAlignment.Top,
                };

                _noteTextBox.Text = string.Empty;

                // A required note gets a wrapper grid with an orange bar whose Y1 0 to Y2 1 line
                // is stretched by Stretch.Fill to the box height, plus a hidden error block under
                // it.
                if (IsNotesRequired())
                {
                    var grid = new Grid();
                    var line = new Line
                    {
                        X1 = 0,
                        X2 = 0,
                        Y1 = 0,
                        Y2 = 1,
                        Margin = new Thickness(2, 3, 0, 5),
                        Stroke = Application.Current.Resources["TortenexBrandOrange"] as Brush,
                        StrokeStartLineCap = PenLineCap.Round,
                        StrokeEndLineCap = PenLineCap.Round,
                        StrokeThickness = 4,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Stretch = Stretch.Fill
                    };

                    grid.Children.Add(_noteTextBox);
                    grid.Children.Add(line);

                    var txtStack = new StackPanel();
                    txtStack.Children.Add(grid);

                    _errorMsgTextBlk = new TextBlock { Style = Application.Current.Resources["ErrorTextBlock"] as Style, Margin = TortenexPageField.Thickness10_0_0_0 };
                    _errorMsgTextBlk.Visibility = Visibility.Collapsed;
                    _errorMsgTextBlk.Text = string.Empty;

                    txtStack.Children.Add(_errorMsgTextBlk);

                    Notes.Children.Add(txtStack);
                    Grid.SetRow(txtStack, 1);
                }
                else
                {
                    Notes.Children.Add(_noteTextBox);
                    Grid.SetRow(_noteTextBox, 1);
                }

            }
            else
            {
                ErrorText.Visibility = Visibility.Collapsed;
            }

            // Lines are shown when at least one request has lines, and then every item is bound,
            // including items without lines.
            if (HasDCRLines())
            {
                LinesHeader.Visibility = Visibility.Visible;
                Lines.Visibility = Visibility.Visible;

                Lines.ItemsSource = _source;
            }

        }

        /// <summary>
        /// Keeps the input order; visible becomes each item's DescriptionVisibility, and the
        /// constructor always passes Visible.
        /// </summary>
        private List<WithObjDescription> PrepareItemsSource(List<Tuple<SeltaVo.ViewModel.Network.VMDCRNotes, string>> inputs, Visibility visible)
        {
            var ret = new List<WithObjDescription>();

            foreach (var input in inputs)
            {
                if (input.Item1 != null)
                    ret.Add(new WithObjDescription(input, visible));
            }

            return ret;
        }

        /// <summary>
        /// Creates a new flyout on each tap, anchored at the tapped element, with a default message
        /// when the catalog has none.
        /// </summary>
        private void PendingButton_Tapped(object sender, TappedRoutedEventArgs e)
        {
            TextBlock txtSubmitted = new TextBlock { Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DCR_DCR_EXIST, MessageCatalogConstants.MSG_CAT_DCR, "This field is part of a submitted data change request."), Style = Application.Current.Resources["BodyTextBlockStyle"] as Style };
            Flyout flyout = new Flyout { Content = txtSubmitted };
            flyout.ShowAt(sender as FrameworkElement);
        }

        public event EventHandler<EventArgs> Submitted;

        public event EventHandler<EventArgs> Cancelled;

        /// <summary>
        /// Raises Cancelled without validating or writing the note text back.
        /// </summary>
        private void BtnCancel_Tapped(object sender, TappedRoutedEventArgs e)
        {
            Cancelled?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Example: notes required and the box holds only spaces, so the error is shown and the
        /// method returns without raising Submitted; with text present, the notes are written back
        /// before Submitted is raised.
        /// </summary>
        private void BtnSubmit_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (IsNotesRequired())
            {
                if (_noteTextBox != null)
                {
                    if (String.IsNullOrWhiteSpace(_noteTextBox.Text))
                    {
                        if (_errorMsgTextBlk != null)
                        {
                            _errorMsgTextBlk.Text = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED, MessageCatalogConstants.MSG_CAT_TABLET);
                            _errorMsgTextBlk.Visibility = Visibility.Visible;
                        }
                        return;
                    }
                }
            }

            UpdateNotesBackToObj();
            Submitted?.Invoke(this, EventArgs.Empty);
        }

        private bool HasNotesField()
        {
            return _source.Any(x => x.Notes.NotesField != null);
        }

        private bool IsNotesRequired()
        {
            // Only items that also have a notes field count, the same condition under which
            // _noteTextBox and _errorMsgTextBlk were built.
            return _source.Any(x => x.Notes.NotesRequired == true && x.Notes.NotesField != null);
        }

        private String GetNoteLabel()
        {
            // The label comes from the first item with a notes field; labels on any later items
            // are ignored.
            var objWithNote = _source.FirstOrDefault(x => x.Notes.NotesField != null);

            if (objWithNote == null) return string.Empty;

            return objWithNote.Notes.NotesField.Label;
        }

        /// <summary>
        /// Returns the smallest DisplayLines across all items; it is only called after
        /// HasNotesField found an item, so _source is not empty for Min.
        /// </summary>
        private int GetNumberOfDisplayLines()
        {
            return _source.Min(x => x.Notes.DisplayLines);
        }

        private bool HasDCRLines()
        {
            var hasLines = _source.Any(x => x.ReqLines != null && x.ReqLines.Count > 0);

            return hasLines;
        }

        private void UpdateNotesBackToObj()
        {
            // With no notes box, the requests keep their existing notes.
            if (_noteTextBox == null) return;

            foreach (var src in _source)
            {
                // The one box feeds every request with a notes field; for example, with three
                // requests of which two have the field, both get the same notes__v text.
                if(src.Notes.NotesField != null)
                {
                    src.Notes.DCR.notes__v = _noteTextBox.Text;
                }
            }
        }

        /// <summary>
        /// Binding item for one request, holding its notes view model, description text and a copy
        /// of its lines.
        /// </summary>
        private class WithObjDescription : MDataChangeRequestLine
        {
            public Visibility DescriptionVisibility { get; private set; }
            public String ObjDescription { get; private set; }
            public List<MDataChangeRequestLine> ReqLines { get; private set; }
            public VMDCRNotes Notes { get; private set; }
            public WithObjDescription(Tuple<SeltaVo.ViewModel.Network.VMDCRNotes, string> input, Visibility descVisibility)
                : this(input.Item1, input.Item2, descVisibility)
            {
            }
            public WithObjDescription(SeltaVo.ViewModel.Network.VMDCRNotes notes, String objDescription, Visibility descVisibility)
            {
                this.DescriptionVisibility = descVisibility;
                // A null description becomes an empty string so bindings never receive null.
                this.ObjDescription = objDescription ?? String.Empty;
                this.Notes = notes;
                // Notes is not null here because PrepareItemsSource skips null items; a new list
                // is built, so later adds or removes on DCRLines do not change ReqLines, though
                // the line objects are shared.
                this.ReqLines = new List<MDataChangeRequestLine>(notes.DCRLines);
            }
        }
    }

    /// <summary>
    /// Represents a selector for odd/even line styles.
    /// </summary>
    class EmailDCRNoteLineTemplateSelector : DataTemplateSelector
    {
        public DataTemplate OddLineTemplate { get; set; }
        public DataTemplate EvenLineTemplate { get; set; }

        /// <summary>
        /// The item must be an MDataChangeRequestLine or the cast throws; IsOdd true picks the odd
        /// template, and anything else picks the even one.
        /// </summary>
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            if (((MDataChangeRequestLine)item).IsOdd)
                return OddLineTemplate;

            return EvenLineTemplate;
        }
    }
}
