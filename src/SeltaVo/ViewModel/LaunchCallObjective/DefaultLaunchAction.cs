/*
 * Shows a call objective's configured sections inline in its tile and does nothing when launched.
 * The body is built once and reused through TileBodyContent; building each section also registers
 * that section's field view models with the objective view model, so the fields exist for the call
 * even when nothing is displayed. One-click objectives still register their fields, but their
 * sections add nothing to the body.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.View;
using SeltaVo.View.Call;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.CallObjectives;
using SeltaVo.View.Themes;
using SeltaVo.Metadata;
using SeltaVo.View.Controls.Call;
using SeltaVo.ViewModel.Call;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.ViewModel;

namespace SeltaVo.ViewModel.LaunchCallObjective
{
    public class DefaultLaunchAction : CallObjectiveLaunchAction
    {
        private Grid _grid;

        public DefaultLaunchAction(VMCallObjectiveInCallReport vmco)
        {
            Prepare(vmco, false);
        }

        protected override void LaunchAction(bool selected)
        {
        }

        public override void AppStyleOnListItem(Grid grid, ItemsControl itemsRepeater, ResourceDictionary resourceDir)
        {
            _grid = grid;
        }

        public override bool IsExitFromSelectionChanged(bool selected, ItemsControl listView)
        {
            return false;
        }

        public override FrameworkElement BuildContentBody(Dictionary<string, List<DescribeCallObjectiveSection>> descCallObjSection, TortenexPage parentPage, bool isViewMode)
        {
            // isViewMode is not checked, so the body is built in edit and view mode alike.
            if (VMco == null || descCallObjSection == null || parentPage == null)
            {
                TileBodyContent = null;
                return null;
            }

            try
            {
                // A body built on an earlier call is returned as is, so sections and fields are
                // registered only once per instance.
                if (TileBodyContent != null)
                {
                    return TileBodyContent;
                }

                var objectType = VMco.Objective.object_type__v;
                var itemStackPanel = new StackPanel();
                itemStackPanel.Tag = VMco;

                foreach (var subSection in descCallObjSection[objectType])
                {
                    var controlToAdd = BuildSubSection(subSection, parentPage, VMco);
                    if (controlToAdd != null)
                    {
                        itemStackPanel.Children.Add(controlToAdd);
                    }
                }

                TileBodyContent = itemStackPanel;

                return TileBodyContent;
            }
            catch (Exception e)
            {
                // Any failure, such as a missing object type key or a section that is not a
                // CallObjectiveSection, leaves no body; the next call tries again.
                TileBodyContent = null;
                return TileBodyContent;
            }
        }

        public override bool IsOnByDefault()
        {
            if (VMco == null || VMco.Objective == null)
                return false;

            // Follows the objective's on_by_default__v flag, and is off when there is no
            // objective.
            return VMco.Objective.on_by_default__v;
        }
        public override void AfterLaunchAndBackToCallPage(bool savedCallReport, object param)
        {
        }

        private UIElement BuildSubSection(DescribeCallObjectiveSection subSection, TortenexPage parentPage, VMCallObjectiveInCallReport vmco)
        {
            TortenexSection tortenexSection = subSection.CreateTortenexSection(parentPage);
            if (tortenexSection == null)
            {
                return null;
            }

            tortenexSection.DataContext = vmco;
            tortenexSection.InitControls();

            // The cast throws if the created section is not a CallObjectiveSection.
            FrameworkElement sectionElement = ((CallObjectiveSection)tortenexSection).BuildSection(vmco);

            var vmFields = new Dictionary<string, VMField>();
            foreach (TortenexBasePageField field in tortenexSection.PageFields)
            {
                var vmField = field.GetVMField();
                if (vmField == null)
                    continue;
                // Keyed by field name, so two page fields with the same name keep only the later
                // view model.
                vmFields[vmField.DescribeControl.DefnField.Name] = vmField;
            }

            // While the objective holds no fields the map is set wholesale; once it has some,
            // later sections append theirs.
            if (vmco.VMFieldsCount == 0)
            {
                vmco.SetVMFields(vmFields);
            }
            else
            {
                var vmFieldsList = new List<VMField>();
                foreach (var item in vmFields)
                {
                    vmFieldsList.Add(item.Value);
                }

                vmco.AddVMFields(vmFieldsList);
            }

            // One star-width column and two rows with the section in the first row, placed 16
            // below the previous section.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(
              new ColumnDefinition()
              {
                  Width = new GridLength(1.0, GridUnitType.Star)
              });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());

            grid.Margin = new Thickness(0, 16, 0, 0);
            Grid.SetRow(sectionElement, 0);
            Grid.SetColumn(sectionElement, 0);

            grid.Children.Add(sectionElement);
            // Checked after the fields are registered, so a one-click objective keeps its fields
            // while showing no section.
            if (IsOneClick())
            {
                return null;
            }
            return grid;
        }

        private bool IsOneClick()
        {
            return VMco.Objective != null && VMco.Objective.one_click_completion__v;
        }
    }

}
