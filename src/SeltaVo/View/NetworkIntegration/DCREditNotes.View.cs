/*
 * Binds the data change request notes editor to its view model. Activated wires the Save/Cancel
 * commands to the view model's commands and binds the title and error text. It shows the notes
 * label, box and warning only when the notes field is creatable, and binds the notes text both
 * ways. It shows the change-lines grid only when lines exist, then sizes the view. Tapping a
 * pending button opens a teaching tip above it.
 */
using System;
using System.Linq;
using Tortenex.CrmDesktop.Views.Features;
using SeltaVo.ViewModel.Network;
using Tortenex.CrmDesktop.Views.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Linq.Expressions;
using Microsoft.UI.Xaml.Input;
using SeltaVo.Settings;
using System.Reactive.Disposables;
using DynamicData.Binding;
using SeltaVo.Model.Network;

namespace SeltaVo.View.NetworkIntegration
{
    /// <summary>
    /// Closes the generic ViewBase over VMDCRNotes so the partial view class can derive from a
    /// non-generic type.
    /// </summary>
    public class DCREditNotesViewBase : Tortenex.CrmDesktop.Views.Controls.ViewBase<VMDCRNotes>
    {
    }

    public sealed partial class DCREditNotesView : DCREditNotesViewBase
    {
        public DCREditNotesView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Each binding receives the activation's disposable, so its lifetime is tied to this
        /// activation.
        /// </summary>
        protected override void Activated(System.Reactive.Disposables.CompositeDisposable disposable)
        {
            base.Activated(disposable);
            SaveCancel.PositiveCmd = ViewModel.PositiveCmd;
            SaveCancel.NegativeCmd = ViewModel.NegativeCmd;

            this.OneWayBindDispose(disposable, ViewModel, vm => vm.Title, (v) => v.Title.Text);
            this.OneWayBindDispose(disposable, ViewModel, vm => vm.ErrorMessage, (v) => v.ErrorText.Text);
            // A null NotesField or a Creatable that is not true collapses the warning, label and
            // notes box together, since all three lines use the same test.
            this.OneWayBindDispose(disposable, ViewModel, vm => vm.NotesField, v => v.WarningGrid.Visibility, x => (x?.Creatable == true) ? Visibility.Visible : Visibility.Collapsed);
            this.OneWayBindDispose(disposable, ViewModel, vm => vm.NotesField, v => v.NotesLabel.Visibility, x => (x?.Creatable == true) ? Visibility.Visible : Visibility.Collapsed);
            this.OneWayBindDispose(disposable, ViewModel, vm => vm.NotesField, v => v.Notes.Visibility, x => (x?.Creatable == true) ? Visibility.Visible : Visibility.Collapsed);
            // A null NotesField yields a null MaxLength rather than a number.
            this.OneWayBindDispose(disposable, ViewModel, vm => vm.NotesField, v => v.Notes.MaxLength, x => x?.MaxLength);
            this.OneWayBindDispose(disposable, ViewModel, vm => vm.NotesField.Label, (v) => v.NotesLabel.Text);
            // Unlike the bindings around it this one is two-way, so typing in the box writes back
            // into DCR.notes__v.
            this.BindDispose(disposable, ViewModel, vm => vm.DCR.notes__v, (v) => v.Notes.Text);
            // No converter here, so NotesRequired must already be a Visibility value.
            this.OneWayBindDispose(disposable, ViewModel, vm => vm.NotesRequired, v => v.RequiredLine.Visibility);

            //Data Change Grid
            this.OneWayBindDispose(disposable, ViewModel, vm => vm.FieldNameLabel, (v) => v.ColumnField.Text);
            this.OneWayBindDispose(disposable, ViewModel, vm => vm.OldValueLabel, (v) => v.ColumnCurrentValue.Text);
            this.OneWayBindDispose(disposable, ViewModel, vm => vm.NewValueLabel, (v) => v.ColumnNewValue.Text);
            // The header and list share one test: a Count of 0 collapses both, while a Count of 3
            // shows both.
            this.OneWayBindDispose(disposable, ViewModel, vm => vm.DCRLines.Count, v => v.LinesHeader.Visibility, x => x > 0 ? Visibility.Visible : Visibility.Collapsed);
            this.OneWayBindDispose(disposable, ViewModel, vm => vm.DCRLines.Count, v => v.Lines.Visibility, x => x > 0 ? Visibility.Visible : Visibility.Collapsed);
            this.OneWayBindDispose(disposable, ViewModel, vm => vm.DCRLines, v => v.Lines.ItemsSource);
            //  ~Data Change Grid

            this.MaxHeight = App.Window.Bounds.Height - 70;
            this.Width = 620;
        }

        private void PendingButton_Tapped(object sender, TappedRoutedEventArgs e)
        {
            Button pendingButton = sender as Button;

            // Taps whose sender is not a Button are ignored and open no tip.
            if (pendingButton != null)
            {
                DcrInfoTeachingTip.Target = pendingButton;
                DcrInfoTeachingTip.PreferredPlacement = TeachingTipPlacementMode.Top;
                DcrInfoTeachingTip.IsLightDismissEnabled = true;
                // The English sentence is passed as the default for the catalog lookup.
                DcrInfoTeachingTip.Subtitle = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DCR_DCR_EXIST, MessageCatalogConstants.MSG_CAT_DCR, "This field is part of a submitted data change request.");
                DcrInfoTeachingTip.IsOpen = true;
            }
        }
    }
}
