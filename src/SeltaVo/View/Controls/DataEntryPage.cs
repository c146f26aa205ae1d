/*
 * Builds a data-entry form for the item currently selected in a mass-data-entry source, placing
 * the page's custom fields into a fresh ExtPanel. Render first makes that item the TortenexPage's
 * data context and then walks the page sections twice. The first pass registers the qualifying
 * fields with the view model. The second pass creates their controls, wraps plain controls in a
 * label/value grid row, and removes from the view model any field that yields no control.
 * Navigation events from the panel are re-raised through this object, and subclasses can change
 * how the data context and labels are produced.
 */
using System.Collections.Generic;
using SeltaVo.ViewModel;
using SeltaVo.View.Metadata;
using Metadata;
using System;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SeltaVo.View.Utility;

namespace SeltaVo.View.Controls
{

    public class DataEntryPage
    {
        internal TortenexPage VPage;
        private ExtPanel _panel;

        /// <summary>
        /// These field names are always excluded from the form. The constructor only adds the
        /// caller's names to this set and never removes the built-in two.
        /// </summary>
        private ISet<string> _notToDisplayFields = new HashSet<string> { "object_type__v",  
            "mobile_id__v"};
        /// <summary>
        /// These are the fields rendered by the last Render call; they are cleaned up at the start
        /// of the next call.
        /// </summary>
        private List<TortenexPageField> _existingPageFields = new List<TortenexPageField>();

        public DataEntryPage(TortenexPage page, ISet<string> notToDisplayFields)
        {
            VPage = page;

            if (notToDisplayFields != null) 
            {
                // A union rather than a replacement keeps the built-in exclusions, and the set
                // ignores names supplied twice.
                _notToDisplayFields.UnionWith(notToDisplayFields);
            }
        }

        internal double EntryHeight { get; set; }

        internal IMassDataEntry MassDataEntry { get; set; }

        public event EventHandler<EventArgsGeneric> EventNavigation;
        public void RaiseEventNavigation(EventArgsGeneric arg)
        {
            if (EventNavigation != null)
            {
                EventNavigation(this, arg);
            }
        }

        public static double DataEntryPageWidth
        {
            get
            {
                // The width is read on each access, so it follows resizes. For example, a 1000 px
                // wide window gives 550.
                return (App.Window.Bounds.Width * 0.55);
            }
        }

        /// <summary>
        /// Returns null when no source is given or it has no selected view model, and otherwise
        /// returns the newly built panel. Each call replaces the previous panel and its fields, so
        /// only the latest panel forwards navigation.
        /// </summary>
        public FrameworkElement Render(IMassDataEntry massData)
        {
            if (massData == null)
            {
                return null;
            }

            MassDataEntry = massData;
            VMBase viewModel = SetDataContext(massData);
            if (viewModel == null)
            {
                return null;
            }

            // The old panel is unhooked before being replaced, so a stale panel can no longer
            // raise EventNavigation through this object.
            if (this._panel != null)
            {
                this._panel.EventNavigation -= panel_EventNavigation;
            }
            this._panel = new ExtPanel(this.MassDataEntry);
            this._panel.EventNavigation += panel_EventNavigation;

            // Fields from the previous render are cleaned up before the list is reused for this
            // one.
            foreach (TortenexPageField vField in _existingPageFields)
            {
                vField.Cleanup();
            }

            _existingPageFields.Clear();
            Dictionary<string,VMField> fieldDict = new Dictionary<string,VMField>();

            // First pass: a field qualifies when it is not auto-number, is custom and is not in
            // the exclusion set. Fields are keyed by name, so a later field with the same name
            // replaces the earlier one.
            foreach (TortenexSection vSection in this.VPage.VSections)
            {
                foreach (TortenexBasePageField basePageField in vSection.PageFields)
                {
                    TortenexPageField vField = basePageField as TortenexPageField;
                    if (vField != null)
                    {
                        DescribeFieldConfig descField = vField.VMField.DescribeControl;
                        if (!descField.DefnField.AutoNumber && descField.DefnField.IsCustom && !_notToDisplayFields.Contains(descField.DefnField.Name))
                        {
                            // This excludes exactly the fields that are both Relationship controls
                            // and of Date type. Those fields are left out of the dictionary and
                            // are shown read-only in the second pass instead.
                            if (vField.VMField.DescribeControl.CtrlType != ControlType.Relationship || descField.DefnField.Type != global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Date)
                            {
                                fieldDict[descField.DefnField.Name] = vField.VMField;
                            }
                        }
                    }
                }
            }

            // The qualifying fields are registered before any control exists. The second pass then
            // removes the entries whose field produces nothing to show.
            viewModel.SetVMFields(fieldDict, true);

            // The second pass uses the same qualifying test as the first, so it visits the
            // registered fields plus the Relationship/Date ones.
            foreach (TortenexSection vSection in this.VPage.VSections)
            {
                foreach (TortenexBasePageField basePageField in vSection.PageFields)
                {
                    TortenexPageField vField = basePageField as TortenexPageField;
                    if (vField != null)
                    {
                        DescribeFieldConfig descField = vField.VMField.DescribeControl;
                        if (!descField.DefnField.AutoNumber && descField.DefnField.IsCustom && !_notToDisplayFields.Contains(descField.DefnField.Name))
                        {
                            if (vField.VMField.DescribeControl.CtrlType == ControlType.Relationship && descField.DefnField.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Date)
                            {
                                vField.VMField.ReadOnly = true;

                            }

                            // A field that supports the ext panel gets this render's panel. Its
                            // control is later added to the panel as is, with no label row around
                            // it.
                            if (vField is IDataEntryExtPanelSupport)
                            {
                                ((IDataEntryExtPanelSupport)vField).ExtPanel = this._panel;
                            }

                            // Each qualifying field is tracked for cleanup and flagged as data
                            // entry before its control is created, even when it ends up producing
                            // no control.
                            this._existingPageFields.Add(vField);
                            vField.DataEntryField = true;
                            FrameworkElement dataEntryField = vField.CreateControlInstance();

                            if (dataEntryField != null)
                            {
                                if (!(basePageField is IDataEntryExtPanelSupport))
                                {
                                    // ExtField controls and special custom controls bypass the
                                    // label grid. An ExtField can first receive a
                                    // subclass-supplied extra label, and then
                                    // CreateRequiredControl wraps the control.
                                    if (dataEntryField is ExtField || basePageField is ISpecialCustomExtControl)
                                    {
                                        if (dataEntryField is ExtField)
                                        {
                                            FrameworkElement extraLabel = GetExtraLabel(vField);
                                            if (extraLabel != null)
                                            {
                                                ((ExtField)dataEntryField).ExtraLabelPanel.Children.Add(extraLabel);
                                            }
                                        }
                                        dataEntryField = vField.CreateRequiredControl(dataEntryField);
                                    }
                                    else
                                    {
                                        if (dataEntryField is CheckBox)
                                        {
                                            // Zeroing MinWidth and Padding lets the checkbox
                                            // shrink to its content inside the value column.
                                            CheckBox checkBox = (CheckBox)dataEntryField;
                                            checkBox.MinWidth = 0;
                                            checkBox.Padding = new Thickness(0);
                                        }

                                        // Row layout: the label goes in the first star column and
                                        // the control in the second, with a fixed 40 px third
                                        // column left empty. For example, a 600 px row gives 280,
                                        // 280 and 40. A 1 px bottom border separates rows.
                                        Grid grid = new Grid();
                                        grid.MinHeight = 44;
                                        grid.Background = ColorUtils.ColorWhite;
                                        grid.BorderBrush = Application.Current.Resources["LineGrey"] as SolidColorBrush;
                                        grid.BorderThickness = new Thickness(0, 0, 0, 1);
                                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Pixel) });

                                        FrameworkElement label = GetLabelUIElement(vField);
                                        if (label != null)
                                        {
                                            label.Margin = new Thickness(16, 0, 0, 0);
                                            Grid.SetColumn(label, 0);
                                            grid.Children.Add(label);
                                        }

                                        dataEntryField.VerticalAlignment = VerticalAlignment.Center;
                                        // Text boxes stretch across the value column, while all
                                        // other controls align to its right edge.
                                        if (dataEntryField is TortenexTextBox)
                                        {
                                            dataEntryField.HorizontalAlignment = HorizontalAlignment.Stretch;
                                        }
                                        else
                                        {
                                            dataEntryField.HorizontalAlignment = HorizontalAlignment.Right;
                                        }

                                        Grid.SetColumn(dataEntryField, 1);

                                        grid.Children.Add(dataEntryField);

                                        // The whole row, not the bare control, is passed to
                                        // CreateRequiredControl, and its result is what goes into
                                        // the panel.
                                        dataEntryField = vField.CreateRequiredControl(grid);
                                    }
                                }

                                this._panel.Add(dataEntryField);
                            }
                            else if (basePageField is TortenexLinkLabel)
                            {
                                Grid grid = new Grid();
                                grid.MinHeight = 44;
                                grid.Background = ColorUtils.ColorWhite;
                                grid.BorderBrush = Application.Current.Resources["LineGrey"] as SolidColorBrush;
                                grid.BorderThickness = new Thickness(0, 0, 0, 1);
                                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Pixel) });

                                FrameworkElement label = GetLabelUIElement(vField);
                                if (label != null)
                                {
                                    label.Margin = new Thickness(16, 0, 0, 0);
                                    Grid.SetColumn(label, 0);
                                    grid.Children.Add(label);
                                    this._panel.Add(grid);
                                }
                                else if (viewModel.VMFields.ContainsKey(descField.DefnField.Name))
                                {
                                    viewModel.VMFields.Remove(descField.DefnField.Name);
                                }
                            }
                            else if (viewModel.VMFields.ContainsKey(descField.DefnField.Name))
                            {
                                viewModel.VMFields.Remove(descField.DefnField.Name);
                            }
                        }
                    }
                }
            }

            // Validate runs only when the model is already marked as changed; an unchanged item is
            // rendered without validating.
            if (viewModel.Model.IsChanged_vod)
            {
                viewModel.Validate(false, false);
            }

            return _panel;
        }

        /// <summary>
        /// Cleanup detaches and forgets the panel. Field controls left in _existingPageFields are
        /// cleaned up by the next Render rather than here.
        /// </summary>
        public void Cleanup()
        {
            if (this._panel != null)
            {
                this._panel.EventNavigation -= panel_EventNavigation;
                this._panel = null;
            }
        }

        /// <summary>
        /// The selected item becomes the page's DataContext before InitControls runs and before any
        /// field is read. Render treats a null result as nothing to show.
        /// </summary>
        protected virtual VMBase SetDataContext(IMassDataEntry massData)
        {
            VMBase viewModel = massData.GetSelectedItem();
            VPage.DataContext = viewModel;
            VPage.InitControls(true);

            return viewModel;
        }

        /// <summary>
        /// This is a hook for subclasses; by default, ExtField controls get no extra label.
        /// </summary>
        protected virtual FrameworkElement GetExtraLabel(TortenexPageField vField)
        {
            return null;
        }

        /// <summary>
        /// Returns null for a missing or empty label. Render then leaves the label cell empty, or,
        /// for a link label, drops the field.
        /// </summary>
        protected virtual FrameworkElement GetLabelUIElement(TortenexPageField vField)
        {
            string label = vField.VMField.DescribeControl.Label;
            if (String.IsNullOrEmpty(label))
            {
                return null;
            }

            TextBlock textBlock = new TextBlock()
            {
                Style = Application.Current.Resources["DataEntryLeftTextBlock"] as Style,
                Text = label
            };

            return textBlock;
        }

        /// <summary>
        /// Forwards panel navigation with this DataEntryPage as the sender.
        /// </summary>
        private void panel_EventNavigation(object sender, EventArgsGeneric arg)
        {
            RaiseEventNavigation(arg);
        }
    }
}
