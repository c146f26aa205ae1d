/*
 * Shows a titled list of filter items and keeps the list's selection in step with each item's
 * IsSelected flag. On load and on Reset the flags are copied into the list; when the user changes
 * the selection, a typed SelectionChanged is raised along with change notifications for the two
 * count properties.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.ViewModel.EM;

namespace SeltaVo.View.EM;

[ObservableObject]
public sealed partial class EMRecordFilterSection
{
   public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(EMRecordFilterSection), new PropertyMetadata(string.Empty));
   public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(IEMRecordFilter[]), typeof(EMRecordFilterSection), new PropertyMetadata(Array.Empty<IEMRecordFilter>()));
   public string Title { get => (string) GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
   public IEMRecordFilter[] Items { get => (IEMRecordFilter[]) GetValue(ItemsProperty); set => SetValue(ItemsProperty, value); }
   public event EventHandler<SelectionChangedEventArgs<IEMRecordFilter>> SelectionChanged;
   /// <summary>
   /// Counted from the items' own IsSelected flags, not from the list's current selection.
   /// </summary>
   public int SelectionCount => Items.Count(i => i.IsSelected);
   public bool AnySelected => Items.Any(i => i.IsSelected);

   public EMRecordFilterSection()
   {
      InitializeComponent();
   }

   public void Reset()
   {
      Items.ForEach(f => f.Reset());
      UpdateSelectedItems();
      // Raised here because UpdateSelectedItems detaches the list handler, so the handler never
      // sends these notifications during a reset.
      OnPropertyChanged(nameof(SelectionCount));
      OnPropertyChanged(nameof(AnySelected));
   }

   private void UserControl_Loaded(object sender, RoutedEventArgs e)
   {
      UpdateSelectedItems();
   }

   private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
   {
      SelectionChanged?.Invoke(this, new SelectionChangedEventArgs<IEMRecordFilter>(e));
      OnPropertyChanged(nameof(SelectionCount));
      OnPropertyChanged(nameof(AnySelected));
   }

   private void UpdateSelectedItems()
   {
      // Detached so that the Clear and Add calls below do not raise SelectionChanged to
      // subscribers as if the user had made the change.
      ListView.SelectionChanged -= ListView_SelectionChanged;
      ListView.SelectedItems.Clear();
      Items.Where(f => f.IsSelected).ForEach(ListView.SelectedItems.Add);
      ListView.SelectionChanged += ListView_SelectionChanged;
   }
}
